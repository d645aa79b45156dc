// Stand-in for NGUI's UIRoot: the top of the UI tree; its scaling style gives the UI units per screen pixel.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize }

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    // UI height in units: the screen height kept between the limits, or the fixed manual height.
    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.FixedSize) return manualHeight;
            return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
        }
    }

    public float pixelSizeAdjustment
    {
        get { return activeHeight / (float)Mathf.Max(1, Screen.height); }
    }
}
