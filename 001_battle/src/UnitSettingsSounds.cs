/*
 * Gives a unit random sounds for steps, melee, ranged attacks and taking damage, plus one death
 * sound. Awake clones every AudioSource prefab into named groups under an "Audio sources" child,
 * logging and skipping null prefabs. Each handler plays a random clone from its group, and plays
 * nothing when the group is missing or empty or when ProjectSettingsUser.soundOff is set.
 */
using UnityEngine;

using Rendering.Systems;

public class UnitSettingsSounds : MonoBehaviour
{
	public AudioSource[] stepsPrefabs;
	public AudioSource[] meleePrefab;
	public AudioSource[] rangePrefab;
	public AudioSource deathPrefab;
	public AudioSource[] takeDamagePrefab;

	private AudioSource[] steps;
	private AudioSource[] melee;
	private AudioSource[] range;
	private AudioSource death;
	private AudioSource[] takeDamage;

	private GameObject audioSources;

	private void Awake()
	{
		audioSources = new GameObject("Audio sources");

		// Only null is tested here, so an empty array still creates a "Steps" group; OnStep then
		// plays nothing because Length is 0.
		if (stepsPrefabs != null)
		{
			GameObject steps_sounds = new GameObject("Steps");
			steps_sounds.transform.parent = audioSources.transform;
			// Slots for null prefabs stay null.
			steps = new AudioSource[stepsPrefabs.Length];
			for (int i = 0; i < stepsPrefabs.Length; i++)
			{				
				if (null == stepsPrefabs[i])
				{
					Debug.LogWarning("No sound source prefab here! " + name);
					continue;
				}

				steps[i] = Instantiate(stepsPrefabs[i]) as AudioSource;
				steps[i].transform.parent = steps_sounds.transform;
				steps[i].transform.localPosition = Vector3.zero;
				steps[i].transform.localRotation = Quaternion.identity;
				steps[i].transform.localScale = Vector3.one;
			}
		}


		// The melee, range and take-damage groups are created only for non-empty arrays, so their
		// fields stay null otherwise.
		if (meleePrefab != null 
			&& meleePrefab.Length > 0
			)
		{
			GameObject melee_sounds = new GameObject("Melee");
			melee_sounds.transform.parent = audioSources.transform;

			melee = new AudioSource[meleePrefab.Length];
			for (int i = 0; i < meleePrefab.Length; i++)
			{
				if (null == meleePrefab[i])
				{
					Debug.LogWarning("No sound source prefab here! " + name);
					continue;
				}

				melee[i] = Instantiate(meleePrefab[i]) as AudioSource;
				melee[i].transform.parent = melee_sounds.transform;
				melee[i].transform.localPosition = Vector3.zero;
				melee[i].transform.localRotation = Quaternion.identity;
				melee[i].transform.localScale = Vector3.one;
			}
		}		

		if (rangePrefab != null
			&& rangePrefab.Length > 0
			)
		{
			GameObject range_sounds = new GameObject("Range");
			range_sounds.transform.parent = audioSources.transform;

			range = new AudioSource[rangePrefab.Length];
			for (int i = 0; i < rangePrefab.Length; i++)
			{
				if (null == rangePrefab[i])
				{
					Debug.LogWarning("No sound source prefab here! " + name);
					continue;
				}

				range[i] = Instantiate(rangePrefab[i]) as AudioSource;
				range[i].transform.parent = range_sounds.transform;
				range[i].transform.localPosition = Vector3.zero;
				range[i].transform.localRotation = Quaternion.identity;
				range[i].transform.localScale = Vector3.one;
			}
		}

		if (null != deathPrefab)
		{
			// The death sound is a single source placed directly under the container, not in a
			// group.
			death = Instantiate(deathPrefab) as AudioSource;
			death.transform.parent = audioSources.transform;
			death.transform.localPosition = Vector3.zero;
			death.transform.localRotation = Quaternion.identity;
			death.transform.localScale = Vector3.one;
		}

		if (takeDamagePrefab != null 
			&& takeDamagePrefab.Length > 0
			)
		{
			GameObject take_damage_sounds = new GameObject("TakeDamage");
			take_damage_sounds.transform.parent = audioSources.transform;

			takeDamage = new AudioSource[takeDamagePrefab.Length];
			for (int i = 0; i < takeDamagePrefab.Length; i++)
			{
				if (null == takeDamagePrefab[i])
				{
					Debug.LogWarning("No sound source prefab here! " + name);
					continue;
				}

				takeDamage[i] = Instantiate(takeDamagePrefab[i]) as AudioSource;
				takeDamage[i].transform.parent = take_damage_sounds.transform;
				takeDamage[i].transform.localPosition = Vector3.zero;
				takeDamage[i].transform.localRotation = Quaternion.identity;
				takeDamage[i].transform.localScale = Vector3.one;
			}
		}


		// The container is attached last and its local transform is zeroed, so every clone ends up
		// on the unit.
		audioSources.transform.parent = transform;
		audioSources.transform.localPosition = Vector3.zero;
		audioSources.transform.localRotation = Quaternion.identity;
		audioSources.transform.localScale = Vector3.one;
	}

	private void OnStep()
	{
		if (null != steps 
			&& steps.Length > 0
			&& !ProjectSettingsUser.soundOff
			)
		{
			// The integer Random.Range excludes its upper bound; for example, four step sources
			// give an index from 0 to 3.
			int index = Random.Range(0, steps.Length);
			AudioSource sound_source = steps[index];
			// soundOff is false inside this branch, so this always clears mute.
			sound_source.mute = ProjectSettingsUser.soundOff;
			sound_source.Play();
		}
	}

	private void OnMeleeAction()
	{
		if (null != melee 
			&& melee.Length > 0
			&& !ProjectSettingsUser.soundOff
			)
		{
			int index = Random.Range(0, melee.Length);
			AudioSource sound_source = melee[index];
			// A slot left null by a missing prefab is logged and nothing is played.
			if (null == sound_source)
			{
				Debug.LogWarning("No sound source here!");
				return;
			}

			sound_source.mute = ProjectSettingsUser.soundOff;
			sound_source.Play();
		}
	}

	private void OnRangeAction()
	{
		if (null != range
			&& range.Length > 0
			&& !ProjectSettingsUser.soundOff
			)
		{
			int index = Random.Range(0, range.Length);
			AudioSource sound_source = range[index];
			if (null == sound_source)
			{
				Debug.LogWarning("No sound source here!");
				return;
			}

			sound_source.mute = ProjectSettingsUser.soundOff;
			sound_source.Play();
		}
	}

	private void OnDeath()
	{
		if (null != death 
			&& !ProjectSettingsUser.soundOff
			)
		{
			// Plays without touching mute, unlike the other handlers.
			death.Play();
		}
	}

	private void OnTakeDamage()
	{
		if (null != takeDamage
			&& takeDamage.Length > 0
			&& !ProjectSettingsUser.soundOff
			)
		{
			int index = Random.Range(0, takeDamage.Length);
			AudioSource sound_source = takeDamage[index];
			sound_source.mute = ProjectSettingsUser.soundOff;
			sound_source.Play();
		}
	}
}
