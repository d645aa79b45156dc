/*
 * Registers itself as the static instance, raises its panel depth outside scene 1, and on click
 * hides the player menu.
 */
using UnityEngine;

public class PopUps : MonoBehaviour
{
	public	static PopUps			instance;
	public	PlayerMenuPopUp			playerMenu;

	void	Awake ()
	{
		instance = this;
	}

	void	Start ()
	{
		UIPanel	panel = GetComponent<UIPanel> ();

		if (Application.loadedLevel != 1)
			panel.depth = 10002;
	}

	void	OnClick ()
	{
		playerMenu.gameObject.SetActive (false);
		playerMenu.target = null;
	}
}
