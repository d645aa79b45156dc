// Stand-in for NGUI's UITable: Reposition lays its active children out in rows of `columns` cells, each cell as big as the widgets it holds.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
    public int columns = 0;
    public UIGrid.Sorting sorting = UIGrid.Sorting.None;
    public Vector2 padding = Vector2.zero;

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

    // Columns are as wide as their widest cell and rows as tall as their tallest; each child's widget
    // box is put at the top-left of its cell, with padding around every cell. Rows go downwards.
    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = UIGrid.GetChildList(transform, sorting);
        int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
        Bounds[] bounds = new Bounds[list.Count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[(list.Count + cols - 1) / cols];
        for (int i = 0; i < list.Count; ++i)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
            Vector3 scale = list[i].localScale;
            bounds[i] = new Bounds(Vector3.Scale(bounds[i].center, scale), Vector3.Scale(bounds[i].size, scale));
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
        }
        float y = 0f;
        for (int row = 0; row < rowHeight.Length; ++row)
        {
            float x = 0f;
            for (int col = 0; col < cols; ++col)
            {
                int i = row * cols + col;
                if (i >= list.Count) break;
                Vector3 pos = list[i].localPosition;
                list[i].localPosition = new Vector3(x + padding.x - bounds[i].min.x, -y - padding.y - bounds[i].max.y, pos.z);
                x += colWidth[col] + padding.x * 2f;
            }
            y += rowHeight[row] + padding.y * 2f;
        }
    }
}
