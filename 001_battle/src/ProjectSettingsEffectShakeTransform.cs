/*
 * Shakes the attached object's rotation after a 0.45 s delay, shrinking the shake by a fixed step
 * each frame. It then restores the starting rotation and removes itself.
 */
using UnityEngine;

public class ProjectSettingsEffectShakeTransform : MonoBehaviour
{
    Quaternion origRot;
    float delay = 0.45f;
    float amplitude = 0.375f;
    float attenuation = 0.0625f;

    public void Awake () {
        origRot = transform.rotation;
    }

    public void LateUpdate () {
        float currentAmp = Time.deltaTime;

        if (delay > 0)
        {
            delay -= currentAmp;
            return;
        }

        if (amplitude <= 0) {
            transform.rotation = origRot;
            Destroy(this);
            return;
        }

        // 0.375 minus 0.0625 per frame reaches 0 on the sixth frame, whose zero range leaves
        // origRot. The seventh frame destroys the component. The noise is scaled by deltaTime.
        amplitude -= attenuation;
        transform.rotation = new Quaternion(
            origRot.x + Random.Range(-amplitude, amplitude) * currentAmp,
            origRot.y + Random.Range(-amplitude, amplitude) * currentAmp,
            origRot.z + Random.Range(-amplitude, amplitude) * currentAmp,
            origRot.w + Random.Range(-amplitude, amplitude) * currentAmp
            );
    }
}
