using System;
using UnityEngine;

/// <summary>
/// Health bar over a unit or tower, loaded from Sprites/Health. SystemUnityHealth sets value
/// (0..1) every frame, and the foreground runs toward it.
/// </summary>
public class HealthSprite : MonoBehaviour
{
	public UISprite foreground;
	public UISprite background;

	[NonSerialized]
	public float value = 1f;

	void Update()
	{
		// A full bar empties in half a second at most, so a hit reads as a drop.
		foreground.fillAmount = Mathf.MoveTowards(foreground.fillAmount, value, Time.deltaTime * 2f);
	}
}
