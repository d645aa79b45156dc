// Stand-in for NGUI's UIEventTrigger: runs its EventDelegate lists for the UI events that reach its object (see UICamera).
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    // The trigger whose delegates are running.
    public static UIEventTrigger current;

    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    protected virtual void OnPress(bool pressed) { Run(pressed ? onPress : onRelease); }
    protected virtual void OnClick() { Run(onClick); }

    void Run(List<EventDelegate> list)
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = null; }
    }
}
