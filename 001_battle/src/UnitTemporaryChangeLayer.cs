using System.Collections;
using UnityEngine;

/// <summary>
/// Позволяеть одновременное существование слоёв: враждебного, наблюдательного и дружественного
/// </summary>
public class UnitTemporaryChangeLayer : MonoBehaviour
{
    /// <summary>
    /// Продолжительность, в секундах
    /// </summary>
    public float seconds;
    /// <summary>
    /// Использоваемый слой на время
    /// </summary>
    public int temporaryLayer;
    /// <summary>
    /// Оригинальный/исходный слой
    /// </summary>
    public int originalLayer;

    /// <summary>
    /// Runs once as a coroutine. originalLayer is overwritten with the current layer, so any value
    /// set beforehand is ignored.
    /// </summary>
    private IEnumerator Start ()
    {
        originalLayer = gameObject.layer;

        transform.SetLayerRecursively(temporaryLayer);

        yield return new WaitForSeconds(seconds);

        // Do not confuse self and opponent: if current temporaryLayer outdated, then restore not needed.
        if (temporaryLayer == gameObject.layer)
        {
            // The layer is restored only if nothing else has changed it since. Otherwise the newer
            // layer is kept.
            transform.SetLayerRecursively(originalLayer);
        }

        // This removes only this component, not the unit.
        Destroy(this);
    }
}
