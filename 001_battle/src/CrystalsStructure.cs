using UnityEngine;

/// <summary>
/// The crystal counter of the HUD. Unlike ResourceStructure it has no maximum.
/// </summary>
public class CrystalsStructure : MonoBehaviour
{
	public int currentValue;

	public UILabel currentValueLabel;

	public int CurrentValue
	{
		get
		{
			return currentValue;
		}
		set
		{
			FinishAnimation();
			currentValue = value;
			currentValueLabel.text = currentValue.FormatNumber();
		}
	}

	public void FinishAnimation()
	{
		LerpSliderAnimation anim = GetComponent<LerpSliderAnimation>();
		if (anim != null)
		{
			anim.StopAnimation();
		}
	}

	/// <summary>
	/// Adds value, which may be negative, down to 0 at least; currentValue takes the result at
	/// once while the label counts to it.
	/// </summary>
	public void AnimateByValue(int value, float animationDuration = 1.5f)
	{
		if (value == 0)
		{
			return;
		}
		int resultingValue = Mathf.Max(0, currentValue + value);
		FinishAnimation();
		LerpSliderAnimation anim = gameObject.AddComponent<LerpSliderAnimation>();
		anim.StartNumberAnimation(null, currentValueLabel, currentValue, resultingValue, resultingValue, animationDuration, string.Empty, true);
		currentValue = resultingValue;
	}
}
