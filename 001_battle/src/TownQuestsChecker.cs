/*
 * Static predicates over UserModel.Instance that check quest-style conditions: building, unit and
 * spell levels, last-activity timestamps, the player level, and whether a unit or tower sits in
 * the defense setup. Each returns a bool, and the class holds no fields.
 */
using UnityEngine;

public class TownQuestsChecker : MonoBehaviour
{
    public TownQuestsChecker ()
    {
    }

    public static bool UpgradeBuilding(int id, int level) {
        models.user.building.BuildingSlot ts = models.user.UserModel.Instance.GetBuildingWithId(id); 
        // Levels are compared with >=, so reaching the level exactly counts.
        return ts.grade >= level;
    }

    public static bool UpgradeUnit(int id, int level) {
        models.user.building.UnitSlot unit = models.user.UserModel.Instance.GetUnitById(id);
        return unit.CurrentLevel >= level;
    }

    public static bool UpgradeTower(int id, int level) {
        models.user.building.UnitSlot unit = models.user.UserModel.Instance.GetUnitById(id);
        // Same check as UpgradeUnit, reading the slot by id through GetUnitById.
        return unit.CurrentLevel >= level;
    }

    public static bool UpgradeSpell(int id, int level) {
        models.user.spell.SpellSlotModel ss = models.user.UserModel.Instance.GetSpellById(id);
        return ss.grade>= level;
    }

    public static bool FullSquadHire(long time) {
        // Timestamps must be strictly later than time; an equal value returns false.
        return models.user.UserModel.Instance.lastFullSquadHire > time;
    }

    public static bool Gone2PvP(long time) {
        return models.user.UserModel.Instance.lastPvP > time;
    }

    public static bool Gone2PvE(long time) {
        return models.user.UserModel.Instance.lastPvE > time;
    }

    public static bool Gone2BattleWithUnit(int id, long time) {
        // An id missing from the dictionary returns false instead of being looked up.
        return models.user.UserModel.Instance.unitsLastTimeInBattle.ContainsKey(id) && models.user.UserModel.Instance.unitsLastTimeInBattle[id] > time;
    }

    public static bool CastOfSpell(int id, long time) {
        return models.user.UserModel.Instance.spellsLastCast.ContainsKey(id) && models.user.UserModel.Instance.spellsLastCast[id] > time;
    }

    public static bool GetLevel(int level) {
        return models.user.UserModel.Instance.progress.level >= level;
    }

    public static bool SetUnit2Defense (int id) {
        bool found = false;
        // Scans every wave's units array and stops at the first match; if no wave contains the id,
        // the result is false.
        foreach (models.user.defense.Wave waveItr in models.user.UserModel.Instance.defense2.waves) {
            if(System.Array.IndexOf(waveItr.units, id) >= 0){
                found = true;
                break;
            }
        }
        return found;
    }

    public static bool SetTower2Defense(int id) {
        bool found = false;
        // Towers are matched by their id field, stopping at the first match.
        foreach(models.user.building.UnitSlot towerItr in models.user.UserModel.Instance.defense2.towers){
            if(towerItr.id == id){
                found = true;
                break;
            }
        }
        return found;
    }
}
