using UnityEngine;

/// <summary>
/// Put on a nexus's HUD slider by BattleEngine.InitializeVisual; SystemUnityNexusHealth writes
/// the nexus's health fraction through value.
/// </summary>
public class NexusHealthSlider : MonoBehaviour
{
	private UISlider slider;

	private UISlider Slider
	{
		get
		{
			// Looked up on first use: the component may be added to an inactive slider, whose
			// Awake has not run yet.
			if (null == slider)
				slider = GetComponent<UISlider>();
			return slider;
		}
	}

	public float value
	{
		get { return Slider.value; }
		set { Slider.value = value; }
	}
}
