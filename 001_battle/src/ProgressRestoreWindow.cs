/*
 * Shows or hides this window by toggling its GameObject.
 */
using UnityEngine;

public class ProgressRestoreWindow : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
