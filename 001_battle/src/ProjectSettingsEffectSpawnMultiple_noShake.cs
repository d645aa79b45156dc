/*
 * Spawns one impact effect at this object's position, then arrow effects scattered around it on a
 * schedule, without any camera shake. It destroys itself 15 s later.
 */
using System.Collections;
using UnityEngine;

public class ProjectSettingsEffectSpawnMultiple_noShake : MonoBehaviour
{

	public float[] delays;
	public GameObject arrowPrefab;
	public GameObject impactPrefab;
	
	public Vector3 spawnPosition;
	public float effectRadius = 2.0f;
	
	IEnumerator Start ()
	{
		spawnPosition = gameObject.transform.position;

		// A range of 0 places the impact exactly on the spawn point.
		SpawnEffect (impactPrefab, spawnPosition, 0.0f);

		foreach (float delay in delays) {
			yield return new WaitForSeconds (delay);

			SpawnEffect (arrowPrefab, spawnPosition, effectRadius);
		}

		// destroy main object, but wait for effect first ( max 15s )
		yield return new WaitForSeconds (15.0f);
		Destroy (gameObject);
	}
	
	void SpawnEffect (GameObject prefab, Vector3 positionReal, float randomRange)
	{
		GameObject effect = (GameObject)Instantiate(prefab);

		Animator[] animators = effect.GetComponentsInChildren<Animator>();
		if (null != animators)
		{
			foreach(Animator anim in animators)
			{
				// Slows each animator by up to 0.1, so arrows spawned together don't animate in
				// sync.
				anim.speed = anim.speed - Random.Range(0.0f, 0.1f);
			}
		}

		effect.transform.position = positionReal + new Vector3 (Random.Range (-randomRange, randomRange), 0.0f, Random.Range (-randomRange, randomRange));
		effect.transform.rotation = Quaternion.identity;
	}
}
