using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for static code on one object of its own that survives scene loads, so a
/// coroutine keeps going while the scene that started it is replaced.
/// </summary>
public class CoroutineHandler : MonoBehaviour
{
	private static CoroutineHandler instance;

	public static Coroutine StartCoroutine_Static(IEnumerator routine)
	{
		if (null == instance)
		{
			GameObject go = new GameObject("CoroutineHandler");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<CoroutineHandler>();
		}
		return instance.StartCoroutine(routine);
	}
}
