// Stand-in for NGUI's UILabel: keeps its text, colour, font settings and effect; draws nothing, and estimates the printed size from the text.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

    public Font trueTypeFont;
    public FontStyle fontStyle = FontStyle.Normal;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public bool multiLine = true;
    public int spacingY = 0;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            FitToText();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            mFontSize = value;
            FitToText();
        }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set
        {
            mOverflow = value;
            FitToText();
        }
    }

    // Without a font the printed size is estimated: half the font size per visible character, one
    // font size plus spacingY per line; colour and style codes ([ff0000], [-], [b]...) are not printed.
    public Vector2 printedSize
    {
        get
        {
            string plain = NGUIText.StripSymbols(mText);
            if (plain.Length == 0) return Vector2.zero;
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines) if (line.Length > longest) longest = line.Length;
            float w = longest * mFontSize * 0.5f;
            float h = lines.Length * (mFontSize + spacingY) - spacingY;
            return new Vector2(w, h);
        }
    }

    // The resizing overflow modes make the widget follow its text.
    void FitToText()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        Vector2 size = printedSize;
        int w = mOverflow == Overflow.ResizeFreely ? (int)System.Math.Ceiling(size.x) : mWidth;
        SetDimensions(w, (int)System.Math.Ceiling(size.y));
    }
}
