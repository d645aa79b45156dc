// Stand-in for FingerGestures' finger event detectors (down, up, motion): components whose events the host raises through their Raise methods.
using UnityEngine;

public abstract class FingerEvent
{
    public Vector2 Position;
    // Seconds the finger has been down.
    public float ElapsedTime;
}

public class FingerDownEvent : FingerEvent { }
public class FingerUpEvent : FingerEvent { }
public class FingerMotionEvent : FingerEvent { }

public abstract class FingerEventDetector<T> : MonoBehaviour where T : FingerEvent, new()
{
    public delegate void FingerEventHandler(T eventData);

    protected bool Fire(FingerEventHandler handler, Vector2 position, float elapsedTime)
    {
        if (!enabled || !gameObject.activeInHierarchy || !FingerGestures.InputEnabled) return false;
        if (handler != null) handler(new T { Position = position, ElapsedTime = elapsedTime });
        return true;
    }
}

public class FingerDownDetector : FingerEventDetector<FingerDownEvent>
{
    public event FingerEventHandler OnFingerDown;

    public bool Raise(Vector2 position) { return Fire(OnFingerDown, position, 0f); }
}

public class FingerUpDetector : FingerEventDetector<FingerUpEvent>
{
    public event FingerEventHandler OnFingerUp;

    public bool Raise(Vector2 position, float elapsedTime) { return Fire(OnFingerUp, position, elapsedTime); }
}

/// <summary>
/// This stub has no Raise, so OnFingerMove and OnFingerStationary never fire; FingerGestures fires
/// them as a held finger moves or rests.
/// </summary>
public class FingerMotionDetector : FingerEventDetector<FingerMotionEvent>
{
    public event FingerEventHandler OnFingerMove;
    public event FingerEventHandler OnFingerStationary;
}
