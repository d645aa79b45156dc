using System.Collections;
using models.user.building;
using UnityEngine;

/// <summary>
/// Shortcuts on engine objects, numbers and times that the windows and the tutorial share.
/// </summary>
public static class UnityExtensions
{
	/// <summary>
	/// Screen dots per inch; a screen that reports none counts as 160.
	/// </summary>
	public static float DPI
	{
		get { return Screen.dpi > 0 ? Screen.dpi : 160f; }
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		if (component == null)
		{
			component = go.AddComponent<T>();
		}
		return component;
	}

	public static T GetOrAddComponent<T>(this Component component) where T : Component
	{
		return component.gameObject.GetOrAddComponent<T>();
	}

	/// <summary>
	/// A new object under parent, on the parent's layer, with an identity local transform.
	/// </summary>
	public static GameObject CreateWithParent(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.layer = parent.gameObject.layer;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>
	/// Zero local position and rotation, unit scale.
	/// </summary>
	public static void ResetLocalTransform(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	public static void ResetLocalTransform(this GameObject go)
	{
		go.transform.ResetLocalTransform();
	}

	/// <summary>
	/// Reads what the render texture holds into a new texture.
	/// </summary>
	public static Texture2D GetTexture2D(this RenderTexture renderTexture)
	{
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = renderTexture;
		var texture = new Texture2D(renderTexture.width, renderTexture.height);
		texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
		texture.Apply();
		RenderTexture.active = previous;
		return texture;
	}

	public static void SetLayerRecursively(this Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).SetLayerRecursively(layer);
		}
	}

	/// <summary>
	/// Turns the object to rotation and moves it back and forth by offset from where it stands,
	/// once per duration, in real time.
	/// </summary>
	public static void TweenPositionInDirection(this GameObject go, Quaternion rotation, Vector3 offset, float duration)
	{
		go.transform.localRotation = rotation;
		Vector3 from = go.transform.localPosition;
		TweenPosition tween = TweenPosition.Begin(go, duration, from + offset);
		tween.from = from;
		tween.style = UITweener.Style.PingPong;
		tween.ignoreTimeScale = true;
	}

	/// <summary>
	/// Shows the tooltip unless it was shown before.
	/// </summary>
	public static void ShowIfWasNot(this Tutorial.TooltipType type)
	{
		if (!TooltipSystem.WasTooltipShown(type))
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(type, true);
		}
	}

	/// <summary>
	/// The panel's scroll view drags only when count cells are wider than the panel's clip.
	/// </summary>
	public static void SetHorizontalScroll(this UIPanel panel, float cellWidth, int count)
	{
		UIScrollView scrollView = panel.GetComponent<UIScrollView>();
		if (scrollView != null)
		{
			scrollView.enabled = cellWidth * count > panel.clipRange.z;
		}
	}

	/// <summary>
	/// Groups of three digits parted by spaces, e.g. 1234567 gives "1 234 567". Short gives values
	/// from 10 000 up as thousands or millions with one decimal, e.g. 12 500 gives "12.5K".
	/// </summary>
	public static string FormatNumber(this long value, bool isShort = false)
	{
		long magnitude = value < 0 ? -value : value;
		if (isShort && magnitude >= 1000000)
		{
			return (value / 100000 / 10f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "M";
		}
		if (isShort && magnitude >= 10000)
		{
			return (value / 100 / 10f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "K";
		}
		var format = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
		format.NumberGroupSeparator = " ";
		return value.ToString("#,0", format);
	}

	public static string FormatNumber(this int value, bool isShort = false)
	{
		return ((long)value).FormatNumber(isShort);
	}

	public static string FormatNumber(this float value, bool isShort = false)
	{
		return ((long)Mathf.Round(value)).FormatNumber(isShort);
	}

	/// <summary>
	/// The two largest units from weeks down to seconds, as BuildingSlot writes upgrade times.
	/// </summary>
	public static string SecondsToStringTime(this int seconds)
	{
		return BuildingSlot.SecondsToStringTime(seconds);
	}

	/// <summary>
	/// Days (when there are any), then hours, minutes and seconds, e.g. 90061 gives
	/// "1d 01h 01m 01s" with the localized unit marks. Negative values count as 0.
	/// </summary>
	public static string SecondsToDaysHoursMinutesSeconds(this int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		int days = seconds / 86400;
		string time = string.Format("{0:00}{1} {2:00}{3} {4:00}{5}",
			seconds / 3600 % 24, Localization.Get("HOURS_SHORT"),
			seconds / 60 % 60, Localization.Get("MINUTES_SHORT"),
			seconds % 60, Localization.Get("SECONDS_SHORT"));
		return days > 0 ? days + Localization.Get("DAYS_SHORT") + " " + time : time;
	}

	/// <summary>
	/// Whole hours and minutes, e.g. 90000 gives "25h 00m" with the localized unit marks.
	/// </summary>
	public static string SecondsToHourMinutesString(this int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		return string.Format("{0}{1} {2:00}{3}", seconds / 3600, Localization.Get("HOURS_SHORT"),
			seconds / 60 % 60, Localization.Get("MINUTES_SHORT"));
	}

	/// <summary>
	/// Waits this many real seconds, so it runs on while the time scale is 0.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(this float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
	}
}
