/*
 * Shows a small action popup beside a player's name entry, offering profile, preview and visit
 * buttons, and starts a visit to that player's base. Show starts ShowCoroutine, which decides
 * whether to open, toggle or hide the popup. It then calls Resize to hide the buttons that don't
 * apply and size the background, and places the popup on screen. The fields target, enemyName and
 * isBot hold the current player for the click handlers. Visit and VisitWithResult are static, so
 * other code can start a visit without the popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerMenuPopUp : MonoBehaviour
{
	public UISprite	tail;
	public UIButton profileButton;
	public UIButton previewButton;
	public UIButton visitButton;
	public GameObject target
		;

	private string enemyName;
	private bool isBot;

	public void Show (UIRoot uiRoot, UIPanel panel, UISprite backgroundSprite, string player_name, bool isBot = false)
	{
		CoroutineHandler.StartCoroutine_Static (ShowCoroutine (uiRoot, panel, backgroundSprite, player_name, isBot));
	}

	IEnumerator ShowCoroutine (UIRoot uiRoot, UIPanel panel, UISprite backgroundSprite, string player_name, bool isBot)
	{
		// XOR with true flips activeSelf, so a second Show on the same entry closes an open popup
		// or reopens a closed one.
		bool b = true; // capture variable

		UIWidget widget = GetComponent<UIWidget> ();
		// Kept invisible until positioning finishes, so the popup never flashes at its old place.
		widget.alpha = 0.0f;

		// The local player gets no menu; clearing target makes the next click on any entry a fresh
		// open.
		if (player_name == models.user.UserModel.Instance.name) {
			target = null;
			enemyName = string.Empty;
			gameObject.SetActive (false);
			yield break;
		}

		// check background boundaries
		Bounds element_bounds = NGUIMath.CalculateRelativeWidgetBounds (backgroundSprite.transform.parent, backgroundSprite.transform);
		Vector3 constraint = panel.CalculateConstrainOffset (element_bounds.min, element_bounds.max);
		// A vertical clipping offset larger than half the entry's height means the entry is mostly
		// scrolled out of the panel, so the popup is hidden.
		if (Mathf.Abs (constraint.y) > backgroundSprite.height / 2) {
			target = null;
			enemyName = string.Empty;
			gameObject.SetActive (false);
			yield break;
		}

		if (target == backgroundSprite.gameObject) {
			gameObject.SetActive (gameObject.activeSelf ^ b); // toggle
		} else {
			gameObject.SetActive (true);
		}
		target = backgroundSprite.gameObject;
		enemyName = player_name;
		this.isBot = isBot;

		// Gives NGUI a moment to lay out before Resize and the position reads.
		yield return new WaitForSeconds (0.1f); // wait resize

		Resize ();

		transform.position = backgroundSprite.transform.position;

		Vector2 screen_position;
		// Tries the town camera first and then any UICamera; if there is neither, the widget size
		// is used, which makes the next check false, so nothing moves.
		if (null != UITownCamera.thisStatic) {
			screen_position = (UITownCamera.thisStatic.camera.WorldToScreenPoint (widget.cachedTransform.position) * uiRoot.pixelSizeAdjustment);
		} else {
			UICamera guiCamera = FindObjectOfType<UICamera> ();
			if (null != guiCamera) {
				screen_position = (guiCamera.camera.WorldToScreenPoint (widget.cachedTransform.position) * uiRoot.pixelSizeAdjustment);
			} else {
				screen_position.x = widget.width;
				screen_position.y = widget.height;
			}
		}
		// Pushes the popup up when it would hang below the screen, e.g. height 200 at screen y 150
		// moves it up by 50.
		if (screen_position.y - widget.height < 0) {
			widget.cachedTransform.localPosition += (new Vector3 (0.0f, widget.height - screen_position.y, 0.0f));
		}

		Vector3 local_position = widget.cachedTransform.InverseTransformPoint (backgroundSprite.transform.position);
		// Anchors the tail from 10 to 40 units below the entry's local height, so it points at the
		// clicked entry.
		tail.topAnchor.Set (1.0f, local_position.y - 10.0f);
		tail.bottomAnchor.Set (1.0f, local_position.y - 40.0f);

		// Fades in only if the toggle left the popup open.
		if (gameObject.activeSelf) {
			yield return new WaitForSeconds (0.1f); // wait resize
			widget.alpha = 1.0f;
		}
	}

	private void Resize ()
	{
		// Starts from three buttons and subtracts one for each button hidden, so count is the
		// number of rows shown.
		int count = 3;
		profileButton.gameObject.SetActive (true);
		previewButton.gameObject.SetActive (true);
		visitButton.gameObject.SetActive (true);

		if (isBot) {
			count = count - 1;
			profileButton.gameObject.SetActive (false);
		}

		if (Application.loadedLevel != 1)
		{
			count = count - 1;
			previewButton.gameObject.SetActive (false);
		}

		if (enemyName == models.user.UserModel.Instance.name) {
			count = count - 1;
			visitButton.gameObject.SetActive (false);
		}

		UIGrid[] grids = GetComponentsInChildren<UIGrid> (true);

		if (null != grids && grids.Length > 0) {
			UIGrid grid = grids [0];
			grid.Reposition ();
			grid.repositionNow = true;

			UIWidget[] widgets = GetComponentsInChildren<UIWidget> (true);
			if (null != widgets && widgets.Length > 0) {
				UIWidget widget = widgets [0];
				// The first widget in the children is sized to the visible rows plus 10, e.g. two
				// rows of cellHeight 50 give 110.
				widget.SetDimensions (widget.width, Mathf.RoundToInt (count * grid.cellHeight + 10));
			}
		}
	}

	public static void VisitWithResult (PreviewResult result)
	{
		// Clears the waiting indicator set by Visit before any early return.
		ProjectSettingsSceneLoader.thisStatic.Waiting (false);

		// invalid battle, show error (normally this will not happend, since server will catch this already)
		if (result.battle == null) {
			Debug.LogError ("HANDLE NULL BATTLE");
			return;
		}

		// set preview timer
		long time = Server.Now;
		// Saves the server time of the visit as a string under "Pvp time".
		PlayerPrefs.SetString ("Pvp time", time.ToString ());
		PlayerPrefs.Save ();

		// set cute towers for visit
		Rendering.CuteTowers.SetVisit ();

		// Each hired unit id maps to 0; ToDictionary throws if an id appears twice.
		List<int> commons = new List<int> (models.user.UserModel.Instance.GetHiredUnits ());

		// set battle 
		Rendering.CuteTowers.SetBattle (result.battle, 
		                                commons.ToDictionary (x => x, x => 0));
		
		
		ProjectSettingsSceneLoader.thisStatic.LoadLevel (ProjectSettingsDbScenes.GetName (ProjectSettingsDbScenes.Type.Pvp));

	}

	/// <summary>
	/// In scene 1 it loads the Pvp scene through VisitWithResult, fetching the preview first if
	/// none is given. In any other scene it passes only the name to PVPEnemy.
	/// </summary>
	public static void Visit (string enemyName, PreviewResult result = null, bool isBot = false)
	{
		if (Application.loadedLevel == 1)
		{
			if (result != null) {
				VisitWithResult (result);
			} else {
				ProjectSettingsSceneLoader.thisStatic.Waiting (true);
				ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(true);

				PreviewCommand cmd = new PreviewCommand (enemyName, isBot);

				// On error it undoes the waiting state and the enabled object, and stays in the
				// current scene.
				cmd.Run (null, PlayerMenuPopUp.VisitWithResult, (RestError error) => {
					ProjectSettingsSceneLoader.thisStatic.Waiting (false);
					ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
					Debug.LogError ("VISIT PREVIEW ERROR");
					return;
				});
			}
		} else {
			PVPEnemy.thisStatic.preview_enemy_name = enemyName;
			PVPEnemy.thisStatic.TryPreviewEnemy ();
		}
	}

	void OnEnable ()
	{
		// Set replaces any existing handler, and OnDisable removes them, so repeated
		// enable/disable never stacks calls.
		EventDelegate.Set (profileButton.onClick, OnProfileButtonClick);
		EventDelegate.Set (previewButton.onClick, OnPreviewButtonClick);
		EventDelegate.Set (visitButton.onClick, OnVisitButtonClick);
	}

	void OnDisable ()
	{
		EventDelegate.Remove (profileButton.onClick, OnProfileButtonClick);
		EventDelegate.Remove (previewButton.onClick, OnPreviewButtonClick);
		EventDelegate.Remove (visitButton.onClick, OnVisitButtonClick);
	}

	void OnProfileButtonClick ()
	{
		if (Application.loadedLevel == 1)
		{
			Window window = PlayerTownStructure.thisStatic.profileWindow.GetComponent<Window> ();
			window.useBackButton = true;
			PlayerTownStructure.thisStatic.profileWindow.Show (enemyName, true);
		} else {
			Window window = UIBattlePlayer.thisStatic.profile.GetComponent<Window> ();
			window.useBackButton = true;
			UIBattlePlayer.thisStatic.profile.Show (enemyName, true);
		}
	}
	
	void OnPreviewButtonClick ()
	{
		WindowsPanel windowsPanel = FindObjectOfType<WindowsPanel> ();
		
		// Preview only works in scene 1, matching Resize, which hides this button elsewhere.
		if (Application.loadedLevel == 1)
		{
			PlayerTownStructure.thisStatic.pvpEnemyWindow.enemy_name = enemyName;
			PlayerTownStructure.thisStatic.pvpEnemyWindow.is_bot = isBot;
			Window window = PlayerTownStructure.thisStatic.pvpEnemyWindow.GetComponent<Window> ();
			windowsPanel.Activate (window, null);
		}
	}
	
	void OnVisitButtonClick ()
	{
		WindowsPanel windowsPanel = FindObjectOfType<WindowsPanel> ();
		
		if (Application.loadedLevel == 1)
		{
			Visit (enemyName, null, isBot);
		} else {
			// Outside scene 1 the open windows are closed first, and Visit runs in the close
			// callback.
			windowsPanel.Close (() => {
				Visit (enemyName, null, isBot);
			});
		}
	}

	void OnClick ()
	{
		// Clicking the popup body closes it and clears target, so the next Show opens instead of
		// toggling.
		gameObject.SetActive (false);
		target = null;
	}
}
