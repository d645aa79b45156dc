/*
 * Flips the defense scene between editor and battle: if an active DefenseEditor is found it
 * launches the battle, otherwise it returns to the editor.
 */
using UnityEngine;

namespace DefenseContructor
{
    public class DefenseTry : MonoBehaviour
    {
        void OnClick()
        {
            ToggleMode();
        }

        private void ToggleMode()
        {
            DefenseEditor editor = Object.FindObjectOfType<DefenseEditor>();

            if (editor != null && editor.gameObject.activeSelf)
            {
                DefenseBattleLauncher.Launch();
            }
            else
            {
                DefenseBattleLauncher.BackToEditor();
            }
        }
    }
}
