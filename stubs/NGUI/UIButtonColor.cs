// Stand-in for NGUI's UIButtonColor: keeps the button state and gives the target widget the state's colour.
using UnityEngine;

/// <summary>
/// The first SetState takes the normal colour from the target's UIWidget (the object itself without
/// a target); with no OnHover, unlike NGUI's class, presses only switch Pressed and Normal.
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
    public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    protected State mState = State.Normal;
    Color mDefaultColor = Color.white;
    bool mInitDone;

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    protected void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget widget = tweenTarget.GetComponent<UIWidget>();
        if (widget != null) mDefaultColor = widget.color;
        OnInit();
    }

    protected virtual void OnInit() { }

    // There is no tween: the state's colour is set at once, whether instant or not.
    public virtual void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        ApplyColor();
    }

    void ApplyColor()
    {
        UIWidget widget = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
        if (widget == null) return;
        switch (mState)
        {
            case State.Hover: widget.color = hover; break;
            case State.Pressed: widget.color = pressed; break;
            case State.Disabled: widget.color = disabledColor; break;
            default: widget.color = mDefaultColor; break;
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}
