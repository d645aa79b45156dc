// Stand-in for NGUI's UIPanel: keeps its alpha, depth and clipping region; draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] Clipping mClipping = Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    // Centre (x, y) and size (z, w) of the clipped area, before the clip offset.
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector4 clipRange
    {
        get { return baseClipRegion; }
        set { baseClipRegion = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    // The visible area in the panel's space: the clip region moved by the clip offset, or the whole
    // screen in UI units for a panel that does not clip.
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping != Clipping.None)
                return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
            return new Vector4(0f, 0f, Screen.width * adjustment, Screen.height * adjustment);
        }
    }

    // How far a rectangle (min, max) in the panel's space must move to lie inside the visible area.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 area = finalClipRegion;
        Vector2 areaMin = new Vector2(area.x - area.z * 0.5f, area.y - area.w * 0.5f);
        Vector2 areaMax = new Vector2(area.x + area.z * 0.5f, area.y + area.w * 0.5f);
        return new Vector3(NGUIMath.ConstrainAxis(min.x, max.x, areaMin.x, areaMax.x),
                           NGUIMath.ConstrainAxis(min.y, max.y, areaMin.y, areaMax.y), 0f);
    }

    // Sets up a row of count cells of cellWidth for horizontal scrolling: the scroll view works only
    // when the row is wider than the clipped area, and the panel is scrolled to offsetX (to the row's
    // start when scrollTo is false).
    public void SetHorizontalScroll(float cellWidth, int count, bool scrollTo = false, float offsetX = 0f)
    {
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null) scrollView.enabled = cellWidth * count > mClipRange.z;
        float x = scrollTo ? offsetX : 0f;
        Transform t = cachedTransform;
        Vector3 pos = t.localPosition;
        float moved = x - pos.x;
        t.localPosition = new Vector3(x, pos.y, pos.z);
        mClipOffset.x -= moved;
    }
}
