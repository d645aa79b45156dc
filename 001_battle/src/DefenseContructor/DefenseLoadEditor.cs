/*
 * A button that returns to the defense editor, first closing any open WindowsPanel and going back
 * only from its close callback; it hides itself whenever it is enabled in battle mode.
 */
using UnityEngine;

namespace DefenseContructor
{
    public class DefenseLoadEditor : MonoBehaviour
    {
        void OnClick()
        {
            WindowsPanel wp = FindObjectOfType<WindowsPanel>();
            if (null != wp)
            {
                wp.Close(CancelTry);
            }
            else
            {
                CancelTry();
            }
        }

        void CancelTry()
        {
            DefenseBattleLauncher.BackToEditor();
        }

        void OnEnable()
        {
            if (DefenseSceneReferences.is_battle)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
