/*
 * Maps the Escape key, which Unity also reports for the Android back button, to the current
 * screen's back action, checking conditions in priority order each frame. With a window open on
 * the WindowsPanel, the key hides the ShowMeHow hint or steps back through windows in town, the
 * defense constructor or a battle, and does nothing in tutorials or while result or release note
 * windows are up. With no window open, it closes the level-up window, is ignored while the new PVP
 * season window shows, hides a visible hint, returns from the defense constructor to town, or else
 * toggles the application close window.
 */
using UnityEngine;

public class GlobalShortcuts : MonoBehaviour
{
    private WindowsPanel windowsPanel;

    void Awake()
    {
        // Cached once; Update assumes a WindowsPanel exists in the scene.
        windowsPanel = FindObjectOfType<WindowsPanel>();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            DragonWarlodsFzObserver dragonWarlodsFz = FindObjectOfType<DragonWarlodsFzObserver>();
            // The press is ignored while this observer's isFunzayShown is set.
            if (dragonWarlodsFz != null && dragonWarlodsFz.isFunzayShown)
            {
                return;
            }
            
            bool wpo =  windowsPanel.IsOpen;
            
            if (wpo)
            {
                // Town takes precedence: when PlayerTownStructure exists, the defense and battle
                // branches below are not checked even if their conditions hold.
                if (PlayerTownStructure.thisStatic != null)
                {
					if( false == PlayerTownStructure.IsTutorial 		 &&
                        false == PlayerTownStructure.IsOldPlayerTutorial &&
                        false == PlayerTownStructure.thisStatic.releaseNoteWindow.gameObject.activeSelf)
                    {
                        if (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
                        {
                            ShowMeHow_HideOnClick.Hide( );
                        }
                        else
                        {
                            windowsPanel.Back(null);
                        }
                    }
                }

                else if (DefenseConstructorHUD.instance != null && DefenseConstructorHUD.instance.gameObject.activeInHierarchy)
                {
                    var tutorial = FindObjectOfType<DefenseTutorial>();
                    // Back is handled only when no DefenseTutorial is found or its object is
                    // active.
                    if (tutorial == null || tutorial.gameObject.activeSelf)
                    {
                        if (DefenseConstructorHUD.instance.showMeHow.gameObject.activeSelf)
                        {
                            ShowMeHow_HideOnClick.Hide( );
                        }
                        else
                        {
                            windowsPanel.Back(null);
                        }
                    }
                }
                else if (UIBattlePlayer.thisStatic != null &&
                    UIBattlePlayer.thisStatic.gameObject.activeInHierarchy &&
                    !Rendering.CuteTowers.IsTutorial &&
                    !PlayerTownStructure.IsOldPlayerTutorial &&
                         !UIBattlePlayer.thisStatic.resultWindow.gameObject.activeSelf )
                {
                    if (UIBattlePlayer.thisStatic.showMeHow.gameObject.activeSelf)
                    {
                        ShowMeHow_HideOnClick.Hide();
                    }
                    else
                    {
                        windowsPanel.Back(null);
                    }
                }
            }
            else if (PlayerTownStructure.thisStatic != null && PlayerTownStructure.thisStatic.levelUpWindow.gameObject.activeSelf)
            {
                PlayerTownStructure.thisStatic.levelUpWindow.gameObject.SetActive( false);
            }
            else if (PlayerTownStructure.thisStatic != null && PlayerTownStructure.thisStatic.newPVPSeasonWindow.gameObject.activeSelf)
            {
                // Escape does nothing while the new PVP season window is shown, and the later
                // branches are skipped.
                return;
            }
            else if (PlayerTownStructure.thisStatic	!= null && PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
            {
                ShowMeHow_HideOnClick.Hide();
            }
            else if (UIBattlePlayer.thisStatic != null &&
                    UIBattlePlayer.thisStatic.gameObject.activeInHierarchy &&
                    UIBattlePlayer.thisStatic.showMeHow.gameObject.activeSelf)
            {
                ShowMeHow_HideOnClick.Hide();
            }
            else if (DefenseConstructorHUD.instance != null &&
                DefenseConstructorHUD.instance.gameObject.activeInHierarchy &&
                DefenseConstructorHUD.instance.showMeHow.gameObject.activeSelf)
            {
                ShowMeHow_HideOnClick.Hide();
            }
            else if (DefenseConstructorHUD.instance != null &&
                    DefenseConstructorHUD.instance.gameObject.activeInHierarchy)
            {
                // With no window open in the defense constructor, Escape acts like a click on its
                // DefenseBack2Town handler, if one is found.
                var handler = FindObjectOfType<DefenseBack2Town>();
                if (handler != null)
                {
                    handler.OnClick();
                }
            }
            else if (!ApplicationCloseWindow.thisStatic.gameObject.activeSelf)
            {
                ApplicationCloseWindow.thisStatic.Open();
            }
            else
            {
                ApplicationCloseWindow.thisStatic.Close();
            }
        }
    }
}
