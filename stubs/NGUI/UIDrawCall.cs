// Stand-in for NGUI's UIDrawCall: the type widgets name for their draw call; none is ever made, as nothing is drawn.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public Material dynamicMaterial;
}
