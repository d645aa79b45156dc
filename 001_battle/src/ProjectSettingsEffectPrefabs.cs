/*
 * Holds four effect prefab references assigned in the inspector.
 */
using UnityEngine;

public class ProjectSettingsEffectPrefabs : MonoBehaviour {

	public GameObject start;
	public GameObject launch;
	public GameObject target;
	public GameObject area;

}
