// Stand-in for NGUI's NGUITools: the helpers the code calls (parent search, camera for a layer, sound as a no-op).
using UnityEngine;

public static class NGUITools
{
    // No sound is played here; there is no audio source to hand back.
    public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) { return null; }

    // The first T on the object or one of its parents.
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        return trans != null ? FindInParents<T>(trans.gameObject) : null;
    }

    // The camera that draws the layer: a UI camera first, then any other.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uiCam in UICamera.list)
        {
            Camera cam = uiCam != null ? uiCam.cachedCamera : null;
            if (cam != null && (cam.cullingMask & mask) != 0) return cam;
        }
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            if ((cam.cullingMask & mask) != 0) return cam;
        return null;
    }
}
