using UnityEngine;

/// <summary>
/// Draws attention to a button: every interval real seconds its widget fades out and back in
/// once, until stop is set.
/// </summary>
public class BlinkAnimation : MonoBehaviour
{
	public float interval = 3f;
	public float blinkTime = 0.6f;
	public bool stop;

	private float elapsed;

	/// <summary>
	/// Stops blinking and shows the widget fully.
	/// </summary>
	public void Stop()
	{
		stop = true;
		elapsed = 0f;
		TweenAlpha tween = GetComponent<TweenAlpha>();
		if (tween != null)
		{
			tween.enabled = false;
		}
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.alpha = 1f;
		}
	}

	void Update()
	{
		if (stop)
		{
			return;
		}
		elapsed += Time.unscaledDeltaTime;
		if (elapsed < interval)
		{
			return;
		}
		elapsed = 0f;
		TweenAlpha tween = TweenAlpha.Begin(gameObject, blinkTime, 0.2f);
		tween.ignoreTimeScale = true;
		// Out and back: the curve returns to 0, so the blink ends at full alpha.
		tween.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
	}
}
