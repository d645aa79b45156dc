/*
 * Points each named NGUI reference atlas at its SD or HD replacement when the scene starts, in
 * edit mode too. Textures recorded by the last run sit in a static list and are unloaded at the
 * next Awake before new replacements are assigned, after which unused assets are released.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ProjectSettingsLibraryAtlases : MonoBehaviour
{
    public const string referencePath = "Atlases/Reference/Atlas {0} reference";
    public const string replacementPath = "Atlases/{0}/Atlas {1} {0}";

    private const int height = 768; //bound of SD and HD atlases
    private const string SD = "SD";
    private const string HD = "HD";

    public string[] names;
    public bool forceSD = true;
    
    static List<Texture> previous_atlas_textures;

    private static void UnloadPreviousTextures()
    {
        if (previous_atlas_textures == null)
            return;
        foreach (var i in previous_atlas_textures)
        {
            Resources.UnloadAsset(i);
        }
    }

    /// <summary>
    /// Разгружает старые атласы и грузит новые атласы с правильным разрешением SD или HD
    /// </summary>
    private void UpdateReferenceAtlases()
    {
        // Screens up to 768 pixels high, or any screen while forceSD is set, use SD; a 1080-pixel
        // screen gets HD only with forceSD off.
        string path_part1 = Screen.height <= height || forceSD ? SD : HD;
        
        previous_atlas_textures = new List<Texture>();
        for (int i = 0; i < names.Length; i++)
        {
            string name = names[i];
            UIAtlas reference = LoadReference(name);
            // For name Main at SD this loads Atlases/SD/Atlas Main SD onto the atlas loaded from
            // Atlases/Reference/Atlas Main reference.
            reference.replacement = Resources.Load<UIAtlas>(string.Format(replacementPath,path_part1,name));
            previous_atlas_textures.Add(reference.texture);
        }
        
        Resources.UnloadUnusedAssets();
    }

    public static UIAtlas LoadReference(string atlasName)
    {
        return Resources.Load<UIAtlas>(string.Format(referencePath, atlasName));
    }

    int previousHeight;

    /// <summary>
    /// Обновление путей ссылочных атласов, происходит только на старте сцены
    /// </summary>
    void Awake()
    {
        previousHeight = Screen.height;
        UnloadPreviousTextures();
        UpdateReferenceAtlases();
    }
}
