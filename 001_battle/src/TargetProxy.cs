/*
 * Puts an invisible, collider-backed NGUI widget over a tutorial target and forwards NGUI input
 * events on it to that target by SendMessage. Start reads recieverTransform, tooltip and
 * tooltipType, which Tooltip.SetPoint assigns right after adding the component. Start also aims
 * the tooltip arrow and attaches a TooltipFinisher to the target. For most tooltip types it also
 * adds a MissClickHint to the shared blocking widget. LateUpdate refits the widget to the target
 * every frame. The proxy, its arrow and its hint are destroyed when the tooltip's finishing action
 * arrives or when the proxy is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Tutorial;

/**
 * This class represents the click area of some object (like a button or a building)
 * to which a tutorial tooltip was attached.
 * The widget representing the click area follows the size and position of the target object.
 * Input events on it are forwarded to the target object it was attached to.
 * Additionally, if needed, it points a tooltip arrow at this object.
 **/
public class TargetProxy : MonoBehaviour
{
	/// <summary>
	/// Per-event switches: when one is false, the matching handler returns at once, so nothing is
	/// forwarded and that event can't finish the tooltip.
	/// </summary>
	public bool onHover    = true;
	public bool onPress    = true;
	public bool onClick    = true;
	public bool onDoubleClick = true;
	public bool onSelect   = true;
	public bool onDrag     = true;
	public bool onDrop     = true;

    /// <summary>
    /// Target that receives the forwarded events; Start dereferences it, so it must be assigned
    /// before the first frame.
    /// </summary>
    public Transform      recieverTransform;
    public TooltipType    tooltipType;
    public TooltipEntry   tooltip;
    public bool           wobbly_arrow;
    /// <summary>
    /// Filled in by TooltipSystem.PointAtTransform through a ref argument; this component destroys
    /// its GameObject together with the proxy.
    /// </summary>
    public UISprite       arrow;
    
    private UIWidget      cachedWidget;
    /// <summary>
    /// Start sets at most one of recieverWidget and recieverBuildingCollider, and that choice picks
    /// the branch in UpdateWidget.
    /// </summary>
    private UIWidget      recieverWidget;
    
    private BoxCollider recieverBuildingCollider;
    
    /// <summary>
    /// Stays null for types in do_not_overlay, which is why every teardown checks it first.
    /// </summary>
    private MissClickHint hint;
    
    /// <summary>
    /// Creation time; every handler ignores input during the first 0.4 s after Awake.
    /// </summary>
    private float         realtime;

    /// <summary>
    /// Tooltip types that get no MissClickHint. This set is separate from Tutorial.do_not_overlay,
    /// which Tooltip.ShowForced consults.
    /// </summary>
    public static readonly HashSet<Tutorial.TooltipType> do_not_overlay = new HashSet<Tutorial.TooltipType>()
    {
        //Battle-1_2_wait_drag_spell_cannon
        Tutorial.TooltipType.battle_2_wait_drag_spell_cannon,

        //Town-1_1_wait_click_collect_farm
        Tutorial.TooltipType.town_1_wait_click_collect_farm,
        //Town-1_1_wait_click_collect_sawmill
        Tutorial.TooltipType.town_1_wait_click_collect_sawmill,
        //Town-1_1_wait_click_collect_quarry
        Tutorial.TooltipType.town_1_wait_click_collect_quarry,
        //Town-1_1_wait_click_collect_goldmine
        Tutorial.TooltipType.town_1_wait_click_collect_goldmine,
        
        //Town-0_2_press_build_1
        Tutorial.TooltipType.constructor_lets_build_tower_press_build_button1,
        //Town-0_4_press_build_2
        Tutorial.TooltipType.constructor_lets_build_tower_press_build_button2,
        //Town-0_6_press_build_3
        Tutorial.TooltipType.constructor_lets_build_tower_press_build_button3,
        
        //Town-1_4_setting_units_press_unit_1
        Tutorial.TooltipType.constructor_lets_set_units_press_unit1,
        //Town-1_4_setting_units_press_unit_2
        Tutorial.TooltipType.constructor_lets_set_units_press_unit2,
        //Town-1_4_setting_units_press_unit_3
        Tutorial.TooltipType.constructor_lets_set_units_press_unit3,
        
        //Battle-1_4_wait_click_spawn_warrior
        Tutorial.TooltipType.battle_wait_click_spawn_warrior,
        //Battle-1_5_wait_click_spawn_archer
        Tutorial.TooltipType.battle_wait_click_spawn_archer,
        //Battle-2_1_wait_click_spawn_mage
        Tutorial.TooltipType.battle_wait_click_spawn_mage,
        
        //Town-2_2_wait_click_hire_warrior
        Tutorial.TooltipType.town_wait_click_hire_warrior,
        //Town-2_3_wait_click_hire_archer
        Tutorial.TooltipType.town_wait_click_hire_archer,
        //Town-2_4_wait_click_hire_mage
        Tutorial.TooltipType.town_wait_click_hire_mage
    };

    void Awake ()
    {
        // Depth 1 within its panel; autoResizeBoxCollider keeps the added collider the same size
        // as the widget whenever UpdateWidget changes width or height.
        cachedWidget       = gameObject.AddComponent<UIWidget>();
        cachedWidget.depth = 1;
        gameObject.AddComponent<BoxCollider>();
        cachedWidget.autoResizeBoxCollider = true;
        cachedWidget.ResizeCollider();
        realtime = Time.realtimeSinceStartup;
    }

    void Start ()
    {
        // Town buildings are fitted by their BoxCollider; other targets by their UIWidget; a
        // target with neither falls back to a fixed square.
        UITownMapBuildingStructure _UITownMapBuildingStructure = recieverTransform.GetComponent<UITownMapBuildingStructure>();
        if(null != _UITownMapBuildingStructure) {
            recieverBuildingCollider = recieverTransform.GetComponent<BoxCollider>();
        } else {
            recieverWidget = recieverTransform.GetComponent<UIWidget>();
        }
        // The arrow is aimed while the proxy still matches the target's own size, before the
        // 40-unit margin is applied below.
        UpdateWidget(0);
        if (tooltip.pointDirection != TooltipArrowDirection.none)
        {
            TooltipSystem.PointAtTransform(ref arrow, transform, tooltip.pointDirection, wobbly_arrow);
        }

        // The finisher goes on the target itself, carrying the same type and entry as this proxy.
        TooltipFinisher finisher = recieverTransform.gameObject.AddComponent<TooltipFinisher>();

        finisher.tooltipType = tooltipType;
        finisher.tooltip     = tooltip;

        if(!do_not_overlay.Contains(tooltipType)) {
            hint = TooltipSystem.thisStatic.tooltip.block.cachedGameObject.AddComponent<MissClickHint>();
            
            hint.proxy = gameObject;
        }
        
        // Adds a 40-unit margin, so a 200 x 80 target gets a 240 x 120 click area.
        UpdateWidget(40f);

        UITexture _UITexture            = TooltipSystem.thisStatic.tooltip.overlayTexture;
        UILabel   _UILabel              = TooltipSystem.thisStatic.tooltip.tooltipText;

        WindowsPanel windowsPanel       = GameObject.FindObjectOfType<WindowsPanel>();

        // When these checks pass, hint exists, because type_should_overlay implies it was created
        // above.
        bool      framesNotShown        = !_UITexture.cachedGameObject.activeSelf;
        bool      panelsClosed          = !windowsPanel.IsLogicallyOpen;
        bool      type_should_overlay   = !do_not_overlay.Contains(tooltipType);
        bool      is_visible_tooltip    = _UILabel.cachedGameObject.activeSelf;

        if (framesNotShown && panelsClosed && type_should_overlay && is_visible_tooltip)
        {
            hint.Hint();
        }
    }

    /// <summary>
    /// Refit every frame so the click area follows a target that moves or resizes.
    /// </summary>
    void LateUpdate ()
    {
        UpdateWidget(40f);
    }

    private void UpdateWidget (float scale)
    {    
        // The collider centre is converted to world space, but its size is used as is, without the
        // transform's scale: a size of (150.4, 90) with scale 40 gives 190 x 130.
        if(null != recieverBuildingCollider) {
			cachedWidget.pivot  = UIWidget.Pivot.Center;
            cachedWidget.cachedTransform.position = recieverTransform.TransformPoint(recieverBuildingCollider.center);
            cachedWidget.width      = Mathf.RoundToInt(recieverBuildingCollider.size.x + scale);
            cachedWidget.height     = Mathf.RoundToInt(recieverBuildingCollider.size.y + scale);
        } else if(null != recieverWidget) {
            // The pivot is copied so that the copied position refers to the same anchor point on
            // both widgets.
            cachedWidget.pivot  = recieverWidget.pivot;
            cachedWidget.cachedTransform.position = recieverWidget.cachedTransform.position;
            cachedWidget.width      = Mathf.RoundToInt(recieverWidget.width + scale);
            cachedWidget.height     = Mathf.RoundToInt(recieverWidget.height + scale);
        } else {
            // The fallback ignores scale and is always 100 x 100.
            cachedWidget.pivot  = UIWidget.Pivot.Center;
            cachedWidget.cachedTransform.position = recieverTransform.position;
            cachedWidget.width  = 100;
            cachedWidget.height = 100;
        }
    }

    void OnDragStart ()
    {
        // The same three guards open every handler: the event switch, a town camera that is
        // moving, and the 0.4 s start-up delay.
        if (!onDrag) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        
        // Destroy takes effect at the end of the frame, so the drag start is still forwarded to
        // the target below.
        if (this.tooltip.actionToFinish == ActionToFinish.dragStart)
        {
            if(null != arrow) GameObject.Destroy(arrow.cachedGameObject);
            if(null != hint) GameObject.Destroy(hint);
            GameObject.Destroy(gameObject);
        }
        
        recieverTransform.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
    }

    void OnDragOver ()
    {
        if (!onDrag) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        recieverTransform.SendMessage("OnDragOver", SendMessageOptions.DontRequireReceiver);
    }

    void OnDragOut ()
    {
        if (!onDrag) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;

        // A drag-out finishes the step the same way when the tooltip expects dragOut; the event is
        // still forwarded.
        if (this.tooltip.actionToFinish == ActionToFinish.dragOut)
        {
            if(null != arrow) GameObject.Destroy(arrow.cachedGameObject);
            if(null != hint) GameObject.Destroy(hint);
            GameObject.Destroy(gameObject);
        }
        
        recieverTransform.SendMessage("OnDragOut", SendMessageOptions.DontRequireReceiver);
    }

    void OnDragEnd ()
    {
        if (!onDrag) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        recieverTransform.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
    }

    void OnHover (bool isOver)
    {
        if (!onHover) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        // Unlike the click messages, hover, press and select pass their bool state on to the
        // target.
        recieverTransform.SendMessage("OnHover", isOver, SendMessageOptions.DontRequireReceiver);
    }

    void OnPress (bool pressed)
    {
        if (!onPress) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        recieverTransform.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
    }

    void OnSelect (bool selected)
    {
        if (!onSelect) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        recieverTransform.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
    }

    void OnClick ()
    {
        if (!onClick) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;

        // A tap-finished step tears the proxy down here; the click still reaches the target and
        // its TooltipFinisher.
        if (this.tooltip.actionToFinish == ActionToFinish.tap)
        {
            if(null != arrow) GameObject.Destroy(arrow.cachedGameObject);
            if(null != hint) GameObject.Destroy(hint);
            GameObject.Destroy(gameObject);
        }

        recieverTransform.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    void OnDoubleClick ()
    {
        if (!onDoubleClick) return;
        if (UITownCamera.thisStatic && UITownCamera.thisStatic.inMotion) return;
        if (Time.realtimeSinceStartup - realtime < 0.4) return;
        recieverTransform.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The proxy is a child of the blocking widget, so Tooltip.Hide deactivating that widget also
    /// lands here and removes the proxy, its arrow and its hint.
    /// </summary>
    void OnDisable()
    {
        if(null != arrow) GameObject.Destroy(arrow.cachedGameObject);
        if(null != hint) GameObject.Destroy(hint);
        GameObject.Destroy(gameObject);
    }
}
