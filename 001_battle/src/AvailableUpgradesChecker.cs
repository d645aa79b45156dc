/*
 * Tracks which building, unit, tower and spell upgrades are available but not yet seen, and shows
 * their number on the town upgrades badge. GetAvailableUpgrades builds four lists in which each id
 * repeats once per available upgrade, and a matching read list per category is kept as JSON in
 * PlayerPrefs. GetUnreadUpgrades subtracts the read list from the available list as a multiset and
 * returns the distinct ids left over. Categories are addressed by index: 0 buildings, 1 units, 2
 * towers, 3 spells.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using models.content.building;
using models.user;
using models.user.building;
using models.user.spell;

public class AvailableUpgradesChecker : MonoBehaviour
{
    public static AvailableUpgradesChecker thisStatic;

    [HideInInspector]
    public bool upgradesChecked;

    [HideInInspector]
    public List<int> buildingUpgradeList;
    [HideInInspector]
    public List<int> unitUpgradeList;
    [HideInInspector]
    public List<int> towerUpgradeList;
    [HideInInspector]
    public List<int> spellUpgradeList;

    /// <summary>
    /// Concatenates the four unread arrays; its Length is the badge value, so an id counts once per
    /// category however many of its upgrades are unseen.
    /// </summary>
    public int[] AvailableUpgradesTotal
    {
        get
        {

            var list = new List<int>();
            list.AddRange(AvailableUpgradesBuildings);
            list.AddRange(AvailableUpgradesUnits);
            list.AddRange(AvailableUpgradesTowers);
            list.AddRange(AvailableUpgradesSpells);

            return list.ToArray();
        }
    }
    public int[] AvailableUpgradesBuildings
    {
        get
        {
            return GetUnreadUpgrades(0);
        }
    }
    public int[] AvailableUpgradesUnits
    {
        get
        {
            return GetUnreadUpgrades(1);
        }
    }
    public int[] AvailableUpgradesTowers
    {
        get
        {
            return GetUnreadUpgrades(2);
        }
    }
    public int[] AvailableUpgradesSpells
    {
        get
        {
            return GetUnreadUpgrades(3);
        }
    }

    /// <summary>
    /// Records the id as read once per occurrence in the current building list, so all of its
    /// present upgrades become read; a later extra upgrade adds an unmatched occurrence and makes
    /// the id unread again.
    /// </summary>
    public void MarkBuildingRead(int id)
    {
        int i = 0;
        foreach (var buildingId in buildingUpgradeList)
        {
            if (id == buildingId)
            {
                i++;
            }
        }
        MarkReadUpgrades(0, id, i);
    }

    /// <summary>
    /// Uses a fixed count of nine read entries instead of counting the list, so up to nine
    /// available upgrades of that unit are treated as read.
    /// </summary>
    public void MarkUnitRead(int id)
    {
        const int i = 9;
        MarkReadUpgrades(1, id, i);
    }

    /// <summary>
    /// Same scheme with six read entries per tower id.
    /// </summary>
    public void MarkTowerRead(int id)
    {
        const int i = 6;
        MarkReadUpgrades(2, id, i);
    }

    /// <summary>
    /// Same scheme with three read entries per spell id.
    /// </summary>
    public void MarkSpellRead(int id)
    {
        const int i = 4 - 1;
        MarkReadUpgrades(3, id, i);
    }

    /// <summary>
    /// Rebuilds the available lists before reading them for the badge; this needs
    /// PlayerTownStructure.thisStatic, so Awake needs it too.
    /// </summary>
    public void RefreshAvailableUpgrades()
    {
        GetAvailableUpgrades();
        PlayerTownStructure.thisStatic.availableUpgradesButton.SetBadgeValue(AvailableUpgradesTotal.Length);
    }

    private void Awake()
    {
        thisStatic = this;
        RefreshAvailableUpgrades();
    }

    private int[][] GetReadUpgrades()
    {
        // Stored as an array of four int arrays; when deserialization yields null, four empty
        // arrays are used instead.
        var readUpgrades = JsonReader.Deserialize<int[][]>(PlayerPrefs.GetString("Read upgrades", null));
        if (readUpgrades == null)
        {
            readUpgrades = new[] {new int[0], new int[0], new int[0], new int[0]};
        }

        return readUpgrades;
    }

    private void MarkReadUpgrades(int index, int id, int grade)
    {
        var readUpgrades = GetReadUpgrades();
        var temp = new List<int>();
        if (readUpgrades.Length > 0)
        {
            // Drops every earlier entry for this id before adding grade copies, so marking
            // replaces the id's read entries rather than accumulating them.
            temp = readUpgrades[index].Where(val => val != id).ToList();
        }
        for (int i = 0; i < grade; i++)
        {
            temp.Add(id);
        }

        readUpgrades[index] = temp.ToArray();

        PlayerPrefs.SetString("Read upgrades", JsonWriter.Serialize(readUpgrades));
        PlayerPrefs.Save();
        PlayerTownStructure.thisStatic.availableUpgradesButton.SetBadgeValue(AvailableUpgradesTotal.Length);
    }

    private int[] GetUnreadUpgrades(int index)
    {
        var upgrades = new List<int>[] {buildingUpgradeList, unitUpgradeList, towerUpgradeList, spellUpgradeList};
        var readList = new List<int>(GetReadUpgrades()[index]);
        var availableNewList = new HashSet<int>();

        // Each available occurrence consumes one matching read entry; for example, available 5,5,5
        // with read 5 leaves two unmatched 5s, and the HashSet returns just 5.
        foreach (var id in upgrades[index])
        {
            var res = readList.IndexOf(id);
            if (res >= 0)
            {
                readList.RemoveAt(res);
            }
            else
            {
                availableNewList.Add(id);
            }
        }

        return availableNewList.ToArray();
    }
    
    private void GetAvailableUpgrades()
    {
		// During the tutorial the lists are not rebuilt and keep their earlier contents.
		if( PlayerTownStructure.IsTutorial)
        {
            upgradesChecked = true;
            return;
        }
        
        var model = UserModel.Instance;
        var playerLevel = model.progress.level;
        var playerMasterLevel = model.GetBuildingWithId(1).grade;

        buildingUpgradeList = new List<int>();
        // Enumerable.Range takes a start and a count, so this gives building ids 1 to 11; the
        // tower range below gives 10 to 21 and the spell range 1 to 4.
        var ids = Enumerable.Range(1, 11).ToArray();
        foreach (var id in ids)
        {
            var modelBuildingModel = BuildingModel.GetById(id);
            var slot = model.GetBuildingWithId(id);
            var count = modelBuildingModel.GetUpgradeCount(slot.grade, playerMasterLevel, playerLevel);
            for (int i = 0; i < count; i++)
            {
                buildingUpgradeList.Add(id);
            }
        }

        unitUpgradeList = new List<int>();
        int[] ids2 = ProjectSettingsDbUnits.sortedByTier;
        foreach (var id in ids2)
        {
            var upgrade = model.GetUnitById(id).AvailableUpgradeCount;
            for (int i = 0; i < upgrade; i++)
            {
                unitUpgradeList.Add(id);
            }
        }

        towerUpgradeList = new List<int>();
        var ids3 = Enumerable.Range(10, 12).ToArray();
        foreach (var id in ids3)
        {
            var upgrade = model.GetUnitById(id).AvailableUpgradeCount;
            for (int i = 0; i < upgrade; i++)
            {
                towerUpgradeList.Add(id);
            }
        }

        spellUpgradeList = new List<int>();
        var ids4 = Enumerable.Range(1, 4).ToArray();
        foreach (var id in ids4)
        {
            var upgrade = model.GetSpellById(id).AvailableUpgradeCount;
            for (int i = 0; i < upgrade; i++)
            {
                spellUpgradeList.Add(id);
            }
        }

        upgradesChecked = true;
    }
}
