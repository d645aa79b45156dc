/*
 * Loads the defense constructor scene when its button is clicked.
 */
using UnityEngine;

namespace DefenseContructor
{
    public class DefenseLoadEditorFromTown : MonoBehaviour
    {
        void OnClick()
        {
            ProjectSettingsSceneLoader.thisStatic.LoadLevel("Defense constructor scene");
        }
    }
}
