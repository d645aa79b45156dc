/*
 * Holds a BoxCollider reference assigned from outside; it has no behaviour.
 */
using UnityEngine;

public class ReplayBlocker : MonoBehaviour
{
    public BoxCollider boxCollider;
}
