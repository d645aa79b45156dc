/*
 * Calls ShowIfWasNot for its tooltip type each time the object is tapped.
 */
using UnityEngine;

public class TooltipShowOnTap : MonoBehaviour
{
    public Tutorial.TooltipType type;
    void OnClick()
    {
        type.ShowIfWasNot();
    }
}
