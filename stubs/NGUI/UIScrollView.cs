// Stand-in for NGUI's UIScrollView: keeps its settings and can bring its content back inside its panel's clipped area.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public bool restrictWithinPanel = true;
    public OnDragNotification onDragFinished;

    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    // The content's box in the panel's space.
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

    // Moves the content back inside the clipped area (at once, or by a SpringPanel when not instant)
    // along the allowed axes; true when it had to move.
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        UIPanel p = panel;
        if (p == null) return false;
        Bounds b = bounds;
        Vector3 constraint = p.CalculateConstrainOffset(b.min, b.max);
        if (!horizontal) constraint.x = 0f;
        if (!vertical) constraint.y = 0f;
        if (constraint.sqrMagnitude < 0.01f) return false;
        if (instant) MoveRelative(constraint);
        else SpringPanel.Begin(p.gameObject, p.cachedTransform.localPosition + constraint, 13f);
        return true;
    }

    // Moves the content by moving the panel and its clip offset the opposite way.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p == null) return;
        Vector2 offset = p.clipOffset;
        offset.x -= relative.x;
        offset.y -= relative.y;
        p.clipOffset = offset;
    }
}
