/*
 * Runs a touch-driven editor for placing towers and barriers on a 46-by-5 grid of DefenseNode
 * objects. It loads the saved layout from UserModel and sends moves and purchases through
 * DefenseCommands. Input runs through a state machine: SetState unsubscribes the gesture handlers
 * of the state being left and subscribes those of the new one, and the handlers call SetState to
 * move from touch to select, drag and drop. During a drag the item's data sits in the drag_ fields
 * while its node stays empty. After each layout change UpdateFences rebuilds the barrier visuals,
 * and GetSnapshot converts the grid to model coordinates for the grid blocker.
 */
using System.Collections.Generic;
using battle;
using models.content.building;
using models.user;
using models.user.defense;
using models.user.building;
using Rendering;
using UnityEngine;

namespace DefenseContructor
{
    public class DefenseEditor : MonoBehaviour
    {
        /// <summary>
        /// Set only when a dragged item already on the grid is dropped on a new node; OnDisable
        /// calls commands.Sync when it is true.
        /// </summary>
        [System.NonSerialized] public bool changes_to_save = false;

        /// <summary>
        /// True when the dragged content is a purchase, so a successful drop goes to commands.Buy
        /// and a failed one destroys the content instead of returning it.
        /// </summary>
        [System.NonSerialized] public bool drag_buy = false;
        /// <summary>
        /// drag_id through drag_fence_type describe the item being dragged; outside WaitDrop they
        /// hold the reset values 0, none, null and -1 that SetState writes.
        /// </summary>
        [System.NonSerialized] public int drag_id = 0;
        [System.NonSerialized] public DefenseModel.NodeType drag_type = DefenseModel.NodeType.none;
        [System.NonSerialized] public GameObject drag_content = null;
        /// <summary>
        /// Grid coordinates of the node the dragged item came from, used to put it back when a drop
        /// fails; -1 when no item is being dragged.
        /// </summary>
        [System.NonSerialized] public int drag_x = -1;
        [System.NonSerialized] public int drag_y = -1;
        [System.NonSerialized] public int drag_fence_type = -1;

        /// <summary>
        /// The highlighted node, or null; SelectNode is the only place that changes it, apart from
        /// being cleared when a drag takes content off the node.
        /// </summary>
        [System.NonSerialized] public DefenseNode selected_node = null;

        /// <summary>
        /// Counted only while Load places saved objects, so each count reflects the loaded layout
        /// and is capped by the matching max count.
        /// </summary>
        [System.NonSerialized] public int towers_count = 0;
        [System.NonSerialized] public int barriers_count = 0;

        /// <summary>
        /// Both limits are read in Awake from the grade data of the user's building with id 11; a
        /// missing value becomes 0.
        /// </summary>
        [System.NonSerialized] public int towers_max_count = 0;
        [System.NonSerialized] public int barriers_max_count = 0;

        public enum BuildRestrictionReason
        {
            None,
            MaximumIsReached,
            TargetNodeIsBlocked
        }

        /// <summary>
        /// Raised at the end of a drop that found no valid target; this class passes only
        /// TargetNodeIsBlocked as the reason.
        /// </summary>
        public delegate void DefenseNodeDelegate(DefenseModel.NodeType type, DefenseNode node, BuildRestrictionReason reason);
        public DefenseNodeDelegate cantBuildThereCallback = null;

        public delegate void SelectNodeDelegate(DefenseNode node);
        public delegate void SellNodeDelegate(DefenseNode node);

        /// <summary>
        /// Called with the new selection, or with null when a selection attempt is cleared without
        /// picking a node.
        /// </summary>
        public event SelectNodeDelegate selectNodeCallback = null;
        public event SellNodeDelegate sellNodeCallback = null;

        /// <summary>
        /// Only SetState writes this field, so the set of subscribed gesture handlers always
        /// matches it.
        /// </summary>
        private State state = State.None;
        public enum State
        {
            None,
            /// <summary>
            /// WaitTouch waits for a finger down, WaitSelect decides between tap, hold and drag on
            /// a touched node, WaitSelectInterrupted waits out a drag that began on a filled node,
            /// WaitDrag waits for the drag to start on the selected node, and WaitDrop follows the
            /// dragged content.
            /// </summary>
            WaitTouch,
            WaitSelect,
            WaitSelectInterrupted,
            WaitDrag,
            WaitDrop
        }
        /// <summary>
        /// True while a touch sequence is in progress, that is in any state other than idle or
        /// waiting for a new touch.
        /// </summary>
        public bool Busy { get { return state != State.None && state != State.WaitTouch; } }

        private DefenseGrid grid = null;
        private DefenseGridBlocker grid_blocker = null;
        private DefenseTutorial defenseTutorial = null;
        private DefenseConstructorHUD defenseHUD = null;
        private DefenseCamera defense_camera = null;

        /// <summary>
        /// Static, so the connector fences built by UpdateFences are shared by all editors; each
        /// UpdateFences call destroys the previous set before building new ones.
        /// </summary>
        private static GameObject[] mid_fences = null;

        /// <summary>
        /// Loaded in Awake and read by the static CreateFense and CreateContent, so those factories
        /// need Awake to have run first.
        /// </summary>
        private static GameObject fence_single_prefab;
        private static GameObject fence_mid_prefab;
        private static GameObject fence_end_prefab;
        private static GameObject banner_prefab;

        private DefenseCommands commands;

        /// <summary>
        /// Leaves the current state first and then enters the new one; asking for the current state
        /// returns at once, so no handler is ever subscribed twice.
        /// </summary>
        public void SetState(State other_state)
        {
            if (other_state == state) return;

            // Removing a handler that is not subscribed has no effect in C#, so the unsubscribe
            // blocks below are harmless even when some handlers were never added.
            FingerDownDetector fall_down = GesturesListeners.thisStatic.fingerDownDetector;
            FingerUpDetector fall_up = GesturesListeners.thisStatic.fingerUpDetector;
            DragRecognizer dragR = GesturesListeners.thisStatic.dragRecognizer;
            FingerMotionDetector fall_motion = GesturesListeners.thisStatic.fingerMotionDetector;
            TapRecognizer tapR = GesturesListeners.thisStatic.tapRecognizer;
            if (state == State.WaitTouch)
            {
                fall_down.OnFingerDown -= DownHandler;
                fall_up.OnFingerUp -= ButtonUpHandler;
                tapR.OnGesture -= ButtonTapHandler;
            }
            else if (state == State.WaitSelect)
            {
                fall_motion.OnFingerStationary -= HoldSelectionHandler;
                tapR.OnGesture -= TapSelectionHandler;
                dragR.OnGesture -= InterruptWaitSelectHandler;
            }
            else if (state == State.WaitSelectInterrupted)
            {
                dragR.OnGesture -= InterruptWaitSelectHandler;
            }
            else if (state == State.WaitDrag)
            {
                dragR.OnGesture -= DragContentHandler;
                fall_up.OnFingerUp -= InterruptWaitDragHandler;
            }
            else if (state == State.WaitDrop)
            {
                // Leaving WaitDrop stops the edge scrolling, gives input back to the camera and
                // resets drag_content's rotation before the drag fields are cleared, so whoever
                // takes the content (node, Buy or Destroy) must already hold its reference.
                dragR.OnGesture -= DragContentHandler;

                defense_camera = GameObject.FindObjectOfType<DefenseCamera>();
                defense_camera.input_enabled = true;
                fall_motion.OnFingerStationary -= AtSidesHandler;
                fall_motion.OnFingerMove -= AtSidesHandler;
                // drag_content must be non-null here, because TweenRotation.Begin is called on it
                // before the field is cleared.
                TweenRotation.Begin(drag_content, 0.07f, Quaternion.identity);
                drag_buy = false;
                drag_x = -1;
                drag_y = -1;
                drag_id = 0;
                drag_type = DefenseModel.NodeType.none;
                drag_content = null;
                drag_fence_type = -1;
            }
            state = other_state;
            // None is the full teardown used by Load and OnDisable: every handler of every state
            // is unsubscribed, the drag fields are reset and the selection is cleared.
            if (other_state == State.None)
            {
                fall_down.OnFingerDown -= DownHandler;
                fall_up.OnFingerUp -= ButtonUpHandler;
                tapR.OnGesture -= ButtonTapHandler;

                fall_motion.OnFingerStationary -= HoldSelectionHandler;
                tapR.OnGesture -= TapSelectionHandler;
                dragR.OnGesture -= InterruptWaitSelectHandler;

                dragR.OnGesture -= DragContentHandler;
                fall_up.OnFingerUp -= InterruptWaitDragHandler;

                defense_camera = GameObject.FindObjectOfType<DefenseCamera>();
                defense_camera.input_enabled = true;
                fall_motion.OnFingerStationary -= AtSidesHandler;
                fall_motion.OnFingerMove -= AtSidesHandler;

                drag_buy = false;
                drag_x = -1;
                drag_y = -1;
                drag_id = 0;
                drag_type = DefenseModel.NodeType.none;
                drag_content = null;
                drag_fence_type = -1;

                SelectNode(null);
            }
            else if (other_state == State.WaitTouch)
            {
                fall_down.OnFingerDown += DownHandler;
                fall_up.OnFingerUp += ButtonUpHandler;
                tapR.OnGesture += ButtonTapHandler;

                // Rebuilds the blocked cells for tower placement from the current layout and shows
                // them, so the grid marks are up to date whenever input waits for a new touch.
                var barrier_count = GetSnapshot();
                grid_blocker.BlockForTowers(barrier_count.ToArray());
                grid_blocker.Visualize();

                // When a node stays selected, such as after a tap, its highlight is restored and
                // any spin its content picked up in WaitDrag is reset.
                if (null != selected_node)
                {
                    selected_node.hexagon_sprite_renderer.sprite = grid.hexagon_selection_sprite;
                    selected_node.Animate();

                    if (null != selected_node.content)
                    {
                        TweenRotation.Begin(selected_node.content, 0.07f, Quaternion.identity);
                    }
                }
            }
            else if (other_state == State.WaitSelect)
            {
                fall_motion.OnFingerStationary += HoldSelectionHandler;
                tapR.OnGesture += TapSelectionHandler;
                dragR.OnGesture += InterruptWaitSelectHandler;
            }
            else if (other_state == State.WaitSelectInterrupted)
            {
                dragR.OnGesture += InterruptWaitSelectHandler;
            }
            else if (other_state == State.WaitDrag)
            {
                dragR.OnGesture += DragContentHandler;
                fall_up.OnFingerUp += InterruptWaitDragHandler;

                // Spins the selected content once around the vertical axis over 30 seconds,
                // looping, as a cue that it can be dragged.
                if (null != selected_node && null != selected_node.content)
                {
                    var itween_rotor = TweenRotation.Begin(selected_node.content, 30f, Quaternion.identity);
                    itween_rotor.to = new Vector3(0f, 360f, 0f);
                    itween_rotor.style = UITweener.Style.Loop;

                    // Removes the selected node's own entry from the snapshot so its cell is not
                    // marked blocked for itself. The reverse of GetSnapshot's mapping: model (41,
                    // 6) gives y = 3 and x = (41 - 1) / 2 = 20.
                    var blockers_snapshot = GetSnapshot();
                    for (var i = 0; i < blockers_snapshot.Count; i++)
                    {
                        var blocker = blockers_snapshot[i];
                        
                        var y = blocker.y / 2;
                        var x = (blocker.x - (y % 2)) / 2;

                        if (x == selected_node.x && y == selected_node.y)
                        {
                            blockers_snapshot.RemoveAt(i);
                            break;
                        }
                    }

                    // The blocked cells depend on the kind of object being moved, so towers and
                    // barriers use different blocker rules.
                    if (selected_node.object_type == DefenseModel.NodeType.tower)
                    {
                        grid_blocker.BlockForTowers(blockers_snapshot.ToArray());
                    }
                    else if (selected_node.object_type == DefenseModel.NodeType.barrier)
                    {
                        grid_blocker.BlockForBarriers(blockers_snapshot.ToArray());
                    }

                    grid_blocker.Visualize();
                }
            }
            else if (other_state == State.WaitDrop)
            {
                // When dragging from the grid, the content moves off the node into the drag fields
                // and the node is left empty. When no node is selected, the drag fields must
                // already be filled, for example by a buy flow.
                if (null != selected_node)
                {
                    // A barrier that was shown as an end piece is swapped back to a single fence
                    // before it is dragged, because it is leaving its group.
                    if (selected_node.object_type == DefenseModel.NodeType.barrier && selected_node.fence_type != 0)
                    {
                        Destroy(selected_node.content);
                        selected_node.content = CreateFense(0);
                        selected_node.fence_type = 0;
                        selected_node.ContentToNode();
                    }

                    drag_buy = false;
                    drag_x = selected_node.x;
                    drag_y = selected_node.y;
                    drag_id = selected_node.object_id;
                    drag_type = selected_node.object_type;
                    drag_content = selected_node.content;
                    drag_fence_type = selected_node.fence_type;

                    selected_node.object_id = 0;
                    selected_node.object_type = DefenseModel.NodeType.none;
                    selected_node.content = null;

                    SelectNode(null);
                }

                // Both paths reach this line, so drag_content must be non-null.
                DefenseNode.Encircle(drag_content.transform, drag_id, drag_type);

                dragR.OnGesture += DragContentHandler;

                defense_camera = GameObject.FindObjectOfType<DefenseCamera>();
                // Turns off camera input while dropping so the finger moves the content, not the
                // view; AtSidesHandler scrolls the camera instead when the finger nears a screen
                // edge.
                defense_camera.input_enabled = false;
                fall_motion.OnFingerStationary += AtSidesHandler;
                fall_motion.OnFingerMove += AtSidesHandler;
            }
        }

        /// <summary>
        /// Builds an empty parent holding one fence piece: 0 gives the single prefab, 1 the mid
        /// prefab and 2 the end prefab. Any other value returns the parent with no child.
        /// </summary>
        public static GameObject CreateFense(int type)
        {
            var content_parent = new GameObject("Content parent");
            if (type == 0)
            {
                var fence = Instantiate(fence_single_prefab) as GameObject;
                fence.transform.parent = content_parent.transform;
                fence.transform.ResetLocalTransform();
            }
            else if (type == 1)
            {
                var fence = Instantiate(fence_mid_prefab) as GameObject;
                fence.transform.parent = content_parent.transform;
                fence.transform.ResetLocalTransform();
            }
            else if (type == 2)
            {
                var fence = Instantiate(fence_end_prefab) as GameObject;
                fence.transform.parent = content_parent.transform;
                fence.transform.ResetLocalTransform();
            }

            return content_parent;
        }

        /// <summary>
        /// Wraps a new model in a "Content parent" object so nodes can move and destroy it as one
        /// unit. Returns null for none, and an empty parent for any type not handled below.
        /// </summary>
        public static GameObject CreateContent(DefenseModel.NodeType type, int id)
        {
            if (type == DefenseModel.NodeType.none)
                return null;
            var content_parent = new GameObject("Content parent");
            if (type == DefenseModel.NodeType.tower) 
            {
                // The tower's unit is turned to face Vector3.left; when UnitSettingsEffects gives
                // a rotation anchor, only that anchor is turned.
                var content = UnitSpawner.InstantiateUnit(id);
                content.transform.parent = content_parent.transform;
                content.transform.ResetLocalTransform();
                
                var settings_effects = content.GetComponent<UnitSettingsEffects>();
                if (null == settings_effects || null == settings_effects.rotationAnchor)
                {
                    content.transform.rotation = Quaternion.LookRotation(Vector3.left);
                }
                else
                {
                    settings_effects.rotationAnchor.rotation = Quaternion.LookRotation(Vector3.left);
                }
            }
            else if (type == DefenseModel.NodeType.barrier) 
            {
                var fence = Instantiate(fence_single_prefab) as GameObject;
                fence.transform.parent = content_parent.transform;
                fence.transform.ResetLocalTransform();
            }
            else if (type == DefenseModel.NodeType.nexus) 
            {
                var banner = Instantiate(banner_prefab) as GameObject;
                banner.transform.parent = content_parent.transform;
                banner.transform.ResetLocalTransform();
                banner.transform.localRotation = Quaternion.LookRotation(Vector3.right);

                // Nexus content is moved onto the "cam2" layer, recursively.
                content_parent.transform.SetLayerRecursively(LayerMask.NameToLayer("cam2"));
            }

            return content_parent;
        }

        /// <summary>
        /// Returns every node holding a tower or barrier, in grid order, in the model coordinate
        /// form the grid blocker and saved layout use. CleanupBroken runs first so stale nodes are
        /// not reported. The nexus and empty nodes are left out.
        /// </summary>
        public List<DefenseNodeModel> GetSnapshot()
        {
            CleanupBroken();
            var result = new List<DefenseNodeModel>();
            foreach (var node in grid.nodes)
            {
                if (node.object_type == DefenseModel.NodeType.none)
                    continue;

                if (node.object_type == DefenseModel.NodeType.nexus)
                    continue;

                // Model coordinates double the row and interleave columns by row parity: x = 2·x +
                // y % 2 and y = 2·y. Node (20, 3) becomes (41, 6), and Load and SetState reverse
                // it.
                var invalid_y = node.y;
                var invalid_x = node.x * 2 + invalid_y % 2;
                var snapshot = new DefenseNodeModel { x = invalid_x, y = invalid_y * 2, object_id = node.object_id, object_type = (int)node.object_type };
                
                result.Add(snapshot);
            }
            return result;
        }

        /// <summary>
        /// Casts only against the grid's own collider, up to 100 units away. A miss returns a
        /// default hit whose transform is null, which GetNodeByRaycast treats as no node.
        /// </summary>
        public RaycastHit GetRaycast(Vector2 position)
        {
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(position);
            RaycastHit hit;
            grid.cachedCollider.Raycast(ray, out hit, 100f);
            return hit;
        }

        /// <summary>
        /// Maps a hit point to a node: the row is z·√1.25 / 3.6, and odd rows are shifted by 1.8 on
        /// x before dividing by the 3.6 column pitch. For example z = 7.2 gives row 2, and x = 36
        /// from the grid origin gives column 10 and index 2·46 + 10 = 102.
        /// </summary>
        public DefenseNode GetNodeByRaycast(RaycastHit hit)
        {
            DefenseNode raycast_node = null;
            if (null != hit.transform)
            {
                var tmp_y = Mathf.RoundToInt((1f * hit.point.z) * Mathf.Sqrt(1.25f) / 3.6f);
                // Clamping means a hit beyond the grid's edge still returns the nearest border
                // node instead of failing.
                tmp_y = Mathf.Clamp(tmp_y, 0, 4);
                var tmp_x = Mathf.RoundToInt((hit.point.x - ((tmp_y % 2) * 1.8f) - grid.transform.position.x) / 3.6f);
                tmp_x = Mathf.Clamp(tmp_x, 0, 45);
                raycast_node = grid.nodes[tmp_y * 46 + tmp_x];
            }
            return raycast_node;
        }

        /// <summary>
        /// Returns null when the screen point does not hit the grid collider.
        /// </summary>
        public DefenseNode GetNodeByScreenPosition(Vector2 position)
        {
            RaycastHit hit = GetRaycast(position);
            var result = GetNodeByRaycast(hit);
            return result;
        }

        /// <summary>
        /// Clamps out-of-range input onto the edge: (50, -1) gives node (45, 0), index 45.
        /// </summary>
        public DefenseNode GetNodeByRectGridPosition(int x, int y)
        {
            var clamped_x = Mathf.Clamp(x, 0, 45);
            var clamped_y = Mathf.Clamp(y, 0, 4);
            var result = grid.nodes[clamped_y * 46 + clamped_x];
            return result;
        }

        /// <summary>
        /// Always clears the old selection first, then selects raycast_node if the tutorial allows
        /// it. Passing null only deselects, and the callback then gets null.
        /// </summary>
        public void SelectNode(DefenseNode raycast_node)
        {
            if (null != selected_node)
            {
                if (null != selected_node.content)
                {
                    TweenRotation.Begin(selected_node.content, 0.07f, Quaternion.identity);
                }
                TweenScale.Begin(selected_node.gameObject, 0.07f, Vector3.one);

                if (null != DefenseNode.circle) DefenseNode.circle.gameObject.SetActive(false);
                if (null != DefenseNode.button_go) DefenseNode.button_go.SetActive(false);
                selected_node.hexagon_sprite_renderer.sprite = grid.hexagon_sprite;
                selected_node = null;
            }

            if (raycast_node != null)
            {
                // While the tutorial object is active, only its marked cell can be selected, and
                // the mark is cleared once it is. With no marked cell, isCellBlock stops selection
                // entirely. In both blocked cases the method returns without calling
                // selectNodeCallback.
                if (defenseTutorial != null && defenseTutorial.gameObject.activeSelf)
                {
                    if (TutorialActions.cellToSelect != Vector2.zero)
                    {
                        if (raycast_node.x != TutorialActions.cellToSelect.x || raycast_node.y != TutorialActions.cellToSelect.y)
                        {
                            return;
                        }
                        TutorialActions.DefenseTutorial_ClearMarkCell();
                    }
                    else if (TutorialActions.isCellBlock)
                    {
                        return;
                    }
                }

                selected_node = raycast_node;
                selected_node.hexagon_sprite_renderer.sprite = grid.hexagon_selection_sprite;
                selected_node.Animate();

                if (selectNodeCallback != null)
                {
                    selectNodeCallback(selected_node);
                }
            }
            else if (selectNodeCallback != null)
            {
                selectNodeCallback(null);
            }
        }

        /// <summary>
        /// Looks up the node at grid position (x, y) without clamping, then applies the static
        /// overload.
        /// </summary>
        public void SetNodeContent(int x, int y, int id, DefenseModel.NodeType type, GameObject content, int fence_type)
        {
            var grid_node = grid.nodes[y * 46 + x];
            SetNodeContent(grid_node, id, type, content, fence_type);
        }

        private static UIButton destroy_button = null;
        /// <summary>
        /// Writes the item data to the node. If id is 0, the type is none or content is null, the
        /// node is reset to empty with fence_type -1 and the pending destroy button press is
        /// dropped. Otherwise ContentToNode is called on the node.
        /// </summary>
        public static void SetNodeContent(DefenseNode grid_node, int id, DefenseModel.NodeType type, GameObject content, int fence_type)
        {
            grid_node.object_id = id;
            grid_node.object_type = type;
            grid_node.content = content;
            grid_node.fence_type = fence_type;
            
            if (grid_node.object_id == 0 || grid_node.object_type == DefenseModel.NodeType.none || null == grid_node.content)
            {
                grid_node.object_id = 0;
                grid_node.object_type = DefenseModel.NodeType.none;
                grid_node.content = null;
                grid_node.fence_type = -1;
                destroy_button = null;
            }
            else
            {
                grid_node.ContentToNode();
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from UserModel: it drops all input, wipes the nodes, places each
        /// saved object, then cleans up, rebuilds the fences and waits for touch again.
        /// </summary>
        public void Load()
        {
            SetState(State.None);

            if (null != DefenseNode.circle) DefenseNode.circle.gameObject.SetActive(false);
            if (null != DefenseNode.button_go) DefenseNode.button_go.SetActive(false);

            WipeGrid();

            barriers_count = 0;
            towers_count = 0;

            if (null != UserModel.Instance.defense2.objects)
            {
                foreach (var thing in UserModel.Instance.defense2.objects)
                {
                    // Converts saved model coordinates back to grid coordinates; objects in
                    // columns outside 13 to 39 are skipped, matching the range CleanupBroken
                    // keeps.
                    var y = thing.y / 2;
                    var x = (thing.x - (y % 2)) / 2;

                    if (x < 13)
                        continue;

                    if (x >= 40)
                        continue;

                    // Objects over the limit are skipped in list order, so with a barrier limit of
                    // 3 the fourth and later saved barriers are not loaded.
                    if (thing.object_type == (int)DefenseModel.NodeType.barrier)
                    {
                    	if (barriers_count >= barriers_max_count)
                        	continue;
                    	barriers_count++;
                    }
                    else if (thing.object_type == (int)DefenseModel.NodeType.tower) 
                    {
                    	if (towers_count >= towers_max_count)
                        	continue;
                    	towers_count++;
                    }

                    var content = CreateContent((DefenseModel.NodeType)thing.object_type, thing.object_id);
                    // Barriers start as single fences (type 0) and everything else gets -1;
                    // UpdateFences then sets the final fence pieces.
                    SetNodeContent(grid.nodes[y * 46 + x], thing.object_id, (DefenseModel.NodeType)thing.object_type, content, (thing.object_type == (int)DefenseModel.NodeType.barrier) ? 0 : -1);
                }
            }

            CleanupBroken();

            UpdateFences();

            SetState(State.WaitTouch);
        }

        /// <summary>
        /// Regroups all barriers into connected fence lines and rebuilds their visuals. Groups of
        /// three or more nodes get a connector at every neighbouring pair and end pieces on their
        /// nodes. Lone barriers and pairs stay single fences.
        /// </summary>
        public void UpdateFences()
        {
            if (null != mid_fences)
            {
                foreach (var mid_fence in mid_fences)
                {
                    Destroy(mid_fence.gameObject);
                }
                mid_fences = null;
            }

            var pairs = new List<DefenseNodePair>();
            // Collects every ordered pair of neighbouring barriers, using
            // BattleEngine.obstacle_shifts for the row's parity and skipping neighbours off the
            // 46-by-5 grid.
            for (int y = 0; y < 5; ++y)
            {
                var shifts = BattleEngine.obstacle_shifts[y % 2];

                for (int x = 0; x < 46; ++x)
                {
                    var self_node = grid.nodes[y * 46 + x];
                    if (self_node.object_type != DefenseModel.NodeType.barrier)
                        continue;

                    foreach (var shift in shifts)
                    {
                        var neighbour_x = x + shift[0];
                        var neighbour_y = y + shift[1];

                        if (neighbour_x < 0 || neighbour_x >= 46 || neighbour_y < 0 || neighbour_y >= 5)
                            continue;

                        var neighbour_node = grid.nodes[neighbour_y * 46 + neighbour_x];
                        if (neighbour_node.object_type != DefenseModel.NodeType.barrier)
                            continue;

                        pairs.Add(new DefenseNodePair { a = self_node, b = neighbour_node });
                    }
                }
            }

            var real_pairs = new HashSet<DefenseNodePair>();
            var extracted_nodes = new HashSet<DefenseNode>();
            // Flood-fills one group at a time: it takes any remaining pair, then keeps absorbing
            // remaining pairs that touch the group until a full pass absorbs none.
            while (pairs.Count > 0)
            {
                var current_pair = pairs[0];
                pairs.Remove(current_pair);

                var fence_pairs = new List<DefenseNodePair>();
                fence_pairs.Add(current_pair);

                var pack = new HashSet<DefenseNode>();
                pack.Add(current_pair.a);
                pack.Add(current_pair.b);

                while (true)
                {
                    var operations_count = 0;
                    // The index only advances when the pair at i stays, because removing a pair
                    // shifts the next one into slot i.
                    for (var i = 0; i < pairs.Count; )
                    {
                        var pair = pairs[i];

                        if (pack.Contains(pair.a))
                        {
                            pack.Add(pair.b);
                            fence_pairs.Add(pair);
                            pairs.Remove(pair);
                            operations_count++;
                        }
                        else if (pack.Contains(pair.b))
                        {
                            pack.Add(pair.a);
                            fence_pairs.Add(pair);
                            pairs.Remove(pair);
                            operations_count++;
                        }
                        else
                        {
                            i++;
                        }
                    }

                    if (operations_count == 0)
                        break;
                }

                // A group of only two barriers is dropped here, so two adjacent barriers get no
                // connector and keep single fences.
                if (pack.Count >= 3)
                {
                    foreach (var fence_pair in fence_pairs)
                    {
                        real_pairs.Add(fence_pair);
                    }

                    foreach (var extracted_node in pack)
                    {
                        extracted_nodes.Add(extracted_node);
                    }
                }
            }

            var mid_fences_list = new List<GameObject>();
            // Each kept pair gets a mid piece halfway between the two contents, turned to
            // -atan2(dz, dx) degrees about the up axis; with b at +3.6 on x from a the angle is 0.
            foreach (var real_pair in real_pairs)
            {
                Vector3 position_a = real_pair.a.content.transform.position;
                Vector3 position_b = real_pair.b.content.transform.position;

                var middle_fence = DefenseEditor.CreateFense(1);
                middle_fence.transform.position = (position_a + position_b) / 2;

                float dx = position_b.x - position_a.x;
                float dz = position_b.z - position_a.z;
                float angle = -Mathf.Atan2(dz, dx) * 180 / Mathf.PI;
                middle_fence.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);

                mid_fences_list.Add(middle_fence);
            }

            mid_fences = mid_fences_list.ToArray();

            // Barriers that are not part of any kept group are listed first and reset to single
            // fences below.
            var end_snapshot = new List<DefenseNode>();
            foreach (var grid_node in grid.nodes)
            {
                if (grid_node.object_type != DefenseModel.NodeType.barrier)
                    continue;

                if (extracted_nodes.Contains(grid_node))
                    continue;

                end_snapshot.Add(grid_node);
            }

            foreach (var grid_node in extracted_nodes)
            {
                // Nodes in a group get the end prefab (type 2), and their content is rebuilt only
                // when the type changes.
                if (grid_node.fence_type != 2)
                {
                    Destroy(grid_node.content);
                    grid_node.content = CreateFense(2);
                    grid_node.fence_type = 2;
                    grid_node.ContentToNode();
                }
            }

            foreach (var grid_node in end_snapshot)
            {
                if (grid_node.fence_type != 0)
                {
                    Destroy(grid_node.content);
                    grid_node.content = CreateFense(0);
                    grid_node.fence_type = 0;
                    grid_node.ContentToNode();
                }
            }
        }

        /// <summary>
        /// Used as a HashSet key with default struct equality, so (a, b) and (b, a) count as two
        /// different pairs.
        /// </summary>
        private struct DefenseNodePair
        {
            public DefenseNode a;
            public DefenseNode b;
        }

        /// <summary>
        /// Resets nodes with missing id, type or content, and any node outside columns 13 to 39,
        /// destroying their content. Index 96 is node (4, 2), where WipeGrid puts the nexus, so it
        /// is skipped. fence_type is not changed.
        /// </summary>
        private void CleanupBroken()
        {
            for (var i = 0; i < grid.nodes.Length; i++)
            {
                var node = grid.nodes[i];
                if (node.object_id == 0 || node.object_type == DefenseModel.NodeType.none || null == node.content || node.x < 13 || node.x >= 40)
                {
                    if (i == 96) // don't touch nexus!
                        continue;
                    node.object_id = 0;
                    node.object_type = DefenseModel.NodeType.none;
                    if (null != node.content)
                    {
                        Destroy(node.content);
                        node.content = null;
                    }
                }
            }

            // When the selected node has lost its content, its range circle and button are hidden.
            if (null != selected_node && null == selected_node.content)
            {
                if (null != DefenseNode.circle) DefenseNode.circle.gameObject.SetActive(false);
                if (null != DefenseNode.button_go) DefenseNode.button_go.SetActive(false);
            }
        }

        /// <summary>
        /// The loop clears every node, nexus included, so the check below always passes and the
        /// nexus is recreated at (4, 2), index 2·46 + 4 = 96, on each call.
        /// </summary>
        private void WipeGrid()
        {
            foreach (var node in grid.nodes)
            {
                node.object_id = 0;
                node.object_type = DefenseModel.NodeType.none;
                if (null != node.content)
                {
                    Destroy(node.content);
                    node.content = null;
                }
            }

            var nexus_node = grid.nodes[96];
            if (nexus_node.object_type == DefenseModel.NodeType.none)
            {
                SetNodeContent(4, 2, 1, DefenseModel.NodeType.nexus, CreateContent(DefenseModel.NodeType.nexus, 1), -1);
            }
        }

        /// <summary>
        /// The node under the finger at the last finger down; the selection and drag handlers read
        /// it, and each of them is only subscribed after it was set to a non-null node.
        /// </summary>
        private DefenseNode touch_node;
        /// <summary>
        /// Finds the scene components and loads the shared prefabs. The limits are read from the
        /// grade of building 11 at index grade - 1, so grade 3 reads grades[2].
        /// </summary>
        private void Awake()
        {
            defenseTutorial = GameObject.FindObjectOfType<DefenseTutorial>();
            defenseHUD = GameObject.FindObjectOfType<DefenseConstructorHUD>();
            commands = GameObject.FindObjectOfType<DefenseCommands>();
            grid = GameObject.FindObjectOfType<DefenseGrid>();
            grid_blocker = GameObject.FindObjectOfType<DefenseGridBlocker>();

            fence_single_prefab = Resources.Load<GameObject>("Obstacles/Fence/Fence single");

            fence_mid_prefab = Resources.Load<GameObject>("Obstacles/Fence/Fence mid");

            fence_end_prefab = Resources.Load<GameObject>("Obstacles/Fence/Fence end");

            banner_prefab = Resources.Load<GameObject>("Buildings/Banner");

            var target_blacksmith = UserModel.Instance.GetBuildingWithId(11);
            var blacksmith_model = BuildingModel.GetById(11);
            var grade = blacksmith_model.grades[target_blacksmith.grade - 1];
            towers_max_count = grade.towersCount ?? 0;
            barriers_max_count = grade.barriersCount ?? 0;
        }

        /// <summary>
        /// The last free, unblocked node the dragged content snapped to during the current drag, or
        /// null; it decides the drop target.
        /// </summary>
        private DefenseNode last_viable_drag_update_node = null;

        /// <summary>
        /// Touches on the UI are ignored. A touch on the shown button_go is turned into a button
        /// press and consumed, and ButtonTapHandler finishes it. Any other touch picks the node and
        /// chooses the next state.
        /// </summary>
        private void DownHandler(FingerDownEvent eventData)
        {
            if (UICamera.Raycast(eventData.Position))
            {
                return;
            }

            destroy_button = null;
            if (null != selected_node && DefenseNode.button_go != null && DefenseNode.button_go.activeSelf)
            {
                var ray = UnityEngine.Camera.main.ScreenPointToRay(eventData.Position);
                RaycastHit hit;
                var box = DefenseNode.button_go.GetComponentInChildren<BoxCollider>();
                if (box.Raycast(ray, out hit, 100f))
                {
                    destroy_button = box.GetComponent<UIButton>();
                    destroy_button.gameObject.SendMessage("OnPress", true);
                    destroy_button.SetState(UIButtonColor.State.Pressed, true);
                    return;
                }
            }

            touch_node = GetNodeByScreenPosition(eventData.Position);
            if (null == touch_node) return;
            if (touch_node.object_type == DefenseModel.NodeType.nexus) return;
            // Touches on the nexus or on fully blocked nodes start nothing, and the editor stays
            // in WaitTouch.
            if (touch_node.all_block) return;

            if (null == selected_node)
            {
                SetState(State.WaitSelect);
            }
            else if (touch_node == selected_node)
            {
                if (null != selected_node.content)
                {
                    SetState(State.WaitDrag);
                }
                else
                {
                    SelectNode(null);
                }
            }
            else
            {
                SelectNode(null);
                SetState(State.WaitSelect);
            }
        }

        /// <summary>
        /// Only restores the button's look when the finger lifts; destroy_button is kept so the tap
        /// handler can still send the click.
        /// </summary>
        private void ButtonUpHandler(FingerUpEvent eventData)
        {
            if (destroy_button == null) return;
            if (selected_node == null) return;
            if (defenseHUD.showMeHow.gameObject.activeSelf) return;

            destroy_button.gameObject.SendMessage("OnPress", false);
            destroy_button.SetState(UIButtonColor.State.Normal, true);
        }

        /// <summary>
        /// Completes a button_go press with a click and reports the selected node to
        /// sellNodeCallback. While the showMeHow object is active, both this handler and
        /// ButtonUpHandler ignore the press.
        /// </summary>
        private void ButtonTapHandler(TapGesture gesture)
        {
            if (destroy_button == null) return;
            if (selected_node == null) return;
            if (defenseHUD.showMeHow.gameObject.activeSelf) return;

            destroy_button.gameObject.SendMessage("OnClick");
            destroy_button.SetState(UIButtonColor.State.Normal, true);
            destroy_button = null;

            if (sellNodeCallback != null)
            {
                sellNodeCallback(selected_node);
            }
        }

        /// <summary>
        /// Holding still for more than half a second selects a filled node and arms a drag; on an
        /// empty node it returns to WaitTouch without selecting.
        /// </summary>
        private void HoldSelectionHandler(FingerMotionEvent eventData)
        {
            if (eventData.ElapsedTime > .5f)
            {
                if (null != touch_node.content)
                {
                    SelectNode(touch_node);
                    SetState(State.WaitDrag);
                }
                else
                {
                    SetState(State.WaitTouch);
                }
            }
        }

        /// <summary>
        /// A quick tap only selects the touched node, which may be empty, and then waits for the
        /// next touch.
        /// </summary>
        private void TapSelectionHandler(TapGesture gesture)
        {
            SelectNode(touch_node);
            SetState(State.WaitTouch);
        }

        /// <summary>
        /// A drag that begins on a filled node moves to WaitSelectInterrupted, which drops the tap
        /// and hold handlers so the drag selects nothing. On an empty node WaitSelect stays, with
        /// those handlers still active. Either way, the drag's end returns to WaitTouch.
        /// </summary>
        private void InterruptWaitSelectHandler(DragGesture gesture)
        {
            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                if (null != touch_node.content)
                {
                    SetState(State.WaitSelectInterrupted);
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                SetState(State.WaitTouch);
            }
        }

        private void DragContentHandler(DragGesture gesture)
        {
            // The node is probed 0.2 × DPI pixels above the finger on screen, so the finger does
            // not hide the target.
            var dy_offset = new Vector2(0, UnityExtensions.DPI * .2f);
            var select_node = GetNodeByScreenPosition(gesture.Position + dy_offset);

            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                // The first drag event lifts the content off its node through WaitDrop, and
                // UpdateFences then rebuilds the fences around the gap it left.
                if (state != State.WaitDrop)
                {
                    SetState(State.WaitDrop);
                    UpdateFences();
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                // Content only snaps to a new node that is free, unblocked and empty; over any
                // other node it stays at the last valid one.
                if (null != select_node && last_viable_drag_update_node != select_node && !select_node.block && !select_node.all_block && null == select_node.content)
                {
                    last_viable_drag_update_node = select_node;
                    drag_content.transform.position = last_viable_drag_update_node.transform.position;
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                // Kept so the error callback can still point at the node the player aimed at after
                // the target is cleared below.
                var saved_last_node_to_display_error = last_viable_drag_update_node;
                
                // For a barrier moved without the static flag set, the barrier blockers are
                // recomputed with the flag forced on and the barrier's old cell left out. If that
                // marks the target blocked, the drop is cancelled.
                if (!DefenseGridBlocker.drag_block_for_barriers
                    && drag_type == DefenseModel.NodeType.barrier
                    && null != last_viable_drag_update_node
                    && !last_viable_drag_update_node.block)
                {
                    var blockers_snapshot = GetSnapshot();
                    for (var i = 0; i < blockers_snapshot.Count; i++)
                    {
                        var blocker = blockers_snapshot[i];

                        var y = blocker.y / 2;
                        var x = (blocker.x - (y % 2)) / 2;

                        if (x == drag_x && y == drag_y)
                        {
                            blockers_snapshot.RemoveAt(i);
                            break;
                        }
                    }

                    var tmp = DefenseGridBlocker.drag_block_for_barriers;
                    DefenseGridBlocker.drag_block_for_barriers = true;
                    grid_blocker.BlockForBarriers(blockers_snapshot.ToArray());
                    DefenseGridBlocker.drag_block_for_barriers = tmp;

                    if (last_viable_drag_update_node.block)
                    {
                        last_viable_drag_update_node = null;
                    }
                }

                // A valid drop hands a purchase to commands.Buy, or places a moved item and marks
                // changes to save. A failed drop destroys a purchase or puts a moved item back at
                // drag_x, drag_y.
                if (null != last_viable_drag_update_node)
                {
                	if (drag_buy) commands.Buy(last_viable_drag_update_node, drag_id, drag_type, drag_content, drag_fence_type);
                	else
                	{
                    	changes_to_save = true;
                    	SetNodeContent(last_viable_drag_update_node, drag_id, drag_type, drag_content, drag_fence_type);
                    	UpdateFences();
                    }
                }
                else
                {
                    if (drag_buy)
                    {
                        if (null != DefenseNode.circle) DefenseNode.circle.gameObject.SetActive(false);
                        if (null != DefenseNode.button_go) DefenseNode.button_go.SetActive(false);
                        Destroy(drag_content);
                    }
                    else
                    {
                        SetNodeContent(drag_x, drag_y, drag_id, drag_type, drag_content, drag_fence_type);
                    }

                    if (cantBuildThereCallback != null && null != saved_last_node_to_display_error)
                    {
                        cantBuildThereCallback(drag_type, saved_last_node_to_display_error, BuildRestrictionReason.TargetNodeIsBlocked);
                    }
                }

                // Selects the drop node, or deselects when the drop failed. Leaving WaitDrop then
                // resets the drag fields, so both uses of them above must come first.
                SelectNode(last_viable_drag_update_node);
                last_viable_drag_update_node = null;
                SetState(State.WaitTouch);
            }
        }

        /// <summary>
        /// Lifting the finger before a drag starts cancels the armed drag and clears the selection.
        /// </summary>
        private void InterruptWaitDragHandler(FingerUpEvent eventData)
        {
            SelectNode(null);
            SetState(State.WaitTouch);
        }

        /// <summary>
        /// While the finger is within 0.4 × DPI pixels of the left or right screen edge, each
        /// motion event moves the camera target by five times x_speed that way, clamped by
        /// ClampTarget.
        /// </summary>
        private void AtSidesHandler(FingerMotionEvent eventData)
        {
            float side_sens = UnityExtensions.DPI * 0.4f;
            if (eventData.Position.x < side_sens)
            {
                defense_camera.target_position.x -= defense_camera.x_speed * 5;
                defense_camera.ClampTarget();
            }
            else if (eventData.Position.x > Screen.width - side_sens)
            {
                defense_camera.target_position.x += defense_camera.x_speed * 5;
                defense_camera.ClampTarget();
            }
        }

        /// <summary>
        /// Sets the audio listener to follow the defense camera and starts its target at its
        /// current pose, so the camera does not move on the first frame.
        /// </summary>
        private void Start()
        {
            AudioSingleton.instance.earsTransform = DefenseCamera.thisStatic.transform;
            DefenseCamera.thisStatic.target_position = DefenseCamera.thisStatic.transform.position;
            DefenseCamera.thisStatic.target_rotation = DefenseCamera.thisStatic.transform.rotation;
            DefenseCamera.thisStatic.ClampTarget();
            DefenseCamera.thisStatic.SetToDesired();
        }

        /// <summary>
        /// Rebuilds the grid's nodes and reloads the layout each time the editor is enabled; Load
        /// already ends in WaitTouch, so the last call returns at once.
        /// </summary>
        private void OnEnable()
        {
            grid.Init();

            Load();

            SetState(State.WaitTouch);
        }

        /// <summary>
        /// Syncs unsaved moves before tearing down input, then destroys the grid and the shared
        /// circle and button objects and unloads their sprites and material.
        /// </summary>
        private void OnDisable()
        {
            if (changes_to_save)
            {
                commands.Sync();
            }
            SetState(State.None);

            grid.Destruct();

            if (null != DefenseNode.circle)
            {
                Destroy(DefenseNode.circle.gameObject);
            }

            if (null != DefenseNode.button_go)
            {
                Destroy(DefenseNode.button_go);
            }

            if (null != DefenseNode.circle_material)
            {
                Resources.UnloadAsset(DefenseNode.circle_material);
                DefenseNode.circle_material = null;
            }

            if (null != grid)
            {
                if (null != grid.hexagon_sprite)
                    Resources.UnloadAsset(grid.hexagon_sprite);

                if (null != grid.hexagon_block_sprite)
                    Resources.UnloadAsset(grid.hexagon_block_sprite);

                if (null != grid.hexagon_selection_sprite)
                    Resources.UnloadAsset(grid.hexagon_selection_sprite);
            }
        }

        /// <summary>
        /// While offline outside the offline tutorial, this opens the command-failed window and
        /// resets CommandManager on every frame until the connection returns.
        /// </summary>
        private void Update()
        {
            if (!OfflineTutorial.enabled && Application.internetReachability == NetworkReachability.NotReachable)
            {
                ConnectionChecker.thisStatic.OpenServerCommandFailedWindow(null);
                CommandManager.Reset();
            }
        }
    }
}
