using UnityEngine;

/// <summary>
/// Scene objects of the battle map that the battle code drives: the enemy gates, the parts hidden
/// when they break and the explosion that replaces them.
/// </summary>
public class EnvironmentSettings : MonoBehaviour
{
	public static EnvironmentSettings instance;

	public GameObject enemyGates;
	public GameObject[] enemyGatesDisable;
	public GameObject enemyGatesExplosion;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
