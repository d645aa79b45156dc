/*
 * Turns requests to buy, sell and repair grid nodes into server commands. Each operation saves the
 * editor's unsaved-changes flag and, when that flag is set, a snapshot of the layout. It then
 * converts the node position to doubled coordinates and passes Run three lambdas: a local step
 * applied immediately, a success handler, and an error handler that undoes the local step. Results
 * reach DefenseConstructorHUD through nodeOperationCallback and the HUD resource bars. Buy may
 * first go through a resource-exchange dialog, keeping the placed object in pendingObject
 * meanwhile.
 */
using JsonFx.Json;
using Command.user;
using models.user;
using models.user.defense;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace DefenseContructor
{

public class DefenseCommands : MonoBehaviour
{
	public delegate void NodeOperationDelegate(DefenseNode node);

	/// <summary>
	/// Raised after successful node changes, and with null after a failed buy. The HUD uses it to
	/// redraw bars and buttons.
	/// </summary>
	public event NodeOperationDelegate nodeOperationCallback;	
	
	DefenseEditor 		editor;
	DefenseGrid 		grid;
	DefenseGridBlocker 	grid_blocker;
	DefenseConstructorHUD	hud;
	
	/// <summary>
	/// The object awaiting the exchange dialog. ClearPendingObject forgets it and
	/// RemovePendingObject destroys it.
	/// </summary>
	private GameObject	pendingObject;
	/// <summary>
	/// Set from the exchange dialog's return value and reported as crystals spent when a purchase
	/// succeeds.
	/// </summary>
	private int spentCrystals;

	/// <summary>
	/// Only towers have a stone and wood cost, so other types always take the direct path to
	/// Buy_Internal.
	/// </summary>
	public void Buy(DefenseNode grid_node, int id, DefenseModel.NodeType type, GameObject content, int fence_type)
	{
		int costStone = 0; 
		int costWood = 0;

		if (type == DefenseModel.NodeType.tower)
		{
			costStone = PlayerTownStructure.GetTowerCostStone(id);
			costWood = PlayerTownStructure.GetTowerCostWood(id);
		}
		
		// Shortfalls are computed per resource. For example, a cost of 100 stone with 70 held
		// gives lack_stone 30. After the exchange, Buy_Internal is charged 100 - 30 = 70, the
		// amount actually in the bar.
		if (costStone > hud.stone.CurrentValue || costWood > hud.wood.CurrentValue) {
			int lack_stone = costStone > hud.stone.CurrentValue ? costStone - hud.stone.CurrentValue : 0;
			int lack_wood = costWood > hud.wood.CurrentValue ? costWood - hud.wood.CurrentValue : 0;
			
			pendingObject = content;
			
			spentCrystals = hud.showMeHow.SetBuyResources(
					0, 0,
					lack_wood, lack_stone,
					delegate {
						// A negative remainder means the crystals do not cover the exchange. Its
						// absolute value is passed on to the crystal-buy prompt.
						int remainder = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(0, 0, lack_wood, lack_stone);
						if (remainder >= 0) {
							Buy_Internal(grid_node, id, type, content, fence_type, costStone - lack_stone, costWood - lack_wood);
							
							var constructorHUD = FindObjectOfType<DefenseConstructorHUD> ();
							if(constructorHUD != null){
								FindObjectOfType<DefenseCommands>().ClearPendingObject();
							}
						} else {
							hud.showMeHow.SetBuyCrystals(-remainder);
						}
					}
				);
		}
		else
		{
			Buy_Internal(grid_node, id, type, content, fence_type, costStone, costWood);
		}
	}

	public void Sell(DefenseNode grid_node, DefenseModel.NodeType type)
	{
		// When the editor has unsaved changes, the flag is cleared and the current layout travels
		// with the command. changing_backup restores the flag if the command fails.
		DefenseNodeModel[] snapshot_backup = null;
		bool changing_backup = editor.changes_to_save;
		if (editor.changes_to_save) {
			editor.changes_to_save = false;
			snapshot_backup = editor.GetSnapshot().ToArray();
		}
		// Rows are doubled and odd rows shift x by one. For example, node (3,5) becomes x = 3*2 +
		// 1 = 7 and y = 10.
		int x = grid_node.x * 2 + grid_node.y % 2;
		int y = grid_node.y * 2;
		
		int spentStone = 0;
		int spentWood = 0;
		if (type == DefenseModel.NodeType.tower) {
			// Integer halving, so 25 becomes 12, matching the amount shown in the HUD
			// confirmation.
			spentStone = PlayerTownStructure.GetTowerCostStone(grid_node.object_id) / 2;
			spentWood = PlayerTownStructure.GetTowerCostWood(grid_node.object_id) / 2;
		}

		DefenseSellCommand command = new DefenseSellCommand (x, y, snapshot_backup); 
		command.Run(
			() => {
				grid_node.content.SetActive(false);
				
				if (null != DefenseNode.circle) {
            				DefenseNode.circle.gameObject.SetActive(false);
        			}

        			if (null != DefenseNode.button_go) {
            				DefenseNode.button_go.SetActive(false);
        			}        
				// For towers, the local step only hides the content and drops the node from the
				// snapshot before re-blocking. Destroying the content and clearing the node are
				// left to the success handler.
				if (type == DefenseModel.NodeType.tower) {
					editor.towers_count--;
					List<DefenseNodeModel> snapshot = editor.GetSnapshot();
					for (int i = 0; i < snapshot.Count; ++i) {
						DefenseNodeModel node = snapshot[i];
						int snapshot_y = node.y / 2;
						// Inverse of the mapping above: (7,10) gives y = 5 and x = (7 - 1) / 2 =
						// 3.
						int snapshot_x = (node.x - snapshot_y % 2) / 2;
						if (snapshot_x == grid_node.x && snapshot_y == grid_node.y) {
							snapshot.RemoveAt(i);
							break;
						}
					}
					grid_blocker.BlockForTowers(snapshot.ToArray());
					grid_blocker.Visualize();
					return true;
				} else if (type == DefenseModel.NodeType.barrier) {
					editor.barriers_count--;
				}
				// Barriers and other types are committed locally here: marked unsaved, destroyed,
				// cleared and fences rebuilt.
				editor.changes_to_save = true;
				UnityEngine.Object.Destroy(grid_node.content);
				DefenseEditor.SetNodeContent(grid_node, 0, DefenseModel.NodeType.none, null, -1);
				if (null != nodeOperationCallback) {
					nodeOperationCallback(grid_node);
				}
				editor.UpdateFences();
				return false;
			},
			result => {
				ProjectSettingsDbAnalytics.NewEvent_DefenseConstructor ("sell");
				editor.changes_to_save = false;
				if (grid_node.object_type == DefenseModel.NodeType.tower) {
					hud.stone.AnimateByValue(spentStone, 1.5f);
					hud.wood.AnimateByValue(spentWood, 1.5f);
					hud.ResourceCountUpdate (UserModel.Instance.wallet);
				}
				UnityEngine.Object.Destroy(grid_node.content);
				DefenseEditor.SetNodeContent(grid_node, 0, DefenseModel.NodeType.none, null, -1);
				if (null != nodeOperationCallback) {
					nodeOperationCallback(grid_node);
				}
			},
			error => {
				editor.changes_to_save = changing_backup;
				editor.towers_count++;
				if (null != DefenseNode.circle) {
            				DefenseNode.circle.gameObject.SetActive(false);
        			}

        			if (null != DefenseNode.button_go) {
            				DefenseNode.button_go.SetActive(false);
        			}        
				grid_node.content.SetActive(true);
				if (type == DefenseModel.NodeType.tower) {
					List<DefenseNodeModel> snapshot = editor.GetSnapshot();
					grid_blocker.BlockForTowers(snapshot.ToArray());
					grid_blocker.Visualize();
				}
			}
		);
	}

	/// <summary>
	/// Same backup and coordinate steps as Sell. The local step changes nothing and returns true
	/// only for towers.
	/// </summary>
	public void Repair(DefenseNode grid_node, DefenseModel.NodeType type)
	{
		DefenseNodeModel[] snapshot_backup = null;
		bool changing_backup = editor.changes_to_save;
		if (editor.changes_to_save) {
			editor.changes_to_save = false;
			snapshot_backup = editor.GetSnapshot().ToArray();
		}
		int x = grid_node.x * 2 + grid_node.y % 2;
		int y = grid_node.y * 2;
		
		DefenseRepairCommand command = new DefenseRepairCommand (x, y, snapshot_backup); 
		command.Run(
			() => {
				if (DefenseModel.NodeType.tower == type) {
					return true;
				}
				return false;
			},
			result => {
				ProjectSettingsDbAnalytics.NewEvent_DefenseConstructor ("repair");
				editor.changes_to_save = false;
			},
			error => {
				editor.changes_to_save = changing_backup;
			}
		);		
	}
	
	/// <summary>
	/// Forgets the object without destroying it, used once a purchase through the exchange has been
	/// placed.
	/// </summary>
	public void ClearPendingObject(){
	    if (pendingObject != null)
		{
			pendingObject = null;
		}
	}
	
	public void RemovePendingObject(){
	    if (pendingObject != null)
		{
			Destroy(pendingObject);
			pendingObject = null;
		}
	}

	/// <summary>
	/// Sends the whole current layout with no callbacks and no backup handling.
	/// </summary>
	public void Sync()
	{
		List<DefenseNodeModel> snapshot = editor.GetSnapshot ();
		DefenseSyncCommand sync = new DefenseSyncCommand (snapshot.ToArray ());
		sync.Run ();
	}

	/// <summary>
	/// hud comes from a static scene reference rather than a search, and Buy depends on it being
	/// set.
	/// </summary>
	void  Awake()
	{
		editor 		= FindObjectOfType<DefenseEditor>();
		grid 		= FindObjectOfType<DefenseGrid>();
		grid_blocker 	= FindObjectOfType<DefenseGridBlocker>();
		hud 		= DefenseSceneReferences.thisStatic.defenseHUD;
	} 	
	
	/// <summary>
	/// spentStone and spentWood are what is actually deducted. After an exchange, these are the
	/// parts of the cost that were covered by existing resources.
	/// </summary>
	void Buy_Internal(DefenseNode grid_node, int id, DefenseModel.NodeType type, GameObject content, int fence_type, int spentStone, int spentWood)
	{
		DefenseNodeModel[] snapshot_backup = null;
		bool changing_backup = editor.changes_to_save;
		
		if (editor.changes_to_save) {
			editor.changes_to_save = false;
			snapshot_backup = editor.GetSnapshot().ToArray();
		}
		
		int x = grid_node.x * 2 + grid_node.y % 2;
		int y = grid_node.y * 2;

		DefenseBuyCommand command = new DefenseBuyCommand (id, x, y, snapshot_backup); 
		command.Run(
			() => {
				// Blocking for barriers needs drag_block_for_barriers set, so it is forced on for
				// the computation and then put back.
				if (!DefenseGridBlocker.drag_block_for_barriers && type == DefenseModel.NodeType.barrier)
				{
					bool backup = DefenseGridBlocker.drag_block_for_barriers;
					DefenseGridBlocker.drag_block_for_barriers = true;
					List<DefenseNodeModel> snapshot = editor.GetSnapshot();
					grid_blocker.BlockForBarriers(snapshot.ToArray());
					DefenseGridBlocker.drag_block_for_barriers = backup;
				}
				// A blocked target discards the object and restores the flag. For barriers, tower
				// blocking is also recomputed before the listener is told.
				if (grid_node.block) {
					Destroy(content);
					editor.changes_to_save = changing_backup;
					if (null != editor.cantBuildThereCallback) {
						if (type == DefenseModel.NodeType.barrier) {
							List<DefenseNodeModel> snapshot = editor.GetSnapshot();
							grid_blocker.BlockForTowers (snapshot.ToArray ());
						}
						editor.cantBuildThereCallback (type, grid_node, DefenseEditor.BuildRestrictionReason.TargetNodeIsBlocked);
					}
					return false;
				}
	
				// Caps are checked before the node content is set, so a rejected build leaves the
				// counters unchanged.
				if (type == DefenseModel.NodeType.tower) { 		
					if (editor.towers_count >= editor.towers_max_count) {
						editor.changes_to_save = changing_backup;
						if (null != editor.cantBuildThereCallback) {
							editor.cantBuildThereCallback (type, grid_node, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
						}
						return false;
					}
				} else if (type == DefenseModel.NodeType.barrier) {
					if (editor.barriers_count >= editor.barriers_max_count) {
						editor.changes_to_save = changing_backup;
						if (null != editor.cantBuildThereCallback) {
							editor.cantBuildThereCallback (type, grid_node, DefenseEditor.BuildRestrictionReason.MaximumIsReached);
						}
						return false;
					}
				}
				
				// Towers deduct resources in an animation, count up and re-block, then return
				// true. Barriers count up, notify at once, and share the local commit below.
				DefenseEditor.SetNodeContent(grid_node, id, type, content, fence_type);
				if (type == DefenseModel.NodeType.tower) { 
					
					hud.stone.AnimateByValue(-spentStone, 1.5f);
					hud.wood.AnimateByValue(-spentWood, 1.5f);
	
					editor.towers_count++;
				
					List<DefenseNodeModel> snapshot = editor.GetSnapshot();
					
					grid_blocker.BlockForTowers (snapshot.ToArray ());
					grid_blocker.Visualize ();
					return true;
				} else if (type == DefenseModel.NodeType.barrier) {
					editor.barriers_count++;
					if (null != nodeOperationCallback) {
						nodeOperationCallback (grid_node);
					}
				}
				content.SetActive(true);
				editor.changes_to_save = true;
				editor.UpdateFences();
				return false;
			},
			result => {
				ProjectSettingsDbAnalytics.NewEvent_DefenseConstructor ("buy");
				editor.changes_to_save = false;
				
				// Only non-zero amounts are added, so a free barrier reports an empty resource
				// set.
				Dictionary<string, int> resources = new Dictionary<string, int>();
				if (spentStone > 0) {
					resources.Add("stone", spentStone);
				}
				if (spentWood > 0) {
					resources.Add("wood", spentWood);
				}
				if (spentCrystals > 0) {
					resources.Add("crystals", spentCrystals);
				}
				DevToDev.DevToDevSDK.InAppPurchase("buy", "tower", 1, resources);
				
				content.SetActive(true);
				DefenseNode.Encircle(content.transform, id, type);
				if (null != nodeOperationCallback) {
					nodeOperationCallback (grid_node);
				}
				hud.ResourceCountUpdate (UserModel.Instance.wallet);
			},
			error => {
				editor.changes_to_save = changing_backup;
				editor.towers_count--;
				Destroy(content);
				DefenseEditor.SetNodeContent(grid_node, 0, DefenseModel.NodeType.none, null, -1);
				List<DefenseNodeModel> snapshot = editor.GetSnapshot();
				grid_blocker.BlockForTowers(snapshot.ToArray());
				grid_blocker.Visualize();
				if (null != nodeOperationCallback) {
					nodeOperationCallback (null);
				}
				
				Debug.LogWarning(JsonWriter.Serialize (error));
				
				hud.stone.FinishAnimation ();
				hud.wood.FinishAnimation ();
				hud.ResourceCountUpdate (UserModel.Instance.wallet);
			}
		);
	}
} 

} // namespace DefenseContructor
