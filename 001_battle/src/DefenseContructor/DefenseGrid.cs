/*
 * Builds and tears down a flat hex-tile grid of DefenseNode children under this object. Init
 * creates 5 rows of 46 nodes stored row-major in nodes (index = row * 46 + column), drops each
 * onto the surface found by a downward raycast, then marks the outer columns as permanently
 * blocked. Destruct removes both the tracked nodes and any DefenseNode children left without a
 * reference, so calling it before Init avoids a duplicate grid. Other components read nodes and
 * the three sprites after Init.
 */
using System;
using UnityEngine;

namespace DefenseContructor
{
    public class DefenseGrid : MonoBehaviour
    {
        /// <summary>
        /// Not serialized, so after a reload this array is empty even if node objects still exist
        /// as children; Destruct's second pass covers that case.
        /// </summary>
        [NonSerialized]
        public DefenseNode[] nodes;
        [NonSerialized]
        public BoxCollider cachedCollider;
        DefenseGridBlocker grid_blocker;
        public Sprite hexagon_sprite;
        public Sprite hexagon_block_sprite;
        public Sprite hexagon_selection_sprite;

        void Awake()
        {
            cachedCollider = GetComponent<BoxCollider>();
            grid_blocker = FindObjectOfType<DefenseGridBlocker>();
            // Loaded by path from a Resources folder; a missing asset leaves the field null.
            hexagon_sprite = Resources.Load<Sprite>("Defense editor/hexagon");
            hexagon_block_sprite = Resources.Load<Sprite>("Defense editor/hexagon block");
            hexagon_selection_sprite = Resources.Load<Sprite>("Defense editor/hexagon selection");
        }

        [ContextMenu("Destruct")]
        public void Destruct()
        {
            if (nodes != null)
            {
                foreach (DefenseNode node in nodes)
                {
                    Destroy(node.gameObject);
                }
                nodes = null;
            }
            // destroy nodes created in previous instances
            DefenseNode[] prev_nodes = GetComponentsInChildren<DefenseNode>();
            foreach (DefenseNode node in prev_nodes)
            {
                Destroy(node.gameObject);
            }
        }

        [ContextMenu("Init")]
        public void Init()
        {
            // Yields "Grid H05 D46": the row and column counts, zero-padded to two digits.
            name = string.Format("Grid H{0:d2} D{1:d2}", 5, 46);

            // sqrt(0.75) is about 0.866, so rows sit 2 * 1.8 * 0.866, about 3.12, apart while
            // columns sit 3.6 apart, the spacing at which hexagons touch.
            float row_height = Mathf.Sqrt(0.75f);
            // Reloaded so the sprite is set when Init runs from the context menu, where Awake may
            // not have run.
            hexagon_sprite = Resources.Load<Sprite>("Defense editor/hexagon");
            nodes = new DefenseNode[5 * 46];
            for (int i = 0; i < 5; i++)
            {
                // 1 on odd rows, which shift by one radius (half a column) to interleave with
                // their neighbours.
                int even_row = i % 2;
                float row_position = i * 2 * DefenseNode.radius * row_height;
                for (int j = 0; j < 46; j++)
                {
                    int index = i * 46 + j;
                    // Example: row 1, column 2 gives x = (4 + 1) * 1.8 = 9.0 and z of about 3.12,
                    // stored at index 48.
                    float col_position = (j * 2 + even_row) * DefenseNode.radius;
                    GameObject node = new GameObject(string.Format("Node Z{0:d2} X{1:d2}", i, j));
                    node.layer = LayerMask.NameToLayer("grid");
                    node.transform.parent = transform;
                    node.transform.localPosition = new Vector3(col_position, 0, row_position);
                    node.transform.localRotation = Quaternion.identity;
                    node.transform.localScale = Vector3.one;
                    nodes[index] = node.AddComponent<DefenseNode>();
                    nodes[index].x = j;
                    nodes[index].y = i;
                    nodes[index].hexagon = new GameObject("hexagon parent");
                    nodes[index].hexagon.layer = node.layer;
                    nodes[index].hexagon.transform.parent = node.transform;
                    nodes[index].hexagon.transform.ResetLocalTransform();
                    GameObject hexagon_go = new GameObject("hexagon");
                    hexagon_go.layer = nodes[index].hexagon.layer;
                    hexagon_go.transform.parent = nodes[index].hexagon.transform;
                    hexagon_go.transform.localPosition = new Vector3(0, 0.1f, 0);
                    // Rotated 90 degrees about X so the sprite lies flat on the ground plane,
                    // lifted 0.1 to avoid clipping, and scaled to 3.6, the tile's full width.
                    hexagon_go.transform.localRotation = Quaternion.Euler(90, 0, 0);
                    hexagon_go.transform.localScale = new Vector3(2 * DefenseNode.radius, 2 * DefenseNode.radius, 1);
                    nodes[index].hexagon_sprite_renderer = hexagon_go.AddComponent<SpriteRenderer>();
                    nodes[index].hexagon_sprite_renderer.sprite = hexagon_sprite;
                }
            }
            // shift down to visual surface
            for (int i = 0; i < nodes.Length; i++)
            {
                Transform tr = nodes[i].transform;
                Vector3 wp = tr.position;
                // Casts from 100 units above; a node with nothing below keeps its grid height,
                // otherwise it sits 0.1 above the hit point.
                Ray ray = new Ray(wp + Vector3.up * 100, Vector3.down);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    wp.y = hit.point.y + 0.1f;
                    tr.position = wp;
                }
            }
            // left and right trim
            for (int j = 0; j < 5; j++)
            {
                // Here j walks rows and i columns. Columns 0-12 and 40-45 are hidden and
                // all_block, leaving columns 13-39 (27 per row, 135 tiles) usable.
                for (int i = 0; i < 13; i++)
                {
                    DefenseNode n = nodes[j * 46 + i];
                    n.hexagon_sprite_renderer.enabled = false;
                    n.all_block = true;
                }
                for (int i = 40; i < 46; i++)
                {
                    DefenseNode n = nodes[j * 46 + i];
                    n.hexagon_sprite_renderer.enabled = false;
                    n.all_block = true;
                }
            }
        }
    }
}
