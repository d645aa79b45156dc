// Stand-in for NGUI's UIWidgetContainer: the common base of NGUI's controls that hold widgets.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }
