/*
 * Squad unit button for the defense waves. A click fills the currently selected wave with three
 * copies of this unit; a drag out into the scene, not over other UI, stores the same three ids on
 * DefenseWaves and switches it to WaitDrop. Camera input is off during the drag, as with the build
 * buttons.
 */
using UnityEngine;
using models.user;
using models.user.building;
using models.user.defense;
using models.content;

namespace DefenseContructor
{
    public class DefenseSquadSlotSetContent : MonoBehaviour
    {
        public UISprite unitSprite;
        public int object_id;

        DefenseCommands commands;
        DefenseEditor editor;
        DefenseCamera defense_camera;
        DefenseGridBlocker grid_blocker;
        DefenseWaves defenseWaves;

        static int static_object_id;

        void Awake()
        {
            commands = FindObjectOfType<DefenseCommands>();
            editor = FindObjectOfType<DefenseEditor>();
            defense_camera = FindObjectOfType<DefenseCamera>();
            grid_blocker = FindObjectOfType<DefenseGridBlocker>();
            defenseWaves = FindObjectOfType<DefenseWaves>();
            unitSprite.spriteName = ProjectSettingsDbUnits.sprites[object_id];
        }

        void OnClick()
        {
            if (editor.Busy)
            {
                return;
            }
            // A negative selected_wave means no wave is chosen.
            if (defenseWaves.selected_wave < 0)
            {
                return;
            }
            int[] ids = new int[] { object_id, object_id, object_id };
            defenseWaves.SendSetWaveCommand(defenseWaves.selected_wave, ids);
        }

        void OnDragStart()
        {
            defense_camera.input_enabled = false;
            // OnDragOut reads this static, so the dragged unit's id is used whichever instance
            // handles it.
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
            // A busy editor blocks the drop, as it does for the build buttons.
            if (editor.Busy)
            {
                return;
            }
            defenseWaves.drag_ids = new int[] { static_object_id, static_object_id, static_object_id };
            defenseWaves.SetState(DefenseWaves.State.WaitDrop);
        }
    }
}
