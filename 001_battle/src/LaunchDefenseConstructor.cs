/*
 * On click, starts a coroutine through the static handler that closes any open windows panel,
 * waits one second of scaled time, then returns to the defense editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DefenseContructor;

public class LaunchDefenseConstructor : MonoBehaviour
{
	private void OnClick()
	{
		CoroutineHandler.StartCoroutine_Static(BackToEditor());
	}

	private IEnumerator BackToEditor()
	{
		var windows_panel = FindObjectOfType<WindowsPanel>();
		if (null != windows_panel)
			windows_panel.Close();

		yield return new WaitForSeconds(1);

		DefenseBattleLauncher.BackToEditor();
	}
}
