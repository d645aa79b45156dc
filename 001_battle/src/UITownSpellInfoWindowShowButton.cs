/*
 * Handles clicks on the spell info window's restriction button. It uses spellID and spellGrade
 * copied in by that window: when the spell tower's grade is enough and the player level is too
 * low, it starts the player-level hint. When the tower's grade is too low, it opens the info
 * window for building 6 and scrolls to that building.
 */
using UnityEngine;

public class UITownSpellInfoWindowShowButton : MonoBehaviour {
	[HideInInspector]
	public int spellID			 = 0;
	[HideInInspector]
	public int spellGrade		 = 0;

	private	void OnClick() {
        // spellID stays 0 until the info window sets it, so clicks before that are ignored.
        if (this.spellID < 1)
            return;
        
        models.content.SpellModel spellModel = models.content.SpellModel.GetById(this.spellID);
        models.user.building.BuildingSlot townBuildingSpellTower = models.user.UserModel.Instance.GetBuildingWithId(6);
        bool spellTowerHasRequiredLevel = townBuildingSpellTower.grade >= spellModel.RequiredSpellTowerGrade;

        if (spellTowerHasRequiredLevel)
        {
            int result = spellModel.CanBeUpgraded(this.spellGrade);

            if (1 == result) //NOT_HIGH_PLAYER_LEVEL
            {
                CoroutineHandler.StartCoroutine_Static(DbShowMeHow.PlayerLevelRequired());
            }
        }
        else
        {
            PlayerTownStructure.thisStatic.buildingInfo.Set(6);
            UITownMapBuildings.thisStatic.GetBuilding(6).Scroll(true);
            PlayerTownStructure.thisStatic.buildingInfo.OpenWindow(true);
        }
	}
}
