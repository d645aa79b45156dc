/*
 * Build button for one tower or barrier type, placing it either by clicking on the selected tile
 * or by dragging out into the scene. A tower button with towerIndex 0 or above takes its id from
 * the player's top towers in Awake and fills its icon, cost labels and stats through SetID. Both
 * paths enforce the editor's per-type count limits, reporting through cantBuildThereCallback, then
 * have DefenseGridBlocker recompute block flags from the editor's snapshot. A click hands a hidden
 * content object to DefenseCommands.Buy; a drag hands it to the editor's drag state and switches
 * to WaitDrop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using models.user;
using models.user.building;
using models.user.defense;
using models.content;

namespace DefenseContructor
{
    public class DefenseNodeSetContent : MonoBehaviour
    {
        public DefenseModel.NodeType object_type;
        public int object_id;
        /// <summary>
        /// Index into UserModel.GetTopTowers(); -1 keeps the object_id set on the component.
        /// </summary>
        public int towerIndex = -1;
        public UISprite towerSprite;
        public UISprite costSprite;
        public UILabel stoneCost;
        public UILabel woodCost;
        public UILabel objectCount;
        public UIUnitStats unitStats;

        [NonSerialized]
        public UIButton ui_button;

        /// <summary>
        /// Cached by SetID for RefreshCostColor; they stay 0 if SetID never ran.
        /// </summary>
        int towerPriceStone;
        int towerPriceWood;

        DefenseCommands commands;
        DefenseEditor editor;
        DefenseCamera defense_camera;
        DefenseGridBlocker grid_blocker;
        Color normalColor = new Color(1f, 1f, 1f, 1f);
        Color pressedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        /// <summary>
        /// Filled in OnDragStart; OnDragOut reads these rather than its own fields, so whichever
        /// instance handles it builds the item captured at drag start.
        /// </summary>
        static DefenseModel.NodeType static_object_type;
        static int static_object_id;

        public void SetID(int id)
        {
            object_id = id;
            towerSprite.spriteName = ProjectSettingsDbUnits.sprites[object_id];
            // -1 is the owner id used for the player elsewhere too.
            towerPriceStone = PlayerTownStructure.GetTowerCostStone(object_id, -1);
            towerPriceWood = PlayerTownStructure.GetTowerCostWood(object_id, -1);
            stoneCost.text = towerPriceStone.ToString();
            woodCost.text = towerPriceWood.ToString();
            stoneCost.cachedGameObject.SetActive(true);
            woodCost.cachedGameObject.SetActive(true);

            UnitSlot unitStatsSlot = UserModel.Instance.GetUnitById(id);
            unitStats.SetStats(unitStatsSlot.healthGrade, unitStatsSlot.attackGrade);
        }

        public void SetObjectCount(int count, int max)
        {
            objectCount.text = String.Format("{0} / {1}", count, max);
            // Green while under the limit: "3 / 5" is green and "5 / 5" red. This and
            // RefreshCostColor both set costSprite, so whichever runs later decides.
            costSprite.spriteName = count < max ? "glow_green" : "glow_red";
        }

        public void RefreshCostColor()
        {
            WalletModel wallet = UserModel.Instance.wallet;
            
            // Red when either resource is short of its price.
            if (wallet.stone < towerPriceStone || wallet.wood < towerPriceWood)
            {
                costSprite.spriteName = "glow_red";
            }
            else
            {
                costSprite.spriteName = "glow_green";
            }
        }

        void Awake()
        {
            if (object_type == DefenseModel.NodeType.tower && towerIndex >= 0)
            {
                // SetID runs before the scene lookups below; it uses none of them.
                SetID(UserModel.Instance.GetTopTowers()[towerIndex]);
            }

            ui_button = GetComponent<UIButton>();
            commands = FindObjectOfType<DefenseCommands>();
            editor = FindObjectOfType<DefenseEditor>();
            defense_camera = FindObjectOfType<DefenseCamera>();
            grid_blocker = FindObjectOfType<DefenseGridBlocker>();
        }

        void OnClick()
        {
            if (editor.Busy)
            {
                return;
            }
            if (null == editor.selected_node)
            {
                return;
            }
            // Edge tiles are never buildable, and an occupied tile is left alone.
            if (editor.selected_node.all_block)
            {
                return;
            }
            if (null != editor.selected_node.content)
            {
                return;
            }
            if (object_type == DefenseModel.NodeType.tower)
            {
                // Only towers and barriers have limits; other types go straight to creation.
                if (editor.towers_count >= editor.towers_max_count)
                {
                    if (null != editor.cantBuildThereCallback)
                    {
                        editor.cantBuildThereCallback(object_type, editor.selected_node, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
                    }
                    return;
                }
            }
            else
                if (object_type == DefenseModel.NodeType.barrier)
                {
                    if (editor.barriers_count >= editor.barriers_max_count)
                    {
                        if (null != editor.cantBuildThereCallback)
                        {
                            editor.cantBuildThereCallback(object_type, editor.selected_node, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
                        }
                        return;
                    }
                }
            GameObject go = DefenseEditor.CreateContent(object_type, object_id);
            // Kept inactive; this method never shows it.
            go.SetActive(false);
            // Taken before the purchase, so the block flags reflect the layout as it stands.
            List<DefenseNodeModel> snapshot = editor.GetSnapshot();
            if (object_type == DefenseModel.NodeType.tower)
            {
                grid_blocker.BlockForTowers(snapshot.ToArray());
            }
            else
                if (object_type == DefenseModel.NodeType.barrier)
                {
                    grid_blocker.BlockForBarriers(snapshot.ToArray());
                }
            // Fence type 0 for barriers and -1 otherwise, the same rule as drag_fence_type in
            // OnDragOut.
            commands.Buy(editor.selected_node, object_id, object_type, go, object_type == DefenseModel.NodeType.barrier ? 0 : -1);
        }

        void OnPress(bool isDown)
        {
            // Darkens the icon to half brightness while held and hides the stats panel meanwhile.
            towerSprite.color = isDown ? pressedColor : normalColor;
            if (unitStats != null)
                unitStats.SetEnabled(!isDown);
        }
        
        void OnDragStart()
        {
            // Camera input stays off for the whole drag so moving the finger does not pan the
            // view; OnDragEnd restores it.
            defense_camera.input_enabled = false;
            static_object_type = object_type;
            static_object_id = object_id;
        }

        void OnDragEnd()
        {
            defense_camera.input_enabled = true;
        }

        void OnDragOut()
        {
            // any ui above
            if (UICamera.Raycast(UICamera.lastTouchPosition))
            {
                return;
            }
            if (editor.Busy)
            {
                return;
            }
            if (static_object_type == DefenseModel.NodeType.tower)
            {
                if (editor.towers_count >= editor.towers_max_count)
                {
                    if (null != editor.cantBuildThereCallback)
                    {
                        // No tile is chosen yet during a drag, so null is passed as the node.
                        editor.cantBuildThereCallback(static_object_type, null, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
                    }
                    return;
                }
            }
            else
                if (static_object_type == DefenseModel.NodeType.barrier)
                {
                    if (editor.barriers_count >= editor.barriers_max_count)
                    {
                        if (null != editor.cantBuildThereCallback)
                        {
                            editor.cantBuildThereCallback(static_object_type, null, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
                        }
                        return;
                    }
                }
            // Clears the tile selection; drag_x and drag_y of -1 mean no target tile yet.
            editor.SelectNode(null);
            editor.drag_buy = true;
            editor.drag_x = -1;
            editor.drag_y = -1;
            editor.drag_id = static_object_id;
            editor.drag_type = static_object_type;
            editor.drag_content = DefenseEditor.CreateContent(static_object_type, static_object_id);
            editor.drag_fence_type = static_object_type == DefenseModel.NodeType.barrier ? 0 : -1;

            DefenseNode.Encircle(editor.drag_content.transform, static_object_id, static_object_type);
            // Spins the held object a full turn every 30 seconds, looping until it is dropped.
            TweenRotation tr = TweenRotation.Begin(editor.drag_content, 30, Quaternion.identity);
            tr.to = new Vector3(0, 360, 0);
            tr.style = TweenRotation.Style.Loop;

            List<DefenseNodeModel> snapshot = editor.GetSnapshot();
            if (static_object_type == DefenseModel.NodeType.tower)
            {
                grid_blocker.BlockForTowers(snapshot.ToArray());
            }
            else
                if (static_object_type == DefenseModel.NodeType.barrier)
                {
                    grid_blocker.BlockForBarriers(snapshot.ToArray());
                }
            // Unlike OnClick, the new block flags are drawn on the tiles so the player sees where
            // the item may land.
            grid_blocker.Visualize();
            // From here the editor's WaitDrop state handles the drop.
            editor.SetState(DefenseEditor.State.WaitDrop);
        }
    }
}
