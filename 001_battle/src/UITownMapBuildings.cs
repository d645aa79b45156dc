/*
 * Holds the building structures that are direct children of this object. Awake collects them and
 * publishes the instance through thisStatic. GetBuilding looks one up by id, and the next and
 * previous lookups step through ProjectSettingsDbBuildings.BuildingsScrollIds with wraparound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using models.content.building;
using models.user;
using UnityEngine;

public class UITownMapBuildings : MonoBehaviour {
	
	public static UITownMapBuildings thisStatic;
	
	public List<UITownMapBuildingStructure> buildingList;
	
	public UITownMapBuildingStructure GetBuilding(int buildingId)
	{
		// Returns null when no listed building has the id.
		return buildingList.Where(x => x.buildingId == buildingId).FirstOrDefault();
	}
	
	public int GetNextBuildingId(int currentBuildingId)
	{
		int index = ProjectSettingsDbBuildings.BuildingsScrollIds.ToList().IndexOf(currentBuildingId);
		
		// Past the last index wraps to 0: with length 5, index 4 becomes 0. An unknown id gives -1
		// + 1 = 0, the first id.
		index++;
		if (index == ProjectSettingsDbBuildings.BuildingsScrollIds.Length)
		{
			index = 0;
		}
		
		int id = ProjectSettingsDbBuildings.BuildingsScrollIds[index];
		
		return id;
	}
	
	public int GetPreviousBuildingId(int currentBuildingId)
	{
		int index = ProjectSettingsDbBuildings.BuildingsScrollIds.ToList().IndexOf(currentBuildingId);
		
		// The first id wraps to the last. An id not in the list gives -1, so the last id comes back.
		if (index <= 0)
		{
			index = ProjectSettingsDbBuildings.BuildingsScrollIds.Length;
		}

		index--;

		int id = ProjectSettingsDbBuildings.BuildingsScrollIds[index];
		
		return id;
	}
	
	void Awake () {
		// Each Awake overwrites it, so the most recently woken instance is the one used.
		thisStatic = this;
		buildingList = new List<UITownMapBuildingStructure>();
		
		foreach (Transform child in gameObject.transform)
		{
			var building = child.GetComponent<UITownMapBuildingStructure>();
			
			if (building != null) {
				buildingList.Add(building);
			}
		}
	}
}
