
/*
 * Hidden achievement caption that, when enabled, shows the localized text whose key is built from
 * its id, for example ACHIEVEMENT_CAPTION_ID_7 for id 7.
 */
using models.content;

using UnityEngine;


public class UITownAchievementMessage : MonoBehaviour {
    [HideInInspector]
    public int id;

    public UILabel captionLabel;

    public GameObject[] stars;

    void Awake() {
        gameObject.SetActive(false);
    }

    void OnEnable() {
        OnLocalize();
    }

    public void OnLocalize() {
        var ci = string.Format("ACHIEVEMENT_CAPTION_ID_{0}", id);
        captionLabel.text = Localization.Get(ci);
    }
}
