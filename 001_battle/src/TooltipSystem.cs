/*
 * Keeps a static reference to the scene's tooltip, together with static helpers for tutorial
 * tooltips. Which tooltips have been shown is stored in PlayerPrefs as 64-bit flag packs: each
 * tooltip entry names a pack index and a flag, and the save, remove and check methods combine that
 * flag with the pack's stored value. The reset and mark-as-shown methods loop over tooltip types
 * up to fixed counts and also switch the offline tutorial on or off. The arrow helpers create an
 * NGUI arrow sprite, place it on a building collider or a widget border, and start or stop its
 * wobble tween. On each scene load the sound preference is reloaded and the tutorial events
 * receive the scene id and the next campaign id.
 */
using UnityEngine;
using System.Collections.Generic;
using models.user;

public class TooltipSystem : MonoBehaviour
{
    /// <summary>
    /// Awake sets this only when it is empty, but every OnEnable overwrites it, so it refers to the
    /// most recently enabled instance.
    /// </summary>
    public static TooltipSystem thisStatic;
    public Tooltip tooltip;

	public static void ResetTooltips()
	{
        // Several tooltip types can share one pack, so each pack key is deleted only once.
        var pack_indexes = new HashSet<ulong>();
		// Covers types 0 to 144; each of them is looked up in Tutorial.tooltipDict.
		for(uint i = 0; i < 145; ++i)
		{
            var currentTooltipType = (Tutorial.TooltipType)i;
            var pack_index = Tutorial.tooltipDict[currentTooltipType].pack_index;
            if (!pack_indexes.Contains(pack_index))
            {
                pack_indexes.Add(pack_index);
                PlayerPrefs.DeleteKey(GetTooltipsPackKey(pack_index));
            }
		}
        // Besides clearing the tooltip packs, a reset re-enables the offline tutorial and deletes
        // several other stored keys, including one key per embassy building id.
        OfflineTutorial.enabled = true;
        OfflineTutorial.RemoveOfflineData();
        PlayerPrefs.DeleteKey("Defense log unread count");
        PlayerPrefs.DeleteKey("Pvp time");
        PlayerPrefs.DeleteKey("Facebook like time");
        PlayerPrefs.DeleteKey("Facebook like complete");
        PlayerPrefs.DeleteKey("Spelltower last checked level");
        PlayerPrefs.DeleteKey("Last winner team");
        foreach (var bid in models.content.building.BuildingModel.embassies)
        {
            PlayerPrefs.DeleteKey("Embassy" + bid);
        }
        PlayerPrefs.Save();
	}

    public static void MarkAllTooltipsAsShown()
    {
        // Sets the flags for types 0 to 144, saving PlayerPrefs once for each type.
        for(var i = 0; i < 145; ++i)
        {
            var tooltipType = (Tutorial.TooltipType)i;
            SaveTooltip(tooltipType);
        }
        OfflineTutorial.enabled = false;
        OfflineTutorial.RemoveOfflineData();
    }

    public static void MarkTutorialTooltipsAsShown()
    {
        // Only types 0 to 99 are marked here.
        for (var i = 0; i < 100; ++i)
        {
            var tooltipType = (Tutorial.TooltipType)i;
            SaveTooltip(tooltipType);
        }
        //save that tutorial was finished so game knows if can skip or not (battle can be lost, but tutorial is already finished)
        OfflineTutorial.enabled = false;
        OfflineTutorial.RemoveOfflineData();
    }

    /// <summary>
    /// Saves to player prefs what tooltips were shown.
    /// </summary>
    #region save tooltip variables
    static string GetTooltipsPackKey(ulong pack_index)
    {
        // For example, pack 3 is stored under the key "tooltips 3".
        return string.Format("tooltips {0}", pack_index);
    }

    public static ulong GetTooltipsPack(ulong pack_index)
    {
        ulong packflags;
        // A missing key defaults to "0", and an unparsable value also yields 0, which means no
        // tooltip of that pack counts as shown.
        if(ulong.TryParse(PlayerPrefs.GetString(GetTooltipsPackKey(pack_index), "0"), out packflags))
        {
            return packflags;
        }
        return 0ul;
    }

    public static void SaveTooltip(Tutorial.TooltipEntry tooltip)
    {
        var pack_index = tooltip.pack_index;
        // Sets this tooltip's bits; for example, a stored "1" with flag 4 is saved as "5". Every
        // call writes and saves PlayerPrefs immediately.
        ulong packflags = GetTooltipsPack(pack_index) | tooltip.flag;
        PlayerPrefs.SetString(GetTooltipsPackKey(pack_index), packflags.ToString());
        PlayerPrefs.Save();
    }

    public static void SaveTooltip(Tutorial.TooltipType tooltip_type)
    {
        var tooltip_entry = Tutorial.tooltipDict[tooltip_type];
        TooltipSystem.SaveTooltip(tooltip_entry);
    }

    public static void RemoveTooltip(Tutorial.TooltipEntry tooltip)
    {
        var pack_index = tooltip.pack_index;
        // Clears only this tooltip's bits; for example, "5" with flag 4 becomes "1".
        ulong packflags = GetTooltipsPack(pack_index) & ~tooltip.flag;
        PlayerPrefs.SetString(GetTooltipsPackKey(pack_index), packflags.ToString());
        PlayerPrefs.Save();
    }

    public static void RemoveTooltip(Tutorial.TooltipType tooltip_type)
    {
        var tooltip_entry = Tutorial.tooltipDict[tooltip_type];
        TooltipSystem.RemoveTooltip(tooltip_entry);
    }

    public static bool WasTooltipShown(Tutorial.TooltipEntry tooltip)
    {
        var pack_index = tooltip.pack_index;
        var pack_flags = GetTooltipsPack(pack_index);
        // True only when every bit of the flag is set. With a stored 5, flag 4 counts as shown and
        // flag 2 does not.
        return (pack_flags & tooltip.flag) == (tooltip.flag);
    }

    public static bool WasTooltipShown(Tutorial.TooltipType tooltip_type)
    {
        var tooltip_entry = Tutorial.tooltipDict[tooltip_type];
        return TooltipSystem.WasTooltipShown(tooltip_entry);
    }

    #endregion

    /// <summary>
    /// Moves the object 15 units against the arrow direction (for up, -15 on y), then passes
    /// UnityExtensions.TweenPositionInDirection a rotation and a 15-unit offset in the opposite
    /// direction, with a duration of 1.5. Any other direction leaves the object unchanged.
    /// </summary>
    public static void TweenPositionInDirection(GameObject go, Tutorial.TooltipArrowDirection direction)
    {
        switch(direction)
        {
            case Tutorial.TooltipArrowDirection.up:
                {
                    go.transform.localPosition += new Vector3(0f,-15f,0f);
                    UnityExtensions.TweenPositionInDirection(go, Quaternion.Euler(0f,0f,180f), new Vector3(0f, 15f, 0f), 1.5f);
                }break;
            case Tutorial.TooltipArrowDirection.down:
                {
                    go.transform.localPosition += new Vector3(0f,15f,0f);
                    UnityExtensions.TweenPositionInDirection(go, Quaternion.Euler(0f,0f,0f), new Vector3(0f, -15f, 0f), 1.5f);
                }break;
            case Tutorial.TooltipArrowDirection.right:
                {
                    go.transform.localPosition += new Vector3(-15f,0f,0f);
                    UnityExtensions.TweenPositionInDirection(go, Quaternion.Euler(0f,0f,90f), new Vector3(15f, 0f, 0f), 1.5f);
                }break;
            case Tutorial.TooltipArrowDirection.left:
                {
                    go.transform.localPosition += new Vector3(15f,0f,0f);
                    UnityExtensions.TweenPositionInDirection(go, Quaternion.Euler(0f,0f,-90f), new Vector3(-15f, 0f, 0f), 1.5f);
                }break;
        }
    }

    /// <summary>
    /// The arrow is passed by ref so that a newly created arrow is handed back to the caller for
    /// reuse; an existing arrow is moved onto the new target on each call.
    /// </summary>
    public static void PointAtTransform(ref UISprite arrow, Transform highlightTransform, Tutorial.TooltipArrowDirection pointDirection, bool wobbly_arrow = true)
    {
        if(null == arrow)
        {
            arrow = InstantiateArrow("_ dynamic instance: Tutorial arrow", highlightTransform, Vector3.zero);
            arrow.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("NGUI"));
        }
        arrow.cachedTransform.parent = highlightTransform;
        arrow.cachedTransform.localScale = Vector3.one;
        // A building puts the arrow at its box collider centre. Other targets use the widget
        // border the arrow comes from, or the target's origin when it has no widget.
        var buildingStructure = highlightTransform.GetComponent<UITownMapBuildingStructure>();
        if(null != buildingStructure)
        {
            var boxCollider = highlightTransform.GetComponent<BoxCollider>();
            //for example, use boxCollider, not buildingStructure.size because when wall is turned to corner
            //the size remains the same, so arrow would be pointing to wrong direction.
            arrow.cachedTransform.localPosition = boxCollider.center;
        }
        else
        {
            UIWidget widget = highlightTransform.GetComponent<UIWidget>();
            if(null != widget)
            {
                Vector2 shift = GetShiftToWidgetBorder(widget, pointDirection);
                arrow.cachedTransform.localPosition = shift;
            }
            else
            {
                arrow.cachedTransform.localPosition = Vector3.zero;
            }
        }


        if (wobbly_arrow)
        {
            TweenPositionInDirection(arrow.cachedGameObject, pointDirection);
        }
        else
        {
            // Without wobble, any tween left over from an earlier call is disabled so the arrow
            // stays still.
            var tp = arrow.GetComponent<TweenPosition>();
            if (null != tp)
            {
                tp.enabled = false;
            }
        }

        // Forces the arrow visible and fully opaque, even if it was hidden or faded earlier.
        arrow.gameObject.SetActive(true);
        arrow.alpha = 1f;
        arrow.enabled = true;
    }

    public static UISprite InstantiateArrow3d(string name, Vector3 position)
    {
        // Uses the CuteTowers 3D GUI panel when that object exists and is active in the hierarchy;
        // otherwise it uses the defense scene's panel.
        var parent = (null != Rendering.CuteTowers.thisStatic &&
            Rendering.CuteTowers.thisStatic.gameObject.activeInHierarchy) ?
            Rendering.CuteTowers.thisStatic.threeDimensionalGuiPanel.cachedTransform :
            DefenseSceneReferences.thisStatic.threeDimensionalGuiPanel.cachedTransform;
        UISprite arrow = InstantiateArrow(name, parent, Vector3.zero);
        // The world position is applied after parenting, so the arrow ends up at that point
        // whatever the parent's transform.
        arrow.cachedTransform.position = position;
        arrow.cachedTransform.localScale = new Vector3(0.05f, 0.05f, 1f);
        arrow.cachedGameObject.TweenPositionInDirection(Quaternion.Euler(30f, 0f, 0f), new Vector3(0, 2f, 2f), 1.5f);
        return arrow;
    }

    /// <summary>
    /// Builds a new GameObject holding a UISprite from the "tooltips" atlas, pivoted at its bottom
    /// and drawn at depth 20.
    /// </summary>
    static private UISprite InstantiateArrow(string name, Transform parent, Vector3 localPosition)
    {
        GameObject arrow = new GameObject(name);
        UISprite tex = arrow.AddComponent<UISprite>();
        tex.atlas = ProjectSettingsLibraryAtlases.LoadReference("tooltips");
        tex.spriteName = "arrowOrange";
        tex.pivot = UIWidget.Pivot.Bottom;
        tex.depth = 20;
        Transform transf = arrow.transform;
        transf.parent = parent;
        transf.localPosition = localPosition;
        transf.localRotation = Quaternion.identity;
        transf.localScale = Vector3.one;
        // Calling SetDimensions after MakePixelPerfect fixes the size at 134 by 156, whatever the
        // sprite's native size.
        tex.MakePixelPerfect();
        tex.SetDimensions(134, 156);
        return tex;
    }

    /// <summary>
    /// Returns the offset from the widget's pivot to its centre, in local coordinates. A TopLeft
    /// pivot with size 200 by 100 gives (100, -50); a Center pivot gives zero.
    /// </summary>
    private static Vector2 GetWidgetCenter(UIWidget widget)
    {
        Vector2 centerPosition = Vector2.zero;
        switch(widget.pivot)
        {
            case UIWidget.Pivot.Top:
                {
                    centerPosition.y = (-widget.localSize.y * 0.5f);
                }break;
            case UIWidget.Pivot.TopLeft:
                {
                    centerPosition.y = (-widget.localSize.y * 0.5f);
                    centerPosition.x = widget.localSize.x * 0.5f;

                }break;
            case UIWidget.Pivot.TopRight:
                {
                    centerPosition.y = (-widget.localSize.y * 0.5f);
                    centerPosition.x = -widget.localSize.x * 0.5f;
                }break;
            case UIWidget.Pivot.Center:
                {

                }break;
            case UIWidget.Pivot.Left:
                {
                    centerPosition.x = widget.localSize.x * 0.5f;
                }break;
            case UIWidget.Pivot.Right:
                {
                    centerPosition.x = -widget.localSize.x * 0.5f;
                }break;
            case UIWidget.Pivot.Bottom:
                {
                    centerPosition.y = (widget.localSize.y * 0.5f);
                }break;
            case UIWidget.Pivot.BottomLeft:
                {
                    centerPosition.y = (widget.localSize.y * 0.5f);
                    centerPosition.x = widget.localSize.x * 0.5f;
                }break;
            case UIWidget.Pivot.BottomRight:
                {
                    centerPosition.y = (widget.localSize.y * 0.5f);
                    centerPosition.x = -widget.localSize.x * 0.5f;
                }break;
        }
        return centerPosition;
    }

    /// <summary>
    /// Returns the vector in local coords
    /// </summary>
    /// <param name="widget"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    private static Vector2 GetShiftToWidgetBorder(UIWidget widget, Tutorial.TooltipArrowDirection direction)
    {
        // Moves from the centre to the edge the arrow comes from. For down, that is the top edge,
        // so a Center-pivot widget of 200 by 100 gives (0, 50).
        Vector2 outPosition = GetWidgetCenter(widget);
        switch(direction)
        {
            case Tutorial.TooltipArrowDirection.down:
                {
                    outPosition.y += widget.localSize.y * 0.5f;
                }break;
            case Tutorial.TooltipArrowDirection.up:
                {
                    outPosition.y -= widget.localSize.y * 0.5f;
                }break;
            case Tutorial.TooltipArrowDirection.left:
                {
                    outPosition.x += widget.localSize.x * 0.5f;
                }break;
            case Tutorial.TooltipArrowDirection.right:
                {
                    outPosition.x -= widget.localSize.x * 0.5f;
                }break;
        }
        return outPosition;
    }

    void Awake()
    {
        if(TooltipSystem.thisStatic == null) thisStatic = this;
    }

    void OnEnable()
    {
        thisStatic = this;
    }

    void OnLevelWasLoaded(int sceneId)
    {
        ProjectSettingsUser.soundOff = (PlayerPrefs.GetInt("sound", 1) == 0);//do this!!! for some reason ProjectSettingsUser.soundOff is set to false in awake. Get it from playerpref
        ProjectSettingsUser.soundOff = (PlayerPrefs.GetInt("sound", 1) == 0);//do this!!! for some reason ProjectSettingsUser.soundOff is set to false in awake. Get it from playerpref

		// Passes the loaded scene id and the user's next campaign id to the tutorial events.
		TutorialEvents.SceneLoaded(sceneId, UserModel.Instance.progress.nextCampaignId);
	}
}
