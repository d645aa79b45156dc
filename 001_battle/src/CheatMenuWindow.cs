/*
 * Shows the cheat menu above the windows panel and offers the tutorial and game finishing buttons
 * only to players below set levels.
 */
using battle;
using JetBrains.Annotations;
using models.user;
using UnityEngine;

public class CheatMenuWindow : MonoBehaviour
{
    public GameObject buttonFinishTutorial;
    public GameObject buttonFinishGame;
    /// <summary>
    /// Depth of the WindowsPanel UIPanel before OnEnable raised it; OnDisable restores it.
    /// </summary>
    private int wpDepth;

    void OnEnable()
    {
        // 2014-11-27 13:44 Так получается еще и интерфейсные кнопки захватываем, а нам вроде и не нужно. Повышаю глубину окна и делаю окно независимым.
        WindowsPanel wp = FindObjectOfType<WindowsPanel>();
        UIPanel wpP = wp.GetComponent<UIPanel>();
        wpDepth = wpP.depth;
		wpP.depth = 10001;
        if (UserModel.Instance != null)
        {
            int playerLevel = UserModel.Instance.progress.level;
            if (buttonFinishTutorial != null)
            {
                // Buttons are hidden by zero scale rather than by deactivation; the tutorial one
                // shows below level 3 and the game one below level 42, so level 10 shows only the
                // second.
                buttonFinishTutorial.transform.localScale = Vector3.zero;
                if (playerLevel < 3)
                    buttonFinishTutorial.transform.localScale = Vector3.one;
            }
            if (buttonFinishGame != null)
            {
                buttonFinishGame.transform.localScale = Vector3.zero;
                if (playerLevel < 42)
                    buttonFinishGame.transform.localScale = Vector3.one;
            }
        }
    }

    void OnDisable()
    {
        WindowsPanel wp = FindObjectOfType<WindowsPanel>();
        if (null != wp)
        {
            UIPanel wpP = wp.GetComponent<UIPanel>();
            wpP.depth = wpDepth;
        }
    }
}
