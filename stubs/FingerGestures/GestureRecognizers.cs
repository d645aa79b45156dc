// Stand-in for FingerGestures' gesture recognizers: components whose OnGesture event the host raises through Raise (tap, drag phases, pinch phases).
using UnityEngine;

public abstract class GestureRecognizer : MonoBehaviour
{
    public bool IsExclusive = false;
}

public abstract class GestureRecognizerTS<T> : GestureRecognizer where T : Gesture
{
    public delegate void GestureEventHandler(T gesture);

    public event GestureEventHandler OnGesture;

    // Hands the gesture to the handlers while this recognizer and FingerGestures are enabled.
    protected bool RaiseEvent(T gesture)
    {
        if (!enabled || !gameObject.activeInHierarchy || !FingerGestures.InputEnabled) return false;
        if (OnGesture != null) OnGesture(gesture);
        return true;
    }
}

public class TapRecognizer : GestureRecognizerTS<TapGesture>
{
    // A tap at the screen position.
    public bool Raise(Vector2 position) { return RaiseEvent(new TapGesture { Position = position }); }
}

public class DragRecognizer : GestureRecognizerTS<DragGesture>
{
    // One step of a drag: Started where the finger starts, Updated with the move since the last step,
    // Ended where it lifts.
    public bool Raise(ContinuousGesturePhase phase, Vector2 position, Vector2 deltaMove)
    {
        return RaiseEvent(new DragGesture { Phase = phase, Position = position, DeltaMove = deltaMove });
    }
}

public class PinchRecognizer : GestureRecognizerTS<PinchGesture>
{
    // One step of a pinch centred at position; delta is the change of the fingers' gap (positive
    // when they spread).
    public bool Raise(ContinuousGesturePhase phase, Vector2 position, float delta)
    {
        return RaiseEvent(new PinchGesture { Phase = phase, Position = position, Delta = delta });
    }
}
