using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Destroys its object delay seconds after it starts, calling callback first. Whoever adds it
/// sets both before the next frame.
/// </summary>
public class UtilityDestroyDelayed : MonoBehaviour
{
	public float delay;

	[NonSerialized]
	public Action callback;

	IEnumerator Start()
	{
		yield return new WaitForSeconds(delay);

		if (null != callback)
			callback();

		Destroy(gameObject);
	}
}
