// Stand-in for NGUI's UIWidget: keeps colour, alpha, size, depth and pivot; draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public bool autoResizeBoxCollider = false;
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    public virtual int width
    {
        get { return mWidth; }
        set { SetDimensions(value, mHeight); }
    }

    public virtual int height
    {
        get { return mHeight; }
        set { SetDimensions(mWidth, value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    // Pivot as fractions of the size: (0,1) is top-left, (0.5,0.5) the centre.
    Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public Vector3[] worldCorners
    {
        get
        {
            Vector2 offset = pivotOffset;
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            Transform t = cachedTransform;
            return new Vector3[]
            {
                t.TransformPoint(new Vector3(x0, y0, 0f)),
                t.TransformPoint(new Vector3(x0, y1, 0f)),
                t.TransformPoint(new Vector3(x1, y1, 0f)),
                t.TransformPoint(new Vector3(x1, y0, 0f)),
            };
        }
    }

    // No draw call is ever built, as nothing is drawn.
    public UIDrawCall drawCall { get { return null; } }

    /// <summary>
    /// Only clamps each side to at least 2 and ignores keepAspectRatio, whereas NGUI's width and
    /// height setters also adjust the other side when the aspect ratio is kept.
    /// </summary>
    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, 2);
        mHeight = Mathf.Max(h, 2);
        if (autoResizeBoxCollider) ResizeCollider();
    }

    // Fits a BoxCollider on the object to the widget's rectangle.
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector2 offset = pivotOffset;
        box.center = new Vector3((0.5f - offset.x) * mWidth, (0.5f - offset.y) * mHeight, box.center.z);
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    /// <summary>
    /// Does nothing in this stub, whereas NGUI's widget rounds its position to whole pixels.
    /// </summary>
    public virtual void MakePixelPerfect() { }
}
