/*
 * Cycles the localization language on each click and shows the current language's localized name
 * on the label.
 */
using UnityEngine;

public class UITownSettingsLanguageButton : MonoBehaviour
{
  private UILabel label;

  private void Start()
  {
    this.label = this.GetComponentInChildren<UILabel>();
    this.label.text = Localization.Get(Localization.language);
  }

  private void OnClick()
  {
    // An unknown current language gives IndexOf -1, so the next index is 0. Likewise, the last
    // language wraps around to the first.
    int index = System.Array.IndexOf<string>(Localization.knownLanguages, Localization.language) + 1;
    if (index >= Localization.knownLanguages.Length)
      index = 0;
    Localization.language = Localization.knownLanguages[index];
    this.label.text = Localization.Get(Localization.language);
  }
}
