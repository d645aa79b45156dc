using UnityEngine;

/// <summary>
/// Plays a clip on a tap, press or release of its object, or from code (Custom), unless the
/// player has turned sound off.
/// </summary>
public class UIPlaySoundDW : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease,
		Custom
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	[Range(0, 1)] public float volume = 1f;
	[Range(0, 2)] public float pitch = 1f;

	public void Play()
	{
		if (audioClip != null && !ProjectSettingsUser.soundOff)
		{
			NGUITools.PlaySound(audioClip, volume, pitch);
		}
	}

	void OnClick()
	{
		if (trigger == Trigger.OnClick)
		{
			Play();
		}
	}

	void OnPress(bool isPressed)
	{
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
		{
			Play();
		}
	}
}
