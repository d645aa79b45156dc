/*
 * Shows one unit icon with a level badge if the player has that unit, or a lock if not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UITownProfileWindowUnit : MonoBehaviour
{
  public UISprite unitSprite;
  public UILabel levelLabel;
  public UISprite levelBackgroundSprite;
  public UISprite lockSprite;
  [NonSerialized]
  public int unitID;

  public void Set(int id, models.user.building.UnitSlot[] units)
  {
    this.unitID = id;
    this.unitSprite.spriteName = ProjectSettingsDbUnits.sprites[this.unitID];
    // Takes the first matching slot; no match leaves it null and shows the lock.
    models.user.building.UnitSlot unitSlot = units.Where(x => x.id == id).FirstOrDefault();
    if (unitSlot != null)
    {
      // Level is the three upgrade grades summed plus one, so grades 2, 3 and 4 give level 10.
      int level = unitSlot.attackGrade + unitSlot.healthGrade + unitSlot.speedGrade + 1;
      this.levelLabel.text = level.ToString();
      bool isTower = models.content.UnitModel.idToType[unitSlot.id] == models.content.UnitType.Tower;
      // Towers cap at 7 and other units at 10; only a level equal to the cap turns the badge red.
      int maxLevel = isTower ? 7 : 10;
      this.levelBackgroundSprite.spriteName = level != maxLevel ? "circleIcon_backgroundBlue" : "circleIcon_backgroundRed";
      this.lockSprite.gameObject.SetActive(false);
    }
    else
    {
      this.lockSprite.gameObject.SetActive(true);
      this.levelLabel.gameObject.SetActive(false);
    }
  }
}
