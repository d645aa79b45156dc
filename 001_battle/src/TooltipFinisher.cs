/*
 * Finishes the current tutorial tooltip when the player performs, on this object, the action that
 * tooltip waits for: drag start, drag out or tap, as NGUI reports them. Each handler ignores
 * events that arrive within 0.2 seconds of Awake. On a match it copies this component's tooltip
 * type and entry into the shared Tooltip, calls Finish, and then removes the component, so it can
 * finish the tooltip only once.
 */
using UnityEngine;

public class TooltipFinisher : MonoBehaviour
{
    public Tutorial.TooltipType tooltipType;
    public Tutorial.TooltipEntry tooltip;
    float realtime;
    void Awake()
    {
        realtime = Time.realtimeSinceStartup;
    }
    void OnDragStart()
    {
        // The grace period is measured in real time, so it still runs out while the game is
        // paused.
        if (Time.realtimeSinceStartup - realtime < 0.2f) return;

        if (tooltip.actionToFinish == Tutorial.ActionToFinish.dragStart)
        {
            TooltipSystem.thisStatic.tooltip.tooltipType = tooltipType;
            TooltipSystem.thisStatic.tooltip.tooltip = tooltip;
			TooltipSystem.thisStatic.tooltip.Finish ();
			Destroy(this);
        }
    }

    void OnDragOut()
    {
        if (Time.realtimeSinceStartup - realtime < 0.2f) return;

        if (tooltip.actionToFinish == Tutorial.ActionToFinish.dragOut)
        {
            TooltipSystem.thisStatic.tooltip.tooltipType = tooltipType;
            TooltipSystem.thisStatic.tooltip.tooltip = tooltip;
			TooltipSystem.thisStatic.tooltip.Finish();
			Destroy(this);
        }
    }

    void OnClick()
    {
        if (Time.realtimeSinceStartup - realtime < 0.2f) return;

        if (tooltip.actionToFinish == Tutorial.ActionToFinish.tap)
        {
            TooltipSystem.thisStatic.tooltip.tooltipType = tooltipType;
            TooltipSystem.thisStatic.tooltip.tooltip = tooltip;
			TooltipSystem.thisStatic.tooltip.Finish ();
			Destroy(this);
        }
    }
}
