/*
 * Lets the player tap or drag on the minimap to pan the battle camera horizontally. While enabled,
 * it listens to the shared tap and drag recognizers. A touch counts only if a UICamera raycast
 * hits an object tagged "Minimap". The touch's x offset from the widget's position is converted to
 * UI units, divided by the widget width, and scaled to the hex grid's width. The result becomes
 * the camera target x, which is then clamped. During a drag, the camera's own input is turned off
 * and restored when the drag ends, even if it ends off the minimap.
 */
using UnityEngine;

public class UIBattleMinimap: MonoBehaviour
{
    public UIWidget thisWidget;
    public UISprite frame;
    UIRoot uiRoot;
    /// <summary>
    /// drag_started records whether this component disabled camera input. inputEnabledBefore holds
    /// the value to restore.
    /// </summary>
    bool drag_started = false;
    bool inputEnabledBefore = true;

    void Awake()
    {
        Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;

        thisWidget = GetComponent<UIWidget>();
        uiRoot = FindObjectOfType<UIRoot>();
    }
    void OnEnable()
    {
        GesturesListeners.thisStatic.tapRecognizer.OnGesture += GesturesRecognizers_Tap;
        GesturesListeners.thisStatic.dragRecognizer.OnGesture += GesturesRecognizers_Drag;
    }
    void OnDisable()
    {
        GesturesListeners.thisStatic.tapRecognizer.OnGesture -= GesturesRecognizers_Tap;
        GesturesListeners.thisStatic.dragRecognizer.OnGesture -= GesturesRecognizers_Drag;
    }
    void GesturesRecognizers_Tap(TapGesture gesture)
    {
        if (Rendering.CuteTowers.thisStatic.stopped)
            return;

        if (UICamera.Raycast(gesture.Position) == false)
            return;

        if ("Minimap" != UICamera.lastHit.transform.tag)
            return;


        // Example: widget at screen x 200, touch at 300, pixelSizeAdjustment 1 give x = 100. With
        // width 400 that is 0.25. A grid of 20 cells with radius 1 is 40 wide, so the target x is
        // 10. Touches left of the widget position give negative values before clamping.
        Vector3 pos = UICamera.currentCamera.WorldToScreenPoint(thisWidget.cachedTransform.position);

        float x = (gesture.Position.x - pos.x) * uiRoot.pixelSizeAdjustment;
        float x_percent = x / thisWidget.width;

        Pf.HexGrid grid = Rendering.CuteTowers.thisStatic.battleEngine.searchGrid;
        float gw = x_percent * (grid.size.x * grid.cell_radius * 2.0f);
        float X = gw;

        UIBattleCamera.thisStatic.target_position.x = X;

        UIBattleCamera.thisStatic.ClampTarget();
    }
    void GesturesRecognizers_Drag(DragGesture gesture)
    {
        if (Rendering.CuteTowers.thisStatic.stopped)
            return;

        if (UICamera.Raycast(gesture.Position) == false)
        {
            // Only a drag that this component started restores input, and only on its Ended phase.
            if (drag_started && gesture.Phase == ContinuousGesturePhase.Ended)
            {
                drag_started = false;
                UIBattleCamera.thisStatic.inputEnabled = inputEnabledBefore;
            }

            return;
        }

        if ("Minimap" != UICamera.lastHit.transform.tag)
        {
            if (drag_started && gesture.Phase == ContinuousGesturePhase.Ended)
            {
                drag_started = false;
                UIBattleCamera.thisStatic.inputEnabled = inputEnabledBefore;
            }

            return;
        }

        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            drag_started = true;
            // The prior state is saved so that ending the drag puts back whatever was set before,
            // rather than forcing input on.
            inputEnabledBefore = UIBattleCamera.thisStatic.inputEnabled;
            UIBattleCamera.thisStatic.inputEnabled = false;
        }
        else if (gesture.Phase == ContinuousGesturePhase.Updated)
        {
            Vector3 pos = UICamera.currentCamera.WorldToScreenPoint(thisWidget.cachedTransform.position);

            float x = (gesture.Position.x - pos.x) * uiRoot.pixelSizeAdjustment;
            float x_percent = x / thisWidget.width;

            Pf.HexGrid grid = Rendering.CuteTowers.thisStatic.battleEngine.searchGrid;
			float gw = x_percent * (grid.size.x * grid.cell_radius * 2.0f);
			float X = gw;

			UIBattleCamera.thisStatic.target_position.x = X;

            UIBattleCamera.thisStatic.ClampTarget();
        }
        else if (gesture.Phase == ContinuousGesturePhase.Ended)
        {
            drag_started = false;
            UIBattleCamera.thisStatic.inputEnabled = inputEnabledBefore;
        }
    }
}
