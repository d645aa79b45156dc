/*
 * One hex tile of the defense grid, holding its grid coordinates, the placed object (content) with
 * its id and type, and block flags. Three statics are shared by all tiles: an attack-range circle,
 * a destroy button and the circle's material, each created lazily by the first Start that finds it
 * null. Animate pulses a selected tile and, if it holds visible content, points the circle and
 * button at that content through Encircle and ShowDestroy, which other classes also call directly.
 */
using System;
using UnityEngine;
using models.user.defense;

namespace DefenseContructor
{
    public class DefenseNode : MonoBehaviour
    {
        /// <summary>
        /// Hex radius in world units; grid spacing, tile sprite scale and the tower range circle
        /// all scale by it.
        /// </summary>
        public const float radius = 1.8f;

        public int x;
        public int y;

        public GameObject hexagon;
        public SpriteRenderer hexagon_sprite_renderer;
        [NonSerialized]
        public int object_id;
        [NonSerialized]
        public DefenseModel.NodeType object_type;
        [NonSerialized]
        public GameObject content;
        /// <summary>
        /// Permanent block set on trimmed edge tiles, whereas block is recomputed for each
        /// placement by DefenseGridBlocker.
        /// </summary>
        [NonSerialized]
        public bool all_block = false;
        [NonSerialized]
        public bool block = false;
        [NonSerialized]
        public int fence_type;
        
        /// <summary>
        /// Static so one circle and one button serve the whole grid and are only moved between
        /// tiles.
        /// </summary>
        public static CircleRenderer circle;
        public static GameObject button_go;
        public static Material circle_material;

        void Start()
        {
            if (null == circle_material)
            {
                circle_material = Resources.Load<Material>("Defense editor/bright line");
            }
            if (null == circle)
            {
                GameObject c = new GameObject("tower attack zone");
                // Placed on the cam2 layer, the same layer as the 3D GUI panel created by
                // DefenseSceneReferences.
                c.layer = LayerMask.NameToLayer("cam2");
                c.AddComponent<SyncPosition>();
                circle = c.AddComponent<CircleRenderer>();
                circle.material = circle_material;
                // Created hidden; Encircle shows it only for towers.
                c.SetActive(false);
            }
            if (null == button_go)
            {
                GameObject plus_prefab = Resources.Load<GameObject>("Sprites/Destroy tower button");
                button_go = (GameObject)Instantiate(plus_prefab);
                if (null != button_go)
                {
                    // Parented under the shared 3D GUI panel and moved to its layer so that panel
                    // draws it; the main camera transform becomes its rotation target.
                    UIPanel panel = DefenseSceneReferences.thisStatic.threeDimensionalGuiPanel;
                    button_go.transform.parent = panel.cachedTransform;
                    button_go.transform.SetLayerRecursively(panel.cachedGameObject.layer);
                    button_go.AddComponent<SyncPosition>();
                    SyncRotation sr = button_go.AddComponent<SyncRotation>();
                    sr.target = Camera.main.transform;
                    button_go.SetActive(false);
                }
            }
        }
        
        public void Animate()
        {
            TweenScale tps = UITweener.Begin<TweenScale>(this.gameObject, 0.3f);
            tps.from = Vector3.one;
            // X and Z narrow to 0.9 while Y keeps 1. The curve rises from 0 to 1 and back, so each
            // 0.3 s loop goes out and returns without a jump.
            tps.to = new Vector3(0.9f, 1, 0.9f);
            tps.style = UITweener.Style.Loop;
            tps.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1f, 0));

            if (null != content && content.activeSelf)
            {
                Encircle(content.transform, object_id, object_type);
                ShowDestroy(content.transform, object_type);
            }
        }

        public void ContentToNode()
        {
            // Puts the content at this tile's origin with unit scale.
            content.transform.parent = transform;
            content.transform.localPosition = Vector3.zero;
            content.transform.localScale = Vector3.one;
        }

        public static void ShowDestroy(Transform transform, DefenseModel.NodeType object_type)
        {
            // No destroy button during the tutorial.
            if (PlayerTownStructure.IsTutorial)
                return;

            if (null == button_go)
            {
                return;
            }
            SyncPosition sp = button_go.GetComponent<SyncPosition>();
            sp.target = transform;
            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
            // Starts at 0, so content lying entirely below y = 0 puts the button at height 0.
            float maxY = 0;
            foreach (Renderer r in renderers)
            {
                if (maxY < r.bounds.max.y)
                {
                    maxY = r.bounds.max.y;
                }
            }
            if (object_type == DefenseModel.NodeType.tower)
            {
                sp.shift_position = new Vector3(2, maxY, 2);
            }
            else
            {
                // Non-tower content puts the button 3.6 above its top, while towers put it right
                // at the top; both use the x and z offset of 2.
                sp.shift_position = new Vector3(2, maxY + 3.6f, 2);
            }
            button_go.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            button_go.SetActive(true);
        }

        public static void Encircle(Transform transform, int object_id, DefenseModel.NodeType object_type)
        {
            if (null == circle)
            {
                return;
            }
            SyncPosition sp = circle.GetComponent<SyncPosition>();
            sp.target = transform;
            if (object_type == DefenseModel.NodeType.tower)
            {
                models.content.UnitModel m = models.content.UnitModel.GetById(object_id);
                // Example: sensorRadiusNear 2 and a larger distance of 4 give outer (2 + 4) * 1.8
                // / 4 = 2.7 and inner (4 - 2) * 1.8 / 2 = 1.8.
                int distance = (m.meleeDistance > m.rangeDistance) ? m.meleeDistance : m.rangeDistance;
                float outerRadius = (m.sensorRadiusNear + distance) * radius / 4;
                float innerRadius = (distance - m.sensorRadiusNear) * radius / 2;
                circle.InitWithValues(outerRadius, 64, innerRadius);
                circle.gameObject.SetActive(true);
            }
            else
            {
                // Barriers and other types hide the circle.
                circle.gameObject.SetActive(false);
            }
        }
    }
}
