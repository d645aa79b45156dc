// Stand-in for NGUI's Localization: there is no text table here, so every key stands for its own text.
using UnityEngine;

public static class Localization
{
    static string mLanguage = "English";

    // The font labels of the current language use (set by whoever has one).
    public static Font font;

    public static string language
    {
        get { return mLanguage; }
        set
        {
            if (string.IsNullOrEmpty(value) || value == mLanguage) return;
            mLanguage = value;
            UILocalize.RefreshAll();
        }
    }

    // Without a table only the language in use is known.
    public static string[] knownLanguages { get { return new string[] { mLanguage }; } }

    public static bool Exists(string key) { return false; }

    public static string Get(string key) { return key; }
}
