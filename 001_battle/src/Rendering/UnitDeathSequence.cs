using System.Collections;
using UnityEngine;
using Rendering;

/// <summary>
/// Added by UnitSettingsEffects.OnDeath. Removes the spell effects marked DestroyIfDeadMarker,
/// then, after corpseSinkDelay, sinks the corpse by corpseSinkDirection over corpseSinkTime.
/// </summary>
public class UnitDeathSequence : MonoBehaviour
{
	IEnumerator Start()
	{
		foreach (var marker in GetComponentsInChildren<DestroyIfDeadMarker>(true))
		{
			Destroy(marker.gameObject);
		}

		var effects = GetComponent<UnitSettingsEffects>();
		if (null == effects)
			yield break;

		yield return new WaitForSeconds(effects.corpseSinkDelay);

		var from = transform.position;
		var to = from + effects.corpseSinkDirection;
		float progress = 0f;
		while (progress < 1f)
		{
			progress = effects.corpseSinkTime > 0f ? Mathf.Min(1f, progress + Time.deltaTime / effects.corpseSinkTime) : 1f;
			transform.position = Vector3.Lerp(from, to, progress);
			yield return null;
		}
	}
}
