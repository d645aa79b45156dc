/*
 * Confirms quitting the application from a modal window that GlobalShortcuts opens and closes
 * through the static thisStatic reference. Opening pauses time and closing unpauses it, but only
 * while a battle player UI exists. Confirming either quits at once or, during a battle that
 * counts, first reports the player's recorded actions to the server and quits once the request
 * ends, whether with a result or an error.
 */
using battle;
using battle.Utilities;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>Окно завершения приложения по системной кнопке "Назад". </summary>
public class ApplicationCloseWindow : MonoBehaviour
{
    public static ApplicationCloseWindow thisStatic;
    public UIButton yesButton;
    public UIButton noButton;
    public UIButton closeButton;
    
    #region Back button.

    public void Open()
    {
	    // ставим бой на паузу
	    if (null != UIBattlePlayer.thisStatic)
		    TimeManager.Pause();
        gameObject.SetActive(true);
    }

    public void Close()
    {
		// отжимаем бой с паузы
	    if (null != UIBattlePlayer.thisStatic)
		    TimeManager.Unpause();
        gameObject.SetActive(false);
    }
    
    #endregion Back button.

    [UsedImplicitly]
    void Awake ()
    {
        // Set before the window is deactivated below, so Open can still be reached while the
        // window is hidden.
        thisStatic = this;
        EventDelegate.Add(noButton.onClick, Close);
        EventDelegate.Add(yesButton.onClick, CloseApplication);
        EventDelegate.Add(closeButton.onClick, Close);
        gameObject.SetActive(false);
        transform.localScale = Vector3.one;
    }
    
    void CloseApplication()
    {
        if (Rendering.CuteTowers.thisStatic != null)
        {
            FinishBattle();
        }
        else
        {
            Application.Quit();
        }
    }
    
    void FinishBattle()
    {
        // The last clause reads as no defense scene, or a defense scene that is a real battle and
        // not a test one, because && binds tighter than ||.
        if (!Rendering.CuteTowers.IsTutorial
             && !Rendering.CuteTowers.IsEnemyChooseMode
             && !Rendering.CuteTowers.IsEnemyVisitMode
             && !Rendering.CuteTowers.isReplay
            && (DefenseSceneReferences.thisStatic == null
                || DefenseSceneReferences.is_battle && !DefenseSceneReferences.is_test_battle))
        {
            PlayerActions actions = Rendering.CuteTowers.thisStatic.systemPlayer.GetAndClearPlayerActions();
            BattleVerifyCommand command = new BattleVerifyCommand(
                Rendering.CuteTowers.battle._id,
                actions);
            command.Run(
                null,
                result =>
                {
                    Application.Quit();
                },
                error =>
                {
                    Application.Quit();
                });
        }
        else
        {
            Application.Quit();
        }
    }
}
