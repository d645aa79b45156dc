using UnityEngine;

/// <summary>
/// Marks a spell effect attached to a unit: UnitDeathSequence destroys every marked effect under
/// the unit when it dies, while the corpse itself stays a while longer.
/// </summary>
public class DestroyIfDeadMarker : MonoBehaviour
{
}
