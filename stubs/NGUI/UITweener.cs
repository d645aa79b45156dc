// Stand-in for NGUI's UITweener: a tween here jumps to its end at its next Update; a one-shot tween then turns itself off and runs onFinished (looping ones stay on at the end value).
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    // The tween whose onFinished delegates are running.
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    // Shapes the value over the tween (linear when null).
    public AnimationCurve animationCurve;
    public bool ignoreTimeScale = true;
    public float delay = 0f;
    public float duration = 1f;
    // Begin reuses only a tween of group 0; tweens given another group are left to their owners.
    public int tweenGroup = 0;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor = 0f;
    bool mForward = true;
    bool mDone;

    // How far the tween has run, 0 to 1.
    public float tweenFactor
    {
        get { return mFactor; }
        set { Sample(Mathf.Clamp01(value), false); }
    }

    public float step { get { return mFactor; } }

    protected virtual void OnEnable() { mDone = false; }

    protected virtual void Update()
    {
        if (mDone) return;
        mDone = true;
        Sample(mForward ? 1f : 0f, true);
        if (style != Style.Once) return;
        enabled = false;
        UITweener previous = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = previous; }
    }

    public void Sample(float factor, bool isFinished)
    {
        mFactor = factor;
        float val = animationCurve != null ? animationCurve.Evaluate(factor) : factor;
        OnUpdate(val, isFinished);
    }

    public void PlayForward()
    {
        mForward = true;
        mDone = false;
        enabled = true;
    }

    // Back to the start of the current direction.
    public void ResetToBeginning()
    {
        mDone = false;
        Sample(mForward ? 0f : 1f, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    // The object's tween of type T and group 0 (added when it has none), set to run once forward
    // from the start.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = null;
        foreach (T t in go.GetComponents<T>())
        {
            if (t.tweenGroup != 0) continue;
            comp = t;
            break;
        }
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.style = Style.Once;
        comp.mFactor = 0f;
        comp.mForward = true;
        comp.mDone = false;
        comp.enabled = true;
        return comp;
    }

    // Completes a tween of no duration at once, without onFinished.
    protected void FinishIfInstant()
    {
        if (duration > 0f) return;
        Sample(1f, true);
        enabled = false;
    }
}
