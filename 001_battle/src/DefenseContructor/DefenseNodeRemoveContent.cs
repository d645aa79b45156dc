/*
 * Sell button for the selected tile's content. RefreshLabels shows the refund, half the tower cost
 * in stone and wood, only when a tower is selected and hides both labels otherwise. OnClick passes
 * the selected node to DefenseCommands.Sell after its guard checks. The editor and commands are
 * found once in Awake, so both must already be in the scene by then.
 */
using System;
using UnityEngine;
using models.user.defense;

namespace DefenseContructor
{
    public class DefenseNodeRemoveContent : MonoBehaviour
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
            // Integer division truncates: a cost of 25 shows 12.
            int costStoneInt = priceStone / 2;
            int costWoodInt = priceWood / 2;
            stoneCost.text = costStoneInt.ToString();
            woodCost.text = costWoodInt.ToString();
            stoneCost.cachedGameObject.SetActive(true);
            woodCost.cachedGameObject.SetActive(true);
        }

        void Awake()
        {
            ui_button = GetComponent<UIButton>();
            commands = FindObjectOfType<DefenseCommands>();
            editor = FindObjectOfType<DefenseEditor>();
        }

        void OnClick()
        {
            // Ignored while the editor is busy, with no selection, or when the tile is empty; the
            // content's type is not checked, so non-tower content is passed to Sell as well.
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
            commands.Sell(editor.selected_node, editor.selected_node.object_type);
        }
    }
}
