/*
 * Shows a capped resource amount as a label and a progress bar, and animates changes with an added
 * LerpSliderAnimation and a label pulse.
 */
using UnityEngine;

public class ResourceStructure : MonoBehaviour {
	public int currentValue;
	public int maximumValue;
	public int oncePer;
	
	public UILabel currentValueLabel;
	public UISlider progressBar;
	
	/// <summary>
	/// Returns the tween made by the latest AnimateByValue, so that call has to come first.
	/// </summary>
	public System.Collections.Generic.List<EventDelegate> OnTweenFinished
	{
		get
		{
			return tweenValueLabelScale.onFinished;
		}
	}
	
	public int CurrentValue
	{
		get
		{
			return currentValue;
		}
		set
		{
			LerpSliderAnimation anim = GetComponent<LerpSliderAnimation>();
			// Values above the maximum are capped, and the bar shows current over maximum, so 30
			// of 120 gives 0.25.
			currentValue = System.Math.Min(value, maximumValue);
			if ((currentValueLabel != null))
            {
				currentValueLabel.text = currentValue.FormatNumber();
			}
			if ((progressBar != null))
            {
				progressBar.value = (float)currentValue / (float)maximumValue;
			}
		}
	}
	
	public int MaximumValue
	{
		get
		{
			return maximumValue;
		}
		set
		{
			// Only the bar is updated; currentValue keeps its value even if it now exceeds the
			// maximum.
			maximumValue = value;

			if ((progressBar != null))
            {
                progressBar.value = (float)currentValue / (float)maximumValue;
			}
		}
	}

	public bool IsFull
	{
		get
		{
			return CurrentValue >= MaximumValue;
		}
	}

	public void FinishAnimation() {
		LerpSliderAnimation anim = GetComponent<LerpSliderAnimation>();
		if(anim != null) {
			anim.StopAnimation();
		}
	}
	
	/// <summary>
	/// Does nothing when there is no label or the change is zero.
	/// </summary>
	public void AnimateByValue(int value, float animationDuration = 1.5f)
	{
		if (currentValueLabel == null) {
			return;
		}
		if (value == 0) {
		    return;
		}
		// The result stays between 0 and the maximum, so 80 of 100 plus 50 ends at 100.
		int resultingValue = Mathf.Clamp(currentValue + value, 0, maximumValue);
		LerpSliderAnimation anim = GetComponent<LerpSliderAnimation>();
		if(anim != null) {
			anim.StopAnimation();
		}
		anim = gameObject.AddComponent<LerpSliderAnimation>();
		anim.StartNumberAnimation(progressBar, currentValueLabel, currentValue, resultingValue, maximumValue, animationDuration, string.Empty, true);
		currentValueLabel.color = initialLabelColor;
		currentValueLabel.gameObject.transform.localScale = Vector3.one;
		// The pulse lasts 1.5 times the number animation, and its curve runs 0, 1, 0, so the label
		// grows to 1.1 and shrinks back.
		tweenValueLabelScale = TweenScale.Begin(currentValueLabel.gameObject, animationDuration * 1.5f, new Vector3(1.1f, 1.1f, 1));
		tweenValueLabelScale.animationCurve = new AnimationCurve(
				new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
		// The stored value jumps to the result at once, while the display catches up through the
		// animation.
		currentValue = resultingValue;
		
	}

	/// <summary>
	/// Keeps the label's starting colour so that each animation can reset it.
	/// </summary>
	void Awake() {
		if (currentValueLabel != null) {
			initialLabelColor = currentValueLabel.color;
		}
	}
	
	private TweenScale tweenValueLabelScale;
	private Color initialLabelColor;
};
