// Stand-in for NGUI's UIGrid: Reposition lays its active children out in cells of cellWidth x cellHeight, in the order its sorting gives.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public delegate void OnReposition();

    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public OnReposition onReposition;

    bool mReposition;

    // Asks for a Reposition in the next Update.
    public bool repositionNow
    {
        get { return mReposition; }
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }

    // The active children, sorted.
    internal static List<Transform> GetChildList(Transform t, Sorting sorting)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (child.gameObject.activeSelf) list.Add(child);
        }
        Sort(list, sorting);
        return list;
    }

    static void Sort(List<Transform> list, Sorting sorting)
    {
        System.Comparison<Transform> cmp = null;
        if (sorting == Sorting.Alphabetic) cmp = (a, b) => string.CompareOrdinal(a.name, b.name);
        else if (sorting == Sorting.Horizontal) cmp = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
        else if (sorting == Sorting.Vertical) cmp = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
        if (cmp == null) return;
        // A stable sort keeps equal items in their child order.
        List<Transform> sorted = list.OrderBy(x => x, Comparer<Transform>.Create(cmp)).ToList();
        list.Clear();
        list.AddRange(sorted);
    }

    // Places each child in its cell, line after line (a line holds maxPerLine cells, or all when 0),
    // keeping its z; the block is then shifted so that its pivot sits at the grid's origin.
    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList(transform, sorting);
        int x = 0, y = 0, maxX = 0, maxY = 0;
        List<Vector2> cells = new List<Vector2>();
        foreach (Transform child in list)
        {
            cells.Add(new Vector2(x, y));
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        Vector2 po = NGUIMath.GetPivotOffset(pivot);
        int cols = arrangement == Arrangement.Horizontal ? maxX : maxY;
        int rows = arrangement == Arrangement.Horizontal ? maxY : maxX;
        float shiftX = -po.x * cols * cellWidth;
        float shiftY = (1f - po.y) * rows * cellHeight;
        for (int i = 0; i < list.Count; ++i)
        {
            Vector2 cell = cells[i];
            float col = arrangement == Arrangement.Horizontal ? cell.x : cell.y;
            float row = arrangement == Arrangement.Horizontal ? cell.y : cell.x;
            Vector3 pos = list[i].localPosition;
            list[i].localPosition = new Vector3(col * cellWidth + shiftX, -row * cellHeight + shiftY, pos.z);
        }
        if (onReposition != null) onReposition();
    }
}
