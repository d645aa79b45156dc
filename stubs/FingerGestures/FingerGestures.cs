// Stand-in for the FingerGestures input kit: its singleton, whose enabled flag lets recognizers and detectors raise events. Nothing reads a touch screen here: the host raises gestures through the Raise methods of the recognizers and detectors.
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    static FingerGestures mInstance;

    public static FingerGestures Instance
    {
        get
        {
            if (mInstance == null) mInstance = FindObjectOfType<FingerGestures>();
            return mInstance;
        }
    }

    protected virtual void Awake()
    {
        if (mInstance == null) mInstance = this;
    }

    // Input goes through while no FingerGestures object exists or while it is enabled.
    internal static bool InputEnabled
    {
        get
        {
            FingerGestures fg = Instance;
            return fg == null || fg.enabled;
        }
    }
}
