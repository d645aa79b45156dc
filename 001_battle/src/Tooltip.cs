using System;
using static Tutorial;
using UnityEngine;


/// <summary>
/// This class represents the tooltip window and manages the assignment of tutorial tooltip entries to tutorial tooltip
/// objects including the mentor sprite, the tooltip text, highlighted objects, the overlay and the click proxy.
/// When a tooltip is finished it shows the next part or hides the window.
/// </summary>
public class Tooltip : MonoBehaviour
{
    private const string             mentorMaleSpriteName       = "mentor_telaydah";
    private const string             mentorFemaleSpriteName     = "mentor_adriana";
    // Distance between left/right background's corners and the tooltip text.
    private const int                tooltipLabelTopPadding     = 20;
    /// <summary>
    /// The background anchors in SetTooltipLabel_Size repeat these values as literals, so change
    /// both together.
    /// </summary>
    private const int                tooltipLabelBottomPadding  = 24;
    private const int                tooltipLabelLeftPadding    = 45;
    private const int                tooltipLabelRightPadding   = 25;
    // Fixed depths for the black overlay texture panel and the blocking widget.
    private const int                thisDepth                  = 1000;   
    /// <summary>
    /// widgetDepth is above thisDepth, so the panel holding widget draws over the tooltip panel.
    /// </summary>
    private const int                widgetDepth                = 2000; 
    
    public UIWidget                  block;
	public UIWidget                  widget;
    public UILabel                   femaleMentorName;
    public UILabel                   maleMentorName;
	public UILabel                   tooltipText;
    public UISprite                  tooltipBackground;
    public UISprite                  tooltipTail;
    public UISprite                  mentorSprite;
    public UITexture                 overlayTexture;
    [HideInInspector]
    public TooltipType               tooltipType;
    [HideInInspector]
    public TooltipEntry              tooltip;
    [HideInInspector]
    public TargetProxy               proxy;
    
    private WindowsPanel             windowsPanel;
    
    private GameObject[]             colourObjects;
    private Color[]                  restoreHighlightObjectColours;
    
    /// <summary>
    /// The label is anchored to the mentor sprite, so SetMentorSprite must run before
    /// SetTooltipLabel.
    /// </summary>
    public Tooltip ShowForced(TooltipType type, bool wobbly_arrow = true, bool removeBeforeShow = false, bool ignore_finish = false, bool require_proxy = false)
    {
        // A step that requires its click proxy is not shown while its point object is missing.
        string pointObject = Tutorial.tooltipDict[type].pointObject;
        if (require_proxy && !string.IsNullOrEmpty(pointObject) && null == GameObject.Find(pointObject)) return null;

        // The step on screen is finished first, unless the caller keeps it (several click
        // proxies at once, or a step re-shown over itself).
        if (!ignore_finish) Finish();

        if (removeBeforeShow)
        {
            TooltipSystem.RemoveTooltip(type);
        }

        // Camera input stays off until Hide turns it back on.
        TutorialActions.SetCamerasInputMode(false);

        DeselectPoint();

        tooltipType = type;
        // Throws KeyNotFoundException when type has no entry.
        tooltip = Tutorial.tooltipDict[type];

        // Runs before any visual state is built for the entry.
        if (tooltip.preStartAction != null) tooltip.preStartAction.Invoke();

		if ( PlayerTownStructure.IsTutorial )
		{	
	        HideGUIElements(DbShowMeHow.townHUD, tooltip.elementsWhiteList);
		}
        SetMentorSprite();
        SetColour();
        SetPoint(wobbly_arrow);
        SetTooltipLabel();
        SetOverlay();

        if(null == windowsPanel) {
            windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();
        }
        
        // Read after SetOverlay. The plain dark overlay is used only when no highlight gap was
        // shown, no window is logically open, the type may be overlaid, the bubble
        // is visible and there is no point object.
        bool framesNotShown         = !overlayTexture.cachedGameObject.activeSelf;
        bool type_should_overlay    = !Tutorial.do_not_overlay.Contains(type);
        bool pointerObjectNotSet    = string.IsNullOrEmpty(tooltip.pointObject);
        bool panelsClosed           = !windowsPanel.IsLogicallyOpen;
        bool is_visible_tooltip     = tooltipText.cachedGameObject.activeSelf;
        
        
        if (framesNotShown && panelsClosed && type_should_overlay && is_visible_tooltip && pointerObjectNotSet)
        {
            SetOffscreenGapOverlay();
        }
        
        // The blocking widget is active only for entries with autoFinisher. The click proxy is its
        // child and so follows its state.
        block.cachedGameObject.SetActive(tooltip.autoFinisher);
        this.gameObject.SetActive(true);

        // Runs after the window is active.
        if (tooltip.postStartAction != null) tooltip.postStartAction.Invoke();

        return this;
    }
    
    public void Hide()
    {
        TutorialActions.SetCamerasInputMode(true);
        block.cachedGameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public void Finish()
    {
        // Returns when no entry is current, so a second Finish on the same step does nothing.
        if(null == tooltip) {
            return;
        }

        if (tooltip.preFinishAction != null) tooltip.preFinishAction.Invoke();
        
        TooltipType oldType = tooltipType;
        TooltipEntry oldTip = tooltip;
        // Cleared before ShowForced below, which sets the entry for the next part.
        tooltip = null;
        DeselectPoint();
        if (oldTip.nextPart != null)
        {
            // For a chained part, postFinishAction runs before the next part is shown. With
            // hideOnFinish it runs after Hide. With neither, the window stays up and
            // postFinishAction is not called.
            if (oldTip.postFinishAction != null)
                oldTip.postFinishAction();
            TooltipSystem.thisStatic.tooltip.ShowForced((TooltipType) oldTip.nextPart);
        }
        else if (oldTip.hideOnFinish)
        {
            Hide();
            if (oldTip.postFinishAction != null) oldTip.postFinishAction.Invoke();
        }
        
        // The tutorial event is sent only the first time an entry is finished. The "Training
        // Stage" event is sent on every finish.
        if (!TooltipSystem.WasTooltipShown(oldTip))
        {
            TooltipSystem.SaveTooltip(oldTip);
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(oldType.ToString());
        }

        ProjectSettingsDbAnalytics.NewEvent_FlurryStatistics("Training Stage");
    }

    void Awake()
    {
		tooltipText.color = Color.white;

        UIPanel panel = GetComponent<UIPanel>();
        panel.depth = thisDepth;

        UIPanel widgetPanel = widget.transform.parent.GetComponent<UIPanel>();
        widgetPanel.depth = widgetDepth;
    }

    private void HideGUIElements(string[] blackList, string[] whiteList)
    {
		// Hides by scaling to zero rather than deactivating, so GameObject.Find, which returns
		// only active objects, still finds them. Whitelisted objects at zero scale are set to
		// scale one, whatever their scale was before.
		foreach (string b in blackList)
		{
            GameObject o = GameObject.Find(b);
            if (o != null) o.transform.localScale = Vector3.zero;
		}

        if (whiteList != null)
		foreach (string w in whiteList)
		{
			GameObject o = GameObject.Find(w);
            if (o != null && o.transform.localScale == Vector3.zero) o.transform.localScale = Vector3.one;
		}
	}

    private void DeselectPoint()
    {
        // Returns each highlighted object to the colour it had before SetColour, then removes the
        // tween.
        if (colourObjects != null && colourObjects.Length > 0)
        {
            for (int i = 0; i < colourObjects.Length; ++i)
            {
                if (null == colourObjects[i]) continue;
                TweenColor _tc = colourObjects[i].GetComponent<TweenColor>();
                if(_tc) {
                    _tc.value = restoreHighlightObjectColours[i];
                    GameObject.Destroy(_tc);
                }
            }
            colourObjects = null;
            restoreHighlightObjectColours = null;
        }
        // The overlay is always hidden, even when nothing was highlighted.
        overlayTexture.gameObject.SetActive(false);
    }

    private void SetColour()
    {
        if (tooltip.colourObjects == null || tooltip.colourObjects.Length == 0)
            return;

        // Equal start and end colours would give no visible pulse, so no tween is created.
        if (tooltip.colourStart == tooltip.colourEnd)
            return;

        colourObjects = new GameObject[tooltip.colourObjects.Length];
        restoreHighlightObjectColours = new Color[tooltip.colourObjects.Length];
        for (int i = 0; i < tooltip.colourObjects.Length; ++i)
        {
            colourObjects[i] = GameObject.Find(tooltip.colourObjects[i]);
            if (null == colourObjects[i])
            {
                Debug.LogError(string.Format("Colour object is null: ({0})", tooltip.colourObjects[i]));
                continue;
            }

            // TweenColor.Begin takes the object's current colour as from. That colour is saved for
            // DeselectPoint before from is replaced with colourStart.
            TweenColor tween = TweenColor.Begin(colourObjects[i], 1.3f, tooltip.colourEnd);
            restoreHighlightObjectColours[i] = tween.from;
            tween.from = tooltip.colourStart;
            tween.ignoreTimeScale = true;
            tween.style = UITweener.Style.Loop;
            // The 0 to 1 to 0 curve makes each 1.3 s loop go from colourStart to colourEnd and
            // back. ignoreTimeScale keeps it running when the time scale is zero.
            tween.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f),
                                                      new Keyframe(0.5f, 1.0f),
                                                      new Keyframe(1.0f, 0.0f));
        }
    }

    // Sets and resets the black overlay texture (with one gap over the highlighted object) on the top of the screen when some game object should be highlighted.
    private void SetOverlay()
    {
        overlayTexture.gameObject.SetActive(false);

        if (string.IsNullOrEmpty(tooltip.overlayObject)) return;

        GameObject gObject = GameObject.Find(tooltip.overlayObject);
        if (null == gObject)
        {
            Debug.LogError(string.Format("Overlay object is null: ({0})", tooltip.overlayObject));
            return;
        }

        UIWidget widget = gObject.GetComponent<UIWidget>();
        // Without a widget the overlay stays hidden.
        if(null == widget) return;
        Camera cam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
        // NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so these are the
        // top-left and bottom-right corners in viewport units 0 to 1. Corners (0.4, 0.6) and (0.6,
        // 0.5) with size mod (1.2, 1.2) and scaleAdjustment 1 give centre (0.5, 0.55) and size
        // (0.24, 0.12).
        Vector3 worldCorner1 = cam.WorldToViewportPoint(widget.worldCorners[1]);
        Vector3 worldCorner2 = cam.WorldToViewportPoint(widget.worldCorners[3]);
        Vector2 position = new Vector2((worldCorner2.x + worldCorner1.x)/2, (worldCorner1.y + worldCorner2.y)/2);
        Vector2 size = new Vector2((worldCorner2.x - worldCorner1.x) * tooltip.overlayObjectSizeMod.x * FindObjectOfType<ScaleIfPhone>().scaleAdjustment, (worldCorner1.y - worldCorner2.y) * tooltip.overlayObjectSizeMod.y * FindObjectOfType<ScaleIfPhone>().scaleAdjustment);

        TooltipOverlayHole hole = overlayTexture.GetComponent<TooltipOverlayHole>();
        hole.Set(position, size);
        hole.FadeIn();
        overlayTexture.gameObject.SetActive(true);
    }

    // Sets and resets the black overlay texture to fade in on a player's screen without a gap, as a plain black overlay rectangle.
    // Used only when a player sees a tooltip bubble with mentor's text but there is nothing to highlight with the gap.
    private void SetOffscreenGapOverlay()
    {
        overlayTexture.gameObject.SetActive(false);

        TooltipOverlayHole hole = overlayTexture.GetComponent<TooltipOverlayHole>();
        // A zero-size hole at the origin leaves the whole overlay dark.
        hole.Set(Vector2.zero, Vector2.zero);
        hole.FadeIn();
        overlayTexture.gameObject.SetActive(true);
    }

    // If no point object is set, the blocking widget finishes the tooltip when tapped.
    // Otherwise a click proxy is created under the blocking widget that tracks and fits the size of the game object being highlighted
    // and passes the player's input on to it.
    private void SetPoint(bool wobbly_arrow = true)
    {
        if (string.IsNullOrEmpty(tooltip.pointObject))
        {
            TooltipFinisher finisher = block.cachedGameObject.AddComponent<TooltipFinisher>();

            finisher.tooltipType = tooltipType;
            finisher.tooltip     = tooltip;

            return;
        }

        // With a point object only the proxy may finish the step, so a finisher left on the
        // blocking widget by an earlier step is removed.
        if (block.cachedGameObject.GetComponent<TooltipFinisher>() != null)
        {
            GameObject.Destroy(block.cachedGameObject.GetComponent<TooltipFinisher>());
        }

        GameObject pointObj = GameObject.Find(tooltip.pointObject);
        
        // When the point object is missing, this method creates neither a finisher nor a proxy.
        if (null == pointObj) {
				Debug.LogError(string.Format("Highlight object is null: ({0})", tooltip.pointObject));
				return;
		}

        // As a child of the blocking widget, the proxy is activated and deactivated with it.
        GameObject proxyGo = UnityExtensions.CreateWithParent("click proxy", block.cachedTransform);
        proxy = proxyGo.AddComponent<TargetProxy>();
        proxy.recieverTransform = pointObj.transform;
        proxy.tooltipType = tooltipType;
        proxy.tooltip = tooltip;
        proxy.wobbly_arrow = wobbly_arrow;
    }

    private void SetTooltipLabel()
    {
        if ( OnLocalize() )
        {
            tooltipText.gameObject.SetActive(true);
            tooltipBackground.gameObject.SetActive(true);
        }
    }

    // Sets the constrains of (text and background) widgets representing a player's tooltip bubble.
    private void SetTooltipLabel_Size()
    {
        // Detached before the label is reconfigured. It is anchored to the mentor again below.
        tooltipText.bottomAnchor.target = null;

        tooltipText.alignment = NGUIText.Alignment.Left;
        tooltipText.overflowMethod = UILabel.Overflow.ResizeHeight;
        tooltipText.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        tooltipText.multiLine = true;
        // The text wraps at 540 before printedSize is read, so the measured size reflects that
        // wrapping.
        tooltipText.width = 540;

        // The background keeps fixed distances around the printed text:
        // 45 px of background and tail on the mentor's side, 25 px on the opposite side;
        // 24 px below the text and 20 px above it.
        int textWidthRounded = Mathf.RoundToInt(tooltipText.printedSize.x);
        int textHeightRounded = Mathf.RoundToInt(tooltipText.printedSize.y);
        // The distance contains the width of a mentor widget.
        int widthForMentorSprite = tooltip.mentor == TooltipMentor.male ? -50: -70;

        if (tooltip.mentorPosition == TooltipMentorPosition.left)
        {
            // Text.
            tooltipText.pivot = UIWidget.Pivot.TopLeft;

            tooltipText.leftAnchor.target = mentorSprite.cachedTransform;
            tooltipText.leftAnchor.Set
            (
                relative: 1,
                absolute: tooltipLabelLeftPadding + widthForMentorSprite
            );

            tooltipText.rightAnchor.target = mentorSprite.cachedTransform;
            tooltipText.rightAnchor.Set
            (
                relative: 1,
                absolute: tooltipLabelLeftPadding + widthForMentorSprite + textWidthRounded
            );

            // Background.
            tooltipBackground.cachedTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            // Unrotated, the background has its 45 px side on the left, towards the mentor.
            tooltipBackground.leftAnchor.target = tooltipText.cachedTransform;
            tooltipBackground.leftAnchor.Set
            (
                relative: 0f,
                absolute: -45
            );

            tooltipBackground.rightAnchor.target = tooltipText.cachedTransform;
            tooltipBackground.rightAnchor.Set
            (
                relative: 1,
                absolute: 25
            );
        }
        else
        {
            // Text.
            tooltipText.pivot = UIWidget.Pivot.TopRight;

            // With a male mentor on the right and 300 px of text, the text spans from -275 (-25 +
            // 50 - 300) to +25 relative to the mentor's right edge.
            tooltipText.leftAnchor.target = mentorSprite.cachedTransform;
            tooltipText.leftAnchor.Set
            (
                relative: 1,
                absolute: -25 - widthForMentorSprite - textWidthRounded
            );

            tooltipText.rightAnchor.target = mentorSprite.cachedTransform;
            tooltipText.rightAnchor.Set
            (
                relative: 1,
                absolute: -25 - widthForMentorSprite
            );

            // Background.
            tooltipBackground.cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);

            // The padding is swapped here: 25 px on the left and 45 px on the right, on the
            // mentor's side.
            tooltipBackground.leftAnchor.target = tooltipText.cachedTransform;
            tooltipBackground.leftAnchor.Set
            (
                relative: 0f,
                absolute: -25
            );

            tooltipBackground.rightAnchor.target = tooltipText.cachedTransform;
            tooltipBackground.rightAnchor.Set
            (
                relative: 1,
                absolute: 45
            );
        }

        // Bottom and Top constraints are the same for both text and background.
        tooltipText.bottomAnchor.target = mentorSprite.cachedTransform;
        // The text top sits textShiftY above the mentor's top edge, and the bottom is one text
        // height lower.
        tooltipText.bottomAnchor.Set
        (
            relative: 1,
            absolute: tooltip.textShiftY - textHeightRounded
        );

        tooltipText.topAnchor.target = mentorSprite.cachedTransform;
        tooltipText.topAnchor.Set
        (
            relative: 1,
            absolute: tooltip.textShiftY
        );

        // The background extends 24 px below the text and 20 px above it.
        tooltipBackground.bottomAnchor.target = tooltipText.cachedTransform;
        tooltipBackground.bottomAnchor.Set
        (
            relative: 0f,
            absolute: -24
        );

        tooltipBackground.topAnchor.target = tooltipText.cachedTransform;
        tooltipBackground.topAnchor.Set
        (
            relative: 1,
            absolute: 20
        );
    }

    // Sets the constrains of mentor's sprite (widget) representing (indirectly) a player's tooltip bubble.
    private void SetMentorSprite()
    {
        // With no mentor only the sprite is hidden. The name labels keep their previous state.
        if(tooltip.mentor == TooltipMentor.none)
        {
            mentorSprite.gameObject.SetActive(false);
            return;
        }

        mentorSprite.spriteName = tooltip.mentor == TooltipMentor.male ? mentorMaleSpriteName : mentorFemaleSpriteName;
        femaleMentorName.gameObject.SetActive(tooltip.mentor == TooltipMentor.female);
        maleMentorName.gameObject.SetActive(tooltip.mentor == TooltipMentor.male);

        // Mentor's widget size = mentor's sprite size (because player's tooltip bubble always has the distance between corners and text).
        UISpriteData sprite = mentorSprite.GetAtlasSprite();
        // Atlas pixels times pixelSize give the widget size in UI units.
        int widthRounded = Mathf.RoundToInt(sprite.width * mentorSprite.atlas.pixelSize);
        int heightRounded = Mathf.RoundToInt(sprite.height * mentorSprite.atlas.pixelSize);

        // To align mentor's widget so the chin will touch the screen's bottom when it is on the left.
        int paddingHorizontal = tooltip.mentor == TooltipMentor.male ? 0: -50;
        // To set mentor's sprite's bottom part below or upper the bottom of the screen.
        // A mentor's bottom/chin part should touch the bottom of the screen by design.
        int paddingVertical = tooltip.mentor == TooltipMentor.male ? 0: 0;

        // Resize a widget.
        mentorSprite.pivot = UIWidget.Pivot.Center;

        // The common constraint.
        mentorSprite.bottomAnchor.target = mentorSprite.cachedTransform.parent;
        // The bottom sits at the parent's bottom edge minus paddingVertical, which is 0 for both
        // mentors, and the top is one sprite height above it.
        mentorSprite.bottomAnchor.Set
        (
            relative: 0f,
            absolute: -paddingVertical
        );

        mentorSprite.topAnchor.target = mentorSprite.cachedTransform.parent;
        mentorSprite.topAnchor.Set
        (
            relative: 0f,
            absolute: heightRounded - paddingVertical
        );

        if (tooltip.mentorPosition == TooltipMentorPosition.left)
        {
            // Constrain a mentor to the left bottom corner of the screen.
            mentorSprite.leftAnchor.target = mentorSprite.cachedTransform.parent;
            // A 300-unit-wide female sprite on the left spans 50 to 350 from the parent's left
            // edge, because paddingHorizontal is -50.
            mentorSprite.leftAnchor.Set
            (
                relative: 0f,
                absolute: -paddingHorizontal
            );

            mentorSprite.rightAnchor.target = mentorSprite.cachedTransform.parent;
            mentorSprite.rightAnchor.Set
            (
                relative: 0f,
                absolute: widthRounded - paddingHorizontal
            );

            // Restore orientation on the right if it was turned left before.
            mentorSprite.cachedTransform.localRotation = Quaternion.identity;
            // The same objects are reused for every step, so the mirroring set for a right-side
            // mentor must be undone here.
            femaleMentorName.cachedTransform.localRotation = Quaternion.identity;
            maleMentorName.cachedTransform.localRotation = Quaternion.identity;
        }
        else
        {
            // Constrain a mentor to the right bottom corner of the screen.
            mentorSprite.leftAnchor.target = mentorSprite.cachedTransform.parent;
            // On the right, the same 300-unit female sprite spans -350 to -50 from the parent's
            // right edge.
            mentorSprite.leftAnchor.Set
            (
                relative: 1f,
                absolute: paddingHorizontal - widthRounded
            );

            mentorSprite.rightAnchor.target = mentorSprite.cachedTransform.parent;
            mentorSprite.rightAnchor.Set
            (
                relative: 1f,
                absolute: paddingHorizontal
            );

            // Turn left a mentors on the right of the screen.
            mentorSprite.cachedTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            femaleMentorName.cachedTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            maleMentorName.cachedTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }

        mentorSprite.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        // Runs when ShowForced activates the window, so the text is localized again at that point.
        OnLocalize();
    }

    private bool OnLocalize()
    {
        // The enum name is the localization key. A missing key or empty text hides the bubble and
        // returns false.
        string key = tooltipType.ToString();
        if (!Localization.Exists(key))
        {
            tooltipText.gameObject.SetActive(false);
            tooltipBackground.gameObject.SetActive(false);
            return false;
        }

        string val = Localization.Get(key);
        if (string.IsNullOrEmpty(val))
        {
            Debug.LogWarning(string.Format("Text for key '{0}' is empty", key));
            tooltipText.gameObject.SetActive(false);
            tooltipBackground.gameObject.SetActive(false);
            return false;
        }

        // {COLOUR0} and {COLOUR1} become NGUI colour tags inside the base colour tag.
        tooltipText.text = "[373737]" + val.Replace("{COLOUR0}", "[433122]")
                                            .Replace("{COLOUR1}", "[1C5490]");

        // Sizing must follow setting the text, because it reads printedSize.
        SetTooltipLabel_Size();
        return true;
    }
}
