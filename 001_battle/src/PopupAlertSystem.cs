using UnityEngine;

/// <summary>
/// A short message over every screen, for example a server error. ShowAlert shows the label with
/// the text and hides it again after showTime real seconds.
/// </summary>
public class PopupAlertSystem : MonoBehaviour
{
	public static PopupAlertSystem thisStatic;

	public UILabel label;
	public float showTime = 3f;

	private float timeLeft;

	public void ShowAlert(string message)
	{
		label.text = message;
		label.gameObject.SetActive(true);
		timeLeft = showTime;
	}

	void Awake()
	{
		thisStatic = this;
	}

	void Update()
	{
		if (timeLeft <= 0)
		{
			return;
		}
		timeLeft -= Time.unscaledDeltaTime;
		if (timeLeft <= 0)
		{
			label.gameObject.SetActive(false);
		}
	}
}
