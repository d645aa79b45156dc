// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object (see UITweener: it jumps to the end).
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    Color mValue = Color.white;

    // An object with no widget keeps the value for itself.
    public Color value
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            return widget != null ? widget.color : mValue;
        }
        set
        {
            mValue = value;
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null) widget.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        comp.FinishIfInstant();
        return comp;
    }
}
