/*
 * Drives an overlay material with a rectangular hole. Set writes the hole's centre and half size
 * and starts the overlay fully transparent. FadeIn and FadeOut animate the overlay alpha between 0
 * and 0.78.
 */
using UnityEngine;

public class TooltipOverlayHole : MonoBehaviour
{
    UITexture texture;

    float fromAlpha;
    float toAlpha;
    /// <summary>
    /// A value of 1 or more means idle. FadeIn and FadeOut reset it to 0, and LateUpdate advances
    /// it by unscaled delta time over animationDuration seconds.
    /// </summary>
    float lerpControl = 1f;
    float animationDuration = 1f;

	public void Set(Vector2 center, Vector2 size)
    {
        SetOverlayHole(center, size);
    }

    public void FadeIn()
    {
        fromAlpha = 0f;
        toAlpha = 0.78f;
        lerpControl = 0f;
    }

    public void FadeOut()
    {
        fromAlpha = 0.78f;
        toAlpha = 0f;
        lerpControl = 0f;
    }

    void SetOverlayHole(Vector2 center, Vector2 size)
    {        
        texture = gameObject.GetComponent<UITexture>();
        texture.material.SetVector("_HalfSize", new Vector4(size[0] * 0.5f, size[1] * 0.5f, 0f, 0f));
        texture.material.SetVector("_Center", new Vector4(center[0], center[1], 0f, 0f));
        texture.material.SetVector("_MainColor", new Vector4(0f, 0f, 0f, 0f));
    }

    void LateUpdate ()
    {
        if (texture.drawCall == null) return;
        if (lerpControl < 1f)
        {
            // Mathf.Lerp clamps the parameter at 1, so the final frame lands exactly on toAlpha.
            lerpControl += RealTime.deltaTime / animationDuration;
            float alpha = Mathf.Lerp(fromAlpha, toAlpha, lerpControl);
            texture.drawCall.dynamicMaterial.SetVector("_MainColor", new Vector4(0f, 0f, 0f, alpha));
        }
    }
}
