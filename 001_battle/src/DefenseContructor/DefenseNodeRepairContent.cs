/*
 * Repair button for the selected tile's content. RefreshLabels shows the full tower cost in stone
 * and wood when a tower is selected and then sets the button's isEnabled to false, hiding the
 * labels for anything else. OnClick sends the selected node to DefenseCommands.Repair after the
 * same guards as the sell button. References are found once in Awake.
 */
using System;
using UnityEngine;
using models.user.defense;

namespace DefenseContructor
{
    public class DefenseNodeRepairContent : MonoBehaviour
    {
        public UILabel stoneCost;
        public UILabel woodCost;

        [NonSerialized]
        public UIButton ui_button;

        DefenseCommands commands;
        DefenseEditor editor;

        public void RefreshLabels()
        {
            DefenseNode node = editor.selected_node;
            if (null == node)
            {
                stoneCost.cachedGameObject.SetActive(false);
                woodCost.cachedGameObject.SetActive(false);
                return;
            }
            // only for towers
            DefenseModel.NodeType type = node.object_type;
            if (type != DefenseModel.NodeType.tower)
            {
                stoneCost.cachedGameObject.SetActive(false);
                woodCost.cachedGameObject.SetActive(false);
                return;
            }
            int ownerId = -1; // for player
            int priceStone = PlayerTownStructure.GetTowerCostStone(node.object_id, ownerId);
            int priceWood = PlayerTownStructure.GetTowerCostWood(node.object_id, ownerId);
            // Unlike the sell button, the full price is shown, not half.
            int costStoneInt = priceStone;
            int costWoodInt = priceWood;
            stoneCost.text = costStoneInt.ToString();
            woodCost.text = costWoodInt.ToString();
            stoneCost.cachedGameObject.SetActive(true);
            woodCost.cachedGameObject.SetActive(true);
            ui_button.isEnabled = false;
        }

        void Awake()
        {
            ui_button = GetComponent<UIButton>();
            commands = FindObjectOfType<DefenseCommands>();
            editor = FindObjectOfType<DefenseEditor>();
        }

        void OnClick()
        {
            // Returns when the editor is busy, nothing is selected or the tile holds no content.
            if (editor.Busy)
            {
                return;
            }
            if (null == editor.selected_node)
            {
                return;
            }
            if (null == editor.selected_node.content)
            {
                return;
            }
            commands.Repair(editor.selected_node, editor.selected_node.object_type);
        }
    }
}
