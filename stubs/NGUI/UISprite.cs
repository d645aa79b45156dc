// Stand-in for NGUI's UISprite: keeps its atlas and sprite name; draws nothing.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    // Sizes the widget to the sprite's pixels in the atlas.
    public override void MakePixelPerfect()
    {
        UISpriteData sd = GetAtlasSprite();
        if (sd == null) return;
        float size = mAtlas.pixelSize;
        width = Mathf.RoundToInt(sd.width * size);
        height = Mathf.RoundToInt(sd.height * size);
    }
}
