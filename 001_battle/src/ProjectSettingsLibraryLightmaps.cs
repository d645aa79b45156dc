/*
 * Swaps the scene's lightmaps and active objects between inspector-defined entries. Awake chooses
 * the entry from the current level, or from the scene when no level is set.
 */
using UnityEngine;

public class ProjectSettingsLibraryLightmaps : MonoBehaviour
{

	public	static ProjectSettingsLibraryLightmaps	thisStatic;

	public string scene;
	public Entry[] data;

	[System.Serializable]
	public class Entry
	{
		public NearFar[] lightmaps;
		public GameObject[] objects;

		[System.Serializable]
		public class NearFar
		{
			public string near;
			public string far;
		}
	}

	public void Set (int index)
	{
		// Wraps the index, e.g. 5 with four entries gives 1; an empty data array makes the modulo
		// throw.
		index %= data.Length;

		Entry entry = data[index];

		// All entries' objects are switched off before the chosen ones are switched on, so an
		// object shared by several entries ends up active.
		foreach (Entry d in data)
		{
			foreach (GameObject o in d.objects)
				o.SetActive(false);
		}

		foreach (GameObject o in entry.objects)
			o.SetActive(true);

		// Releases the current lightmap textures before loading the new ones from
		// Lightmaps/scene/name.
		foreach (LightmapData l in LightmapSettings.lightmaps)
		{
			Resources.UnloadAsset(l.lightmapNear);
			Resources.UnloadAsset(l.lightmapFar);
		}

		LightmapData[] lightings = new LightmapData[entry.lightmaps.Length];

		for (int i = 0; i < entry.lightmaps.Length; i++)
		{
			Entry.NearFar nearFar = entry.lightmaps[i];
			lightings[i] = new LightmapData()
			{
				lightmapNear = Resources.Load<Texture2D>(string.Format("Lightmaps/{0}/{1}", scene, nearFar.near)),
				lightmapFar =  Resources.Load<Texture2D>(string.Format("Lightmaps/{0}/{1}", scene, nearFar.far)),
			};
		}

		LightmapSettings.lightmaps = lightings;
		Resources.UnloadUnusedAssets();
	}

	void Awake ()
	{
		thisStatic = this;

		if (Rendering.CuteTowers.level == null) // if level is null, set lightmap according to scene (CASE: inside of main menu)
		{
			if (!DefenseSceneReferences.is_battle)
			{
				Set(0);
			}
			else
			{
				if (data.Length >= 4)
				{
					// Random.Range with ints excludes the upper bound, so a battle picks entry 0
					// or 1.
					Set(Random.Range(0, 2));
				}
				else
				{
					Set(0);
				}
			}
		}
		else
		{
			if (Rendering.CuteTowers.level.levelId == 51)
			{
				// Level 51 always uses entry 2; other levels use their sceneId, wrapped by Set.
				Set(2);
			}
			else
			{
				Set(Rendering.CuteTowers.level.sceneId);
			}
		}
	}
}
