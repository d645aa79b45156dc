// Stand-in for the MobileAppTracking SDK's MATBinding: logs each action; sends nothing.
using UnityEngine;

public static class MATBinding
{
    public static void MeasureAction(string eventName)
    {
        Debug.Log("MATBinding.MeasureAction " + eventName);
    }
}
