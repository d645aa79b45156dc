/*
 * Hides all direct children while the scene loader's progress bar is active and shows them
 * otherwise.
 */
using UnityEngine;

public class HideIfLoading : MonoBehaviour
{
    void LateUpdate()
    {
        bool show = !ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy;
        foreach (Transform child in transform)
            child.gameObject.SetActive(show);
    }
}
