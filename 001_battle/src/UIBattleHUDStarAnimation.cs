/*
 * Plays a single flying star that carries an action to completion. PlayAnimation destroys any
 * earlier stars and, if the object is active, starts a coroutine. After 0.5 s, unless the battle
 * is stopped, the coroutine spawns starPrefab under this object, tweens it to destination, shrinks
 * it, and attaches a delayed destroyer that runs callback. instances tracks the spawned stars so
 * StopAnimation can remove them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UIBattleHUDStarAnimation : MonoBehaviour
{
	public GameObject starPrefab = null;

	private AudioSource appearSound = null;
	private List<GameObject> instances = new List<GameObject>();

	public void PlayAnimation(Vector3 destination, Action callback)
	{
		StopAnimation();

		if (gameObject.activeInHierarchy)
		{
			// When the object is inactive, no star is spawned and callback is never handed on.
			StartCoroutine(PlayStarAnimationWithDelay(destination, callback));
		}
	}

	public void StopAnimation()
	{
		foreach (var instance in instances)
		{
			if (instance != null)
			{
				GameObject.Destroy(instance);
			}
		}

		instances.Clear();
	}
	
	IEnumerator PlayStarAnimationWithDelay(Vector3 destination, Action callback)
	{
		yield return new WaitForSeconds(0.5F);

		if (! Rendering.CuteTowers.thisStatic.stopped)
		{
			GameObject instance = (GameObject)Instantiate(starPrefab);
			
			instance.transform.parent = transform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
			
			//for audio to be connected
			instance.GetComponent<AudioSource>().mute = appearSound.mute;
			instances.Add(instance);
			
			UtilityDestroyDelayed destr = instance.AddComponent<UtilityDestroyDelayed>();
			destr.callback = callback;
			destr.delay = 2.5F;
			
			// Measured from spawn: the move runs from 1.0 to 2.0 s, the shrink from 2.0 to 2.5 s,
			// and the destroyer fires at 2.5 s.
			TweenPosition tp = TweenPosition.Begin(instance, 1.0F, destination);
			tp.delay = 1.0F;
			tp.method = UITweener.Method.EaseOut;
			
			TweenScale ts = TweenScale.Begin(instance, 0.5F, new Vector3(0.43F, 0.43F, 0.43F));
			ts.from = new Vector3(1.0F, 1.0F, 1.0F);
			ts.delay = 2.0F;
			ts.method = UITweener.Method.BounceIn;
			
			instance.SetActive(true);
		}
	}

	void Awake()
	{
		appearSound = GetComponent<AudioSource>();
	}
}
