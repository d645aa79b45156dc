using UnityEngine;
public class HaveAccountWindow : MonoBehaviour
{
    private int wpDepth;

    /// <summary>
    /// Uses depth 20001, higher than the cheat menu's 10001, and restores the saved depth on
    /// disable.
    /// </summary>
    void OnEnable()
    {
        // 2014-11-27 13:44 Так получается еще и интерфейсные кнопки захватываем, а нам вроде и не нужно. Повышаю глубину окна и делаю окно независимым.
        WindowsPanel wp = FindObjectOfType<WindowsPanel>();
        UIPanel wpP = wp.GetComponent<UIPanel>();
        wpDepth = wpP.depth;
        wpP.depth = 20001;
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
