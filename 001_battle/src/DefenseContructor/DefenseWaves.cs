/*
 * Shows the defense waves as a row of hexagon slots, each holding the unit models assigned to that
 * wave, and lets the player pick a slot or drop units onto one. Load builds one slot per wave
 * allowed by the grade of building 11 and fills the slots from UserModel's defense2 waves; Unload
 * destroys them, and the two are paired through OnEnable and OnDisable. Input runs through State:
 * WaitTouch listens for taps that select a slot, and WaitDrop listens for the end of a drag and
 * sends drag_ids to the slot under the pointer. Changes go through SendSetWaveCommand, whose error
 * path restores the slot from the stored model.
 */
using System;
using System.Collections.Generic;
using models.user;
using UnityEngine;

namespace DefenseContructor
{
    /// <summary>
    /// One wave slot: visual shows the plain or highlighted hexagon sprite, and spawned unit models
    /// are parented under anchor.
    /// </summary>
    public class DefenseWave : MonoBehaviour
    {
        public SpriteRenderer visual;
        public Transform anchor;
    }

    public class DefenseWaves : MonoBehaviour
    {
        public DefenseWave node_prefab;
        /// <summary>
        /// Slots from left to right; a slot's index is the wave index used throughout this class.
        /// </summary>
        [NonSerialized]
        public DefenseWave[] nodes;
        /// <summary>
        /// Index of the highlighted slot, or -1 for none; it is changed only through SelectWave.
        /// </summary>
        [NonSerialized]
        public int selected_wave = 0;
        /// <summary>
        /// Unit ids to place when a drag ends. GarrisonUnit sets them before entering WaitDrop, and
        /// they are cleared whenever the state leaves WaitDrop.
        /// </summary>
        [NonSerialized]
        public int[] drag_ids;

        private Sprite hexagon_sprite;
        private Sprite hexagon_selection_sprite;
        /// <summary>
        /// Filled by Load with one collider per slot, in slot order, for GetRaycastedWave.
        /// </summary>
        private Collider[] node_colliders;
        private State state;
        /// <summary>
        /// Found in Awake; while its object is active, SelectWave follows the TutorialActions
        /// restrictions.
        /// </summary>
        private DefenseTutorial defenseTutorial = null;

        public delegate void IntDelegate(int value);
        public event IntDelegate OnWaveSelected;

        /// <summary>
        /// True only in WaitDrop, while a dragged unit waits to be dropped.
        /// </summary>
        public bool Busy
        {
            get
            {
                return State.None != state && State.WaitTouch != state;
            }
        }

        /// <summary>
        /// Counts the slots whose anchor has at least one child, i.e. waves currently showing
        /// units.
        /// </summary>
        public int waveCount
        {
            get
            {
                int c = 0;

                foreach (var node in nodes)
                {
                    foreach (var unit in node.anchor)
                    {
                        if (unit != null)
                        {
                            c++;
                            break;
                        }
                    }
                }

                return c;
            }
        }

        public enum State
        {
            None,
            WaitTouch,
            WaitDrop,
        }

        /// <summary>
        /// Highlights one slot and unhighlights the previous one; -1 only clears. During an active
        /// tutorial the current highlight is cleared first. The request is then dropped unless it
        /// matches TutorialActions.waveToSelect, or dropped outright when no wave is required and
        /// isWaveBlock is set.
        /// </summary>
        public void SelectWave(int wave)
        {
            if (null != defenseTutorial && defenseTutorial.gameObject.activeSelf)
            {
                if (selected_wave >= 0)
                {
                    nodes[selected_wave].visual.sprite = hexagon_sprite;
                }
                selected_wave = -1;
                if (TutorialActions.waveToSelect >= 0)
                {
                    if (wave != TutorialActions.waveToSelect)
                    {
                        return;
                    }
                    TutorialActions.DefenseTutorial_ClearMarkWave();
                }
                else if (TutorialActions.isWaveBlock)
                {
                    return;
                }
            }

            if (selected_wave >= 0)
            {
                nodes[selected_wave].visual.sprite = hexagon_sprite;
                selected_wave = -1;
            }

            if (wave >= 0)
            {
                nodes[wave].visual.sprite = hexagon_selection_sprite;
                selected_wave = wave;
            }
        }

        /// <summary>
        /// Detaches the old state's gesture handler before attaching the new one, so at most one of
        /// TapHandler or DragHandler stays subscribed. Leaving WaitDrop, even to enter it again,
        /// sets drag_ids to null.
        /// </summary>
        public void SetState(State other_state)
        {
            if (State.WaitTouch == state)
            {
                GesturesListeners.thisStatic.tapRecognizer.OnGesture -= TapHandler;
            }
            else if (State.WaitDrop == state)
            {
                GesturesListeners.thisStatic.dragRecognizer.OnGesture -= DragHandler;
                drag_ids = null;
            }

            state = other_state;

            if (State.None == state)
            {
                // None removes both handlers whatever the previous state was.
                GesturesListeners.thisStatic.tapRecognizer.OnGesture -= TapHandler;
                GesturesListeners.thisStatic.dragRecognizer.OnGesture -= DragHandler;

                SelectWave(-1);
            }
            else if (State.WaitTouch == state)
            {
                GesturesListeners.thisStatic.tapRecognizer.OnGesture += TapHandler;
            }
            else if (State.WaitDrop == state)
            {
                GesturesListeners.thisStatic.dragRecognizer.OnGesture += DragHandler;

                // A drag starts with no slot highlighted; DragHandler highlights the drop target.
                SelectWave(-1);
            }
        }

        /// <summary>
        /// Runs a UnitsSetCommand with SetWave(wave, ids) as its local step. The wave number sent
        /// is one-based, so slot 0 goes out as wave 1. Only ids[0] is sent, so ids must hold at
        /// least one entry. On failure the slot is rebuilt from UserModel's stored waves, if that
        /// wave exists there, and the error is shown.
        /// </summary>
        public void SendSetWaveCommand(int wave, int[] ids)
        {
            UnitsSetCommand command = new UnitsSetCommand(wave + 1, ids[0]); // param ids[0] is intentional, unit changing avaible only by front

            command.Run
            (
                () => { return SetWave(wave, ids); },

                (UnitsSetResult result) =>
                {
                    ProjectSettingsDbAnalytics.NewEvent_DefenseConstructor("wave");
                },

                (RestError error) =>
                {
                    //return to prev comitted  state
                    List<models.user.defense.Wave> waves = UserModel.Instance.defense2.waves;

                    if (wave < waves.Count)
                    {
                        SetWave(wave, waves[wave].units);
                    }

                    error.Show();
                }
            );
        }

        /// <summary>
        /// Returns early if the user model, its defense2 or its waves are missing, leaving nodes as
        /// they were.
        /// </summary>
        public void Load()
        {
            if (UserModel.Instance == null)
            {
                return;
            }

            if (UserModel.Instance.defense2 == null)
            {
                return;
            }

            if (UserModel.Instance.defense2.waves == null)
            {
                return;
            }

            models.content.building.BuildingModel buildingModel = models.content.building.BuildingModel.GetById(11);
            models.user.building.BuildingSlot userSlot = UserModel.Instance.GetBuildingWithId(11);
            // The user's grade is one-based, so grade 1 reads grades[0].
            models.content.building.Grade gradeModel = buildingModel.grades[userSlot.grade - 1];

            // The prefab itself stays hidden; each copy is activated below.
            node_prefab.gameObject.SetActive(false);
            nodes = new DefenseWave[(int)gradeModel.wavesCount.Value];
            node_colliders = new Collider[nodes.Length];

            for (int i = 0; i < nodes.Length; i++)
            {
                DefenseWave node = UnityEngine.Object.Instantiate(node_prefab) as DefenseWave;

                node.gameObject.SetActive(true);

                Transform node_transform = node.transform;

                node_transform.parent = transform;

                // Slots are spaced 6 units apart along local x: slot 2 sits at x = 12.
                node_transform.localPosition = Vector3.right * i * 6;
                node_transform.localRotation = Quaternion.identity;
                node_transform.localScale = Vector3.one;

                nodes[i] = node;
                node_colliders[i] = nodes[i].collider;
            }

            List<models.user.defense.Wave> defense_waves = UserModel.Instance.defense2.waves;

            for (int i = 0; i < nodes.Length; i++)
            {
                // Slots past the end of the stored waves get null and stay empty.
                int[] unit_ids = i < defense_waves.Count ? defense_waves[i].units : null;

                SetWave(i, unit_ids);
            }
        }

        public void Unload()
        {
            if (null == nodes)
            {
                return;
            }

            foreach (var node in nodes)
            {
                UnityEngine.Object.Destroy(node.gameObject);
            }
        }

        /// <summary>
        /// Returns the index of the first slot collider hit within 100 units by a ray from the main
        /// camera through the screen point, or -1 if none is hit.
        /// </summary>
        public int GetRaycastedWave(Vector2 position)
        {
            Ray ray = Camera.main.ScreenPointToRay(position);
            RaycastHit hit = new RaycastHit();

            for (int i = 0; i < node_colliders.Length; i++)
            {
                if (node_colliders[i].Raycast(ray, out hit, 100))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Replaces a slot's unit models with one spawned model per id; null ids only clear the
        /// slot. Returns false without changes when wave is past the last slot. Unity defers
        /// Destroy to the end of the frame, so old and new models exist together for that frame.
        /// </summary>
        private bool SetWave(int wave, int[] ids)
        {
            if (wave >= nodes.Length)
            {
                return false;
            }

            foreach (Transform unit_transform in nodes[wave].anchor)
            {
                Destroy(unit_transform.gameObject);
            }

            if (null != ids)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    GameObject unit = UnitSpawner.InstantiateUnit(ids[i], 0);
                    Transform unit_transform = unit.transform;

                    unit_transform.parent = nodes[wave].anchor;

                    // Units line up 4 units apart behind the anchor: the third unit sits at local
                    // z = -8.
                    unit_transform.localPosition = Vector3.back * i * 4;
                    unit_transform.rotation = Quaternion.Euler(0, -90, 0);
                    unit_transform.localScale = Vector3.one;
                }
            }

            return true;
        }

        void Awake()
        {
            defenseTutorial = FindObjectOfType<DefenseTutorial>();
            hexagon_sprite = Resources.Load<Sprite>("Defense editor/wave hexagon");
            hexagon_selection_sprite = Resources.Load<Sprite>("Defense editor/wave hexagon selection");
        }

        void OnEnable()
        {
            SetState(State.WaitTouch);
            Load();
        }

        /// <summary>
        /// Clears the selection and both gesture handlers, then destroys the slot objects; OnEnable
        /// builds them again.
        /// </summary>
        void OnDisable()
        {
            SetState(State.None);
            Unload();
        }

        /// <summary>
        /// Releases the two sprites loaded in Awake.
        /// </summary>
        void OnDestroy()
        {
            if (null != hexagon_sprite)
            {
                Resources.UnloadAsset(hexagon_sprite);
            }

            if (null != hexagon_selection_sprite)
            {
                Resources.UnloadAsset(hexagon_selection_sprite);
            }
        }

        /// <summary>
        /// Taps over the UI are ignored. Tapping the highlighted slot clears it, tapping another
        /// slot moves the highlight, and tapping empty space (-1) clears it. Listeners hear only
        /// about a resulting selection, not about clearing or a selection the tutorial refused.
        /// </summary>
        void TapHandler(TapGesture gesture)
        {
            if (UICamera.Raycast(gesture.Position))
            {
                return;
            }

            int wave = GetRaycastedWave(gesture.Position);

            if (wave == selected_wave)
            {
                SelectWave(-1);
            }
            else
            {
                SelectWave(wave);
            }

            if (OnWaveSelected != null && selected_wave >= 0)
            {
                OnWaveSelected(selected_wave);
            }
        }

        void DragHandler(DragGesture gesture)
        {
            // Only the end of the drag matters. The slot under the finger is highlighted and
            // receives drag_ids if both exist, and then the state returns to WaitTouch, which
            // unsubscribes this handler and clears drag_ids.
            if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                int wave = GetRaycastedWave(gesture.Position);

                SelectWave(wave);

                if (wave >= 0 && drag_ids != null)
                {
                    SendSetWaveCommand(wave, drag_ids);
                }

                SetState(State.WaitTouch);
            }
        }
    }
}
