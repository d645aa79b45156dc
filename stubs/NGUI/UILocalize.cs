// Stand-in for NGUI's UILocalize: puts the localized text of its key on the label of its object.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies on enable or key change, taking an empty key from the label's text; RefreshAll reapplies
/// each enabled instance.
/// </summary>
public class UILocalize : MonoBehaviour
{
    static readonly List<UILocalize> sActive = new List<UILocalize>();

    [SerializeField] string mKey;

    public string key
    {
        get { return mKey; }
        set
        {
            mKey = value;
            if (enabled && gameObject.activeInHierarchy) Apply();
        }
    }

    public string value
    {
        set
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) label.text = value;
        }
    }

    protected virtual void OnEnable()
    {
        sActive.Add(this);
        Apply();
    }

    protected virtual void OnDisable() { sActive.Remove(this); }

    void Apply()
    {
        if (string.IsNullOrEmpty(mKey))
        {
            UILabel label = GetComponent<UILabel>();
            if (label == null) return;
            mKey = label.text;
        }
        value = Localization.Get(mKey);
    }

    internal static void RefreshAll()
    {
        foreach (UILocalize loc in sActive.ToArray()) loc.Apply();
    }
}
