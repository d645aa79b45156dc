/*
 * Gives a gate sounds for opening, closing and taking damage, and a damage animation. Awake clones
 * each AudioSource prefab under an "Audio sources" child. OnOpenAction, OnCloseAction and
 * OnTakeDamage then play those clones unless ProjectSettingsUser.soundOff is set. OnTakeDamage
 * sets the animator's take-damage trigger even when sound is off.
 */
using UnityEngine;

using Rendering.Systems;

public class UnitSettingsGates : MonoBehaviour
{
	public AudioSource openPrefab;
	public AudioSource closePrefab;
	public AudioSource[] takeDamagePrefab;

	private AudioSource open;
	private AudioSource close;
	private AudioSource[] takeDamage;

	private GameObject audioSources;

	private Animator animator;

	private void Awake()
	{
		animator = GetComponent<Animator>();

		// This object is created unparented, and it is attached to the gate with a zeroed local
		// transform only after all clones are added.
		audioSources = new GameObject("Audio sources");
		
		if (null != openPrefab)
		{
			open = Instantiate(openPrefab) as AudioSource;
			open.transform.parent = audioSources.transform;
			open.transform.localPosition = Vector3.zero;
			open.transform.localRotation = Quaternion.identity;
			open.transform.localScale = Vector3.one;
		}

		if (null != closePrefab)
		{
			close = Instantiate(closePrefab) as AudioSource;
			close.transform.parent = audioSources.transform;
			close.transform.localPosition = Vector3.zero;
			close.transform.localRotation = Quaternion.identity;
			close.transform.localScale = Vector3.one;
		}		

		if (takeDamagePrefab != null
			&& takeDamagePrefab.Length > 0
			)
		{
			GameObject take_damage_sounds = new GameObject("TakeDamage");
			take_damage_sounds.transform.parent = audioSources.transform;

			// The array has one slot per prefab. A null prefab is logged and its slot stays null.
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

		audioSources.transform.parent = transform;
		audioSources.transform.localPosition = Vector3.zero;
		audioSources.transform.localRotation = Quaternion.identity;
		audioSources.transform.localScale = Vector3.one;
	}

	private void OnOpenAction()
	{
		if (null != open && !ProjectSettingsUser.soundOff)
		{
			// Inside this branch soundOff is false, so this always clears mute, undoing any
			// earlier mute.
			open.mute = ProjectSettingsUser.soundOff;
			open.Play();
		}
	}

	private void OnCloseAction()
	{
		if (null != close && !ProjectSettingsUser.soundOff)
		{
			close.mute = ProjectSettingsUser.soundOff;
			close.Play();
		}
	}

	private void OnTakeDamage()
	{
		animator.SetTrigger(SystemUnityAIAnimatorController.take_damage_trigger_hash);

		if (null != takeDamage 
			&& takeDamage.Length > 0
			&& !ProjectSettingsUser.soundOff)
		{
			// The integer Random.Range excludes its upper bound; for example, three sources give
			// an index of 0, 1 or 2.
			int index = Random.Range(0, takeDamage.Length);
			AudioSource sound_source = takeDamage[index];
			sound_source.mute = ProjectSettingsUser.soundOff;
			sound_source.Play();
		}
	}
}
