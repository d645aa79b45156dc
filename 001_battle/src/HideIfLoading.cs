using UnityEngine;

public class HideIfLoading : MonoBehaviour
{
    /// <summary>
    /// Runs after Update, so it sees this frame's progress bar state.
    /// </summary>
    void LateUpdate()
    {
        gameObject.SetActive(!ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy);
    }
}
