using System;
using UnityEngine;

/// <summary>
/// One running animation of a bar or a number, added as a component and removed when it ends.
/// Three kinds: a number counting from one value to another (with its slider), a town progress
/// bar moving its slider and mid sprite, and an upgrade timer running down to zero. It runs in
/// real time. StopAnimation jumps to the end values without calling back; a stopped or ended
/// component removes itself at the end of the frame, even on an object switched off meanwhile
/// (callers take a component on the object for an animation still running).
/// </summary>
public class LerpSliderAnimation : MonoBehaviour
{
	private enum Kind
	{
		Number,
		TownProgressBar,
		Time
	}

	private Kind kind;
	private float duration;
	private float delay;
	private float elapsed;
	private bool running;

	private UISlider slider;
	private UILabel label;
	private UITownProgressBar bar;

	private float from;
	private float to;
	private float midFrom;
	private float midTo;
	private int maximum;
	private string suffix;
	private bool colorize;
	private Color labelColor;
	private bool preview;

	private Action onFinish;
	private Action<object> onFinishWithParameter;
	private object onFinishParameter;

	/// <summary>
	/// Counts the label from one value to another after delay seconds, suffix appended, and moves
	/// the slider (if any) to value / maximum. With colorize the label is green while the value
	/// rises and red while it falls.
	/// </summary>
	public void StartNumberAnimation(UISlider slider, UILabel label, int from, int to, int maximum, float duration, string suffix, bool colorize, float delay = 0f)
	{
		StopAnimation();
		kind = Kind.Number;
		this.slider = slider;
		this.label = label;
		this.from = from;
		this.to = to;
		this.maximum = maximum;
		this.duration = duration;
		this.suffix = suffix;
		this.colorize = colorize;
		this.delay = delay;
		labelColor = label.color;
		Begin();
	}

	/// <summary>
	/// preview: the slider stays at a while the mid sprite grows from a to b, showing what an
	/// upgrade adds; when c and d differ the label reads "c + (d - c)". Otherwise the slider moves
	/// from a to c and the mid sprite from b to d.
	/// </summary>
	public void StartTownProgressBarAnimation(UITownProgressBar bar, bool preview, float a, float b, float c, float d, float duration = 0.5f, Action onFinish = null)
	{
		StopAnimation();
		kind = Kind.TownProgressBar;
		this.bar = bar;
		this.preview = preview;
		this.duration = duration;
		this.onFinish = onFinish;
		if (preview)
		{
			from = a;
			to = a;
			midFrom = a;
			midTo = b;
			if (c != d)
			{
				bar.progressLabel.text = c.FormatNumber() + " + " + (d - c).FormatNumber();
			}
		}
		else
		{
			from = a;
			to = c;
			midFrom = b;
			midTo = d;
		}
		Begin();
	}

	public void StartTownProgressBarAnimation(UITownProgressBar bar, bool preview, float a, float b, float c, float d, Action onFinish)
	{
		StartTownProgressBarAnimation(bar, preview, a, b, c, d, 0.5f, onFinish);
	}

	/// <summary>
	/// Runs the remaining seconds down to zero in duration seconds while the slider fills, then
	/// calls onFinish with its parameter.
	/// </summary>
	public void StartTimeAnimation(UISlider slider, UILabel label, int seconds, float duration, Action<object> onFinish, object onFinishParameter)
	{
		StopAnimation();
		kind = Kind.Time;
		this.slider = slider;
		this.label = label;
		from = seconds;
		to = 0f;
		midFrom = slider != null ? slider.value : 0f;
		midTo = 1f;
		this.duration = duration;
		onFinishWithParameter = onFinish;
		this.onFinishParameter = onFinishParameter;
		Begin();
	}

	public void StopAnimation()
	{
		if (running)
		{
			Apply(1f);
			End();
		}
	}

	private void Begin()
	{
		colorize = kind == Kind.Number && colorize;
		onFinish = kind == Kind.TownProgressBar ? onFinish : null;
		onFinishWithParameter = kind == Kind.Time ? onFinishWithParameter : null;
		delay = kind == Kind.Number ? delay : 0f;
		elapsed = 0f;
		running = true;
		if (delay <= 0f)
		{
			Apply(0f);
		}
	}

	private void End()
	{
		running = false;
		Destroy(this);
		if (colorize)
		{
			label.color = labelColor;
		}
	}

	private void Apply(float t)
	{
		float value = Mathf.Lerp(from, to, t);
		switch (kind)
		{
			case Kind.Number:
				label.text = ((int)Mathf.Round(value)).FormatNumber() + suffix;
				if (colorize)
				{
					label.color = t < 1f ? (to > from ? new Color(0f, 1f, 0f) : new Color(1f, 0f, 0f)) : labelColor;
				}
				if (slider != null && maximum > 0)
				{
					slider.value = value / maximum;
				}
				break;
			case Kind.TownProgressBar:
				bar.slider.value = value;
				bar.midSprite.fillAmount = Mathf.Lerp(midFrom, midTo, t);
				break;
			case Kind.Time:
				if (label != null)
				{
					label.text = ((int)Mathf.Ceil(value)).SecondsToStringTime();
				}
				if (slider != null)
				{
					slider.value = Mathf.Lerp(midFrom, midTo, t);
				}
				break;
		}
	}

	void Update()
	{
		if (!running)
		{
			Destroy(this);
			return;
		}
		elapsed += Time.unscaledDeltaTime;
		if (elapsed < delay)
		{
			return;
		}
		float t = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
		Apply(t);
		if (t < 1f)
		{
			return;
		}
		End();
		if (onFinish != null)
		{
			onFinish();
		}
		if (onFinishWithParameter != null)
		{
			onFinishWithParameter(onFinishParameter);
		}
	}
}
