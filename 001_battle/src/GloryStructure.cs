/*
 * Mirrors each assignment of CurrentValue into a label; Awake pushes the serialized starting value
 * through once.
 */
using UnityEngine;

public class GloryStructure : MonoBehaviour
{
	public int CurrentValue
	{
		get
		{
			return currentValue;
		}
		set
		{
			currentValue = value;
			currentValueLabel.text = currentValue.ToString();
		}
	}
	
	public int currentValue = 0;
	
	public UILabel currentValueLabel;
	
	private void Awake()
	{
		CurrentValue = currentValue;
	}
}
