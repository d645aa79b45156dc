/*
 * Fills an achievement row's caption and requirement text from localization keys built from its
 * id. Because OnEnable rebuilds the text, id and prerequisitesValue must be set before the row is
 * activated.
 */
using UnityEngine;

public class UITownProfileWindowAchievementsEntry : MonoBehaviour
{
  [HideInInspector]
  public int id;
  [HideInInspector]
  public int groupId;
  [HideInInspector]
  public int prerequisitesValue;
  [HideInInspector]
  public int tab;
  public UILabel captionLabel;
  public UILabel prerequisitesLabel;
  public UILabel progressLabel;
  public UISlider progressSlider;
  public GameObject[] stars;
  [HideInInspector]
  public bool serverUpgradeSuccess;
  [HideInInspector]
  public bool upgradeAnimationFinished;

  public void OnLocalize()
  {
    string captionKey = string.Format("ACHIEVEMENT_CAPTION_ID_{0}", this.id);
    this.captionLabel.text = Localization.Get(captionKey);
    string descriptionKey = string.Format("ACHIEVEMENT_DESCRIPTION_ID_{0}", this.id);
    string format = Localization.Get(descriptionKey);
    string arg = this.prerequisitesValue.FormatNumber(false);
    // The localized description is used as a format string, so its {0} placeholder receives the
    // formatted prerequisite value.
    this.prerequisitesLabel.text = string.Format(format, arg);
  }

  private void OnEnable()
  {
    this.OnLocalize();
  }
}
