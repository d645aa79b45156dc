/*
 * Shows one spell icon on a profile, with a level badge if the player owns the spell or a lock if
 * not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UITownProfileWindowSpell : MonoBehaviour
{
  public UISprite spellSprite;
  public UILabel levelLabel;
  public UISprite levelBackgroundSprite;
  public UISprite lockSprite;
  [NonSerialized]
  public int spellID;

  public void Set(int id, models.user.spell.SpellSlotModel[] spells)
  {
    this.spellID = id;
    this.spellSprite.spriteName = ProjectSettingsDbSpells.spriteSquare[this.spellID];
    // Takes the first slot whose id matches; if none matches, the result is null and the locked
    // branch runs.
    models.user.spell.SpellSlotModel spellSlotModel = spells.Where(x => x.id == id).FirstOrDefault();
    if (spellSlotModel != null)
    {
      int level = spellSlotModel.grade + 1;
      this.levelLabel.text = level.ToString();
      this.lockSprite.gameObject.SetActive(false);
      // Level is grade plus one, so grade 2 gives level 3 and the red background, while any other
      // level gets the blue one.
      this.levelBackgroundSprite.spriteName = level != 3 ? "circleIcon_backgroundBlue" : "circleIcon_backgroundRed";
    }
    else
    {
      this.lockSprite.gameObject.SetActive(true);
      this.levelLabel.gameObject.SetActive(false);
    }
  }
}
