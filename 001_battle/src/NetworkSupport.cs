using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the reporting of a failed request in the next frame, so it never holds up or breaks the
/// error handling that hands it over.
/// </summary>
public static class NetworkSupport
{
	public static void Run(Action action)
	{
		CoroutineHandler.StartCoroutine_Static(RunNextFrame(action));
	}

	private static IEnumerator RunNextFrame(Action action)
	{
		yield return null;
		try
		{
			action();
		}
		catch (Exception e)
		{
			Debug.LogWarning("NetworkSupport: " + e.Message);
		}
	}
}
