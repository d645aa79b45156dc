// Stand-in for NGUI's UIButton: runs its onClick delegates when clicked while enabled; swaps the target sprite per state.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
    // The button whose onClick delegates are running.
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;


    [SerializeField] string mNormalSprite;
    [SerializeField] bool mEnabledWithoutCollider = true;

    // A button with a collider is enabled while its collider is; one without keeps its own flag.
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            // Collider2D is not checked here, unlike NGUI's UIButton, which also counts an enabled
            // Collider2D and reports disabled when neither exists.
            return col != null ? col.enabled : mEnabledWithoutCollider;
        }
        set
        {
            if (isEnabled == value) return;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else mEnabledWithoutCollider = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    public string normalSprite
    {
        get
        {
            Init();
            return mNormalSprite;
        }
        set
        {
            Init();
            mNormalSprite = value;
            if (mState == State.Normal) SetSprite(value);
        }
    }

    protected override void OnInit()
    {
        UISprite sprite = tweenTarget.GetComponent<UISprite>();
        if (sprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sprite.spriteName;
    }

    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        switch (state)
        {
            case State.Hover: SetSprite(hoverSprite); break;
            case State.Pressed: SetSprite(pressedSprite); break;
            case State.Disabled: SetSprite(disabledSprite); break;
            default: SetSprite(mNormalSprite); break;
        }
    }

    void SetSprite(string spriteName)
    {
        UISprite sprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
        if (sprite != null && !string.IsNullOrEmpty(spriteName)) sprite.spriteName = spriteName;
    }

    protected virtual void OnClick()
    {
        // NGUI also skips right and middle clicks here by UICamera.currentTouchID; this stub does
        // not.
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
