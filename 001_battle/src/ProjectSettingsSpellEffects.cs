/*
 * Keeps the first instance as a persistent singleton that holds effect prefabs; later copies
 * destroy their own GameObject in Awake.
 */
using UnityEngine;
using Rendering;

public class ProjectSettingsSpellEffects : MonoBehaviour
{
    public static ProjectSettingsSpellEffects thisStatic;

    public ProjectSettingsEffectPrefabs[] prefabs;

    void Awake()
    {
        if (null != thisStatic)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            thisStatic = this;
        }
    }
}
