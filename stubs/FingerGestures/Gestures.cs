// Stand-in for FingerGestures' gesture types: what a recognizer hands to its OnGesture handlers.
using UnityEngine;

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public abstract class Gesture
{
    public Vector2 Position;
}

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase = ContinuousGesturePhase.None;
}

public class TapGesture : Gesture { }

public class DragGesture : ContinuousGesture
{
    // Move since the last event.
    public Vector2 DeltaMove;
}

public class PinchGesture : ContinuousGesture
{
    // Change of the gap between the two fingers since the last event.
    public float Delta;
}
