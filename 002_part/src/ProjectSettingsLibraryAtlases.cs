/*
 * Caches UI atlases and textures loaded from Resources. Static initialization maps each reference
 * atlas name to a resource path, choosing the HD or SD folder from the screen height. LoadAtlas
 * and LoadReference resolve names through that map and cache the results; LoadTexture caches by
 * path. UnloadSceneAssets keeps only loading-screen atlases and splash or logo textures, and turns
 * on a mode that refuses most new loads. UnloadLoadingAssets frees everything and ends that mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class ProjectSettingsLibraryAtlases {
    /// <summary>
    /// Key format for atlasNameMapping: "battle" becomes "Atlas battle reference".
    /// </summary>
    public const string referencePath = "Atlas {0} reference";
    /// <summary>
    /// Argument 0 is HD or SD and argument 1 is the atlas name, e.g. "Atlases/HD/Atlas battle HD".
    /// </summary>
    public const string hdsdPath = "Atlases/{0}/Atlas {1} {0}";
    public const string sharedPath = "Atlases/Shared/Atlas {0}";

    private const bool forceSD = false;
    /// <summary>
    /// With forceSD false, screens taller than 1500 pixels get HD; 1500 or less get SD.
    /// </summary>
    private const int height = 1500;
    private static string choice;
    private const string SD = "SD";
    private const string HD = "HD";
    /// <summary>
    /// Each name gets a reference key mapped to its HD or SD path. A name repeated across both
    /// lists would make Init's Add throw.
    /// </summary>
    public static string[] namesHDSD = {
        "achievement window",
        "battle",
        "battle hp bars",
        "battle pvp",
		"battle result window loss",
		"battle result window win",
		"defense constructor",
		"gpgs window",
        "info window",
        "leaderboards window",
        "loading",
        "map & quest info window",
        "pvp enemy window",
        "shop",
        "spells",
        "tooltips",
        "town",
        "town square window",
        "units",
        "windows"
    };

    /// <summary>
    /// These map to a single path whatever the resolution.
    /// </summary>
    public static string[] namesShared = {
        "Archer T1",
        "Archer T2",
        "Archer T3",
        "Archer T4",
        "Archer T5",
        "Archer T6",
        "Archer T7",
        "Archer T8",
        "Mage T1",
        "Mage T2",
        "Mage T3",
        "Mage T4",
        "Mage T5",
        "Mage T6",
        "Mage T7",
        "Mage T8",
        "Warrior T1",
        "Warrior T2",
        "Warrior T3",
        "Warrior T4",
        "Warrior T5",
        "Warrior T6",
        "Warrior T7",
        "Warrior T8",
		"TownSFX_atlas_additive",
		"TownSFX_atlas_alpha"
    };

    public static Dictionary<string, string> atlasNameMapping = new Dictionary<string, string>();
    public static Dictionary<string, UIAtlas> atlasMapping = new Dictionary<string, UIAtlas>();
    public static Dictionary<string, Texture> textureMapping = new Dictionary<string, Texture>();
    /// <summary>
    /// Assigning Init's result runs it during static initialization, after the three dictionaries
    /// above exist, because field initializers run in textual order.
    /// </summary>
    private static bool _init = Init();
    /// <summary>
    /// Set by UnloadSceneAssets and cleared by UnloadLoadingAssets.
    /// </summary>
    private static bool unloading = false;
    public static Texture LoadTexture(string texturePath)
    {
        // While unloading, only paths containing dragonsLogo or splash load; others return null
        // and are not cached.
        if (unloading && texturePath.IndexOf("dragonsLogo") < 0 && texturePath.IndexOf("splash") < 0)
        {
            return null;
        }
        // A null stored when Resources.Load found nothing is returned here without retrying.
        if (textureMapping.ContainsKey(texturePath))
        {
            return textureMapping[texturePath];
        }
        Texture texture = Resources.Load<Texture>(texturePath);

        // Blank paths are not cached, so they are loaded again on every call.
        AddTextureToList(texturePath, texture);

        return texture;
    }
    public static UIAtlas LoadAtlas(string atlasName)
    {
        // While unloading, only names containing loading or windows pass.
        if (unloading && atlasName.IndexOf("loading") < 0 && atlasName.IndexOf("windows") < 0)
        {
            return null;
        }
        if (atlasMapping.ContainsKey(atlasName))
        {
            return atlasMapping[atlasName];
        }
        // Unknown names return null uncached. Keys use the reference form, e.g. "Atlas battle
        // reference".
        if (!atlasNameMapping.ContainsKey(atlasName))
        {
            return null;
        }
        UIAtlas atlas = Resources.Load<UIAtlas>(atlasNameMapping[atlasName]);
        // A null load result is cached too, so later calls also return null.
        atlasMapping.Add(atlasName, atlas);

        return atlas;
    }
    /// <summary>
    /// Builds the reference key itself and skips the unloading filter. A name absent from
    /// atlasNameMapping throws KeyNotFoundException from the indexer.
    /// </summary>
    public static UIAtlas LoadReference(string name)
    {
        string atlasName = string.Format(referencePath, name);

        if (atlasMapping.ContainsKey(atlasName))
        {

            return atlasMapping[atlasName];
        }
        UIAtlas atlas = Resources.Load<UIAtlas>(atlasNameMapping[atlasName]);
        atlasMapping.Add(atlasName, atlas);

        return atlas;

    }

    /// <summary>
    /// Keeps atlases whose asset name contains "loading" and textures named with dragonsLogo or
    /// splash, and unloads the rest. Both caches are then replaced with only the kept entries.
    /// </summary>
    public static void UnloadSceneAssets()
    {
        unloading = true;
        Dictionary<string, UIAtlas> newAtlasMapping = new Dictionary<string, UIAtlas>();
        Dictionary<string, Texture> newTextureMapping = new Dictionary<string, Texture>();
        foreach (KeyValuePair<string, UIAtlas> entry in atlasMapping)
        {
            // Matches on the loaded atlas's own name, not on the cache key.
            if (entry.Value.name.IndexOf("loading") >= 0)
            {
                newAtlasMapping.Add(entry.Key, entry.Value);
            }
            else
            {
                // Only the atlas texture is unloaded; the atlas object itself is simply left out
                // of the new cache.
                Resources.UnloadAsset(entry.Value.texture);
            }
        }
        foreach (KeyValuePair<string, Texture> entry in textureMapping)
        {
            // Null entries, stored when a load found nothing, are dropped from the cache without
            // unloading.
            if (entry.Value == null)
            {
                continue;
            }
            if (entry.Value.name.IndexOf("dragonsLogo") >= 0 || entry.Value.name.IndexOf("splash") >= 0)
            {
                newTextureMapping.Add(entry.Key, entry.Value);
            }
            else
            {
                Resources.UnloadAsset(entry.Value);
            }
        }
        // The caches are swapped only after both loops, since a dictionary cannot change while it
        // is being enumerated.
        atlasMapping = newAtlasMapping.ToDictionary(entry => entry.Key, entry => entry.Value);
        textureMapping = newTextureMapping.ToDictionary(entry => entry.Key, entry => entry.Value);
    }
    /// <summary>
    /// Unloads every cached atlas texture and texture, empties both caches and ends unloading mode.
    /// atlasNameMapping is left intact, so loads work again afterwards.
    /// </summary>
    public static void UnloadLoadingAssets()
    {
        foreach (KeyValuePair<string, UIAtlas> entry in atlasMapping)
        {
            Resources.UnloadAsset(entry.Value.texture);
        }
        foreach (KeyValuePair<string, Texture> entry in textureMapping)
        {
            Resources.UnloadAsset(entry.Value);
        }
        atlasMapping.Clear();
        textureMapping.Clear();
        unloading = false;
    }
    public static void AddTextureToList(string texturePath, Texture texture)
    {
        // Skips blank paths and paths already cached, so the first texture stored for a path wins.
        if (texturePath.Trim().Length > 0 && !textureMapping.ContainsKey(texturePath))
        {
            textureMapping.Add(texturePath, texture);
        }
    }
    /// <summary>
    /// Runs once. Screen.height is read at that moment, so a later resolution change does not
    /// switch between HD and SD.
    /// </summary>
    static private bool Init()
    {
        if (Screen.height > height && !forceSD)
        {
            choice = HD;
        }
        else
        {
            choice = SD;
        }

        foreach (string name in namesHDSD)
        {
            atlasNameMapping.Add(
            string.Format(referencePath, name),
            string.Format(hdsdPath, choice, name)
            );
        }
        foreach (string name in namesShared)
        {
            atlasNameMapping.Add(
            string.Format(referencePath, name),
            string.Format(sharedPath, name)
            );
        }
        return true;
    }
}
