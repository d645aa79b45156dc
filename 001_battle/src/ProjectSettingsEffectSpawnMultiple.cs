/*
 * Spawns copies of a prefab around this object on a schedule, adding a camera shake with each
 * copy. It then waits 15 s and destroys itself.
 */
using System.Collections;
using UnityEngine;

public class ProjectSettingsEffectSpawnMultiple : MonoBehaviour {

    public float[] delays;
    public GameObject prefab;

    public Vector3 spawnPosition;

    IEnumerator Start () {
		spawnPosition = gameObject.transform.position;
        
        // Each delay counts from the previous spawn, so delays of 0.5 and 0.5 spawn at 0.5 s and 1
        // s.
        foreach (float delay in delays)
        {
            yield return new WaitForSeconds(delay);

            Camera.main.gameObject.AddComponent<ProjectSettingsEffectShakeTransform>();
            SpawnEffect(prefab, spawnPosition, 2.0f);
        }

        Camera.main.gameObject.AddComponent<ProjectSettingsEffectShakeTransform>();

        // destroy main object, but wait for effect first ( max 15s )
        yield return new WaitForSeconds(15.0f);
        Destroy(gameObject);
    }

    void SpawnEffect (GameObject prefab, Vector3 positionReal, float randomRange)
    {
        GameObject effect = (GameObject)Instantiate(prefab);
        // Offsets up to 2 units on X and Z, keeping the height of the spawn point.
        effect.transform.position = positionReal + new Vector3(Random.Range(-randomRange, randomRange), 0.0f, Random.Range(-randomRange, randomRange));
        effect.transform.rotation = Quaternion.identity;

        AudioSource audioSource = effect.GetComponentInChildren<AudioSource>();

        if (null != audioSource)
        {
            // Follows the user's sound setting when the effect carries an AudioSource.
            audioSource.mute = ProjectSettingsUser.soundOff;
        }
    }
}
