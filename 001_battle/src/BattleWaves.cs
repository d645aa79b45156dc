/*
 * Lays out one node per wave in a row, fills each node's anchor with spawned units, and puts the
 * first wave's units on grid cells beside the enemy nexus. AdvanceWaves tweens the queue forward:
 * the first still-active node's units walk to those cells, and each later node's units slide along
 * x to the node that many slots ahead. Unload, which OnDisable also runs, destroys the nodes.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using battle;
using battle.Common;

using Rendering;
using Rendering.Systems;


using models.user;
using models.user.defense;

using DefenseContructor;

public class BattleWaves : MonoBehaviour
{
	public static BattleWaves instance;
	public BattleWave node_prefab;

	[NonSerialized]
	public BattleWave[] nodes;

	private Sprite hexagon_sprite;
	private Sprite hexagon_selection_sprite;
	private DefenseTutorial defenseTutorial;

	/// <summary>
	/// Grid offsets from the enemy nexus cell. The position arrays built from them are indexed by
	/// anchor child order, so they cover three units per wave.
	/// </summary>
	private static readonly Vector2i[] shifts = new Vector2i[]
		{
			new Vector2i(3,  2),
			new Vector2i(4,  0),
			new Vector2i(3, -2),
		};

	/// <summary>
	/// Each offset is added to the enemy nexus grid position, and the world position of the
	/// matching search-grid cell is converted to a Vector3.
	/// </summary>
	private static Vector3[] GetFirstWavePositions()
	{
		var shifted_positions = new Vector3[shifts.Length];

		for (int i = 0; i < shifts.Length; i++)
		{
			var battle_position = CuteTowers.thisStatic.battleEngine.searchGrid.GetByRect(CuteTowers.thisStatic.battleEngine.enemyNexusPosition + shifts[i]).world_position;
			shifted_positions[i] = battle_position.ToVector3();
		}

		return shifted_positions;
	}

	public void AdvanceWaves()
	{
		if (nodes == null)
			return;

		int filled_node_index = 0;
		for (; filled_node_index < nodes.Length; filled_node_index++)
			if (nodes[filled_node_index].gameObject.activeSelf)
				break;

		// Index 0 means no wave has gone yet, so nothing moves. Example: with nodes 0 and 1
		// inactive the index is 2, so node 2's units go to the nexus cells, node 3's units take
		// node 1's x and node 4's units take node 2's x.
		if (filled_node_index < 1)
			return;

		for (int node_index = filled_node_index; node_index < nodes.Length; node_index++)
		{
			var unit_index = 0;
			Vector3[] shifted_positions = null;
			bool need_to_shift_positions = filled_node_index == node_index;

			if (need_to_shift_positions)
				shifted_positions = GetFirstWavePositions();

			foreach (Transform t in nodes[node_index].anchor)
			{
				var p = t.position;

				if (need_to_shift_positions)
				{
					p = shifted_positions[unit_index++];
				}
				else
				{
					// Only x changes, so each unit keeps its y and z within its column.
					var target = nodes[node_index - filled_node_index].transform.position;
					p.x = target.x;
				}

				var tp = TweenPosition.Begin(t.gameObject, 1.0f, p);
				tp.worldSpace = true;
				tp.from = t.position;

				var animator = t.GetComponent<Animator>();

				if (null != animator)
				{
					animator.speed = 1;

					// The idle randomizer and animator layer 2 are switched off for the walk;
					// their previous state is saved here and restored when the tween finishes.
					var idleRandomizer = t.GetComponent<IdleRandomizer>();
					var idleRandomizerEnabled = false;
					var idleRandomizerLayerWeight = 0.0f;
					if (null != idleRandomizer)
					{
						if (animator.layerCount >= 3)
						{
							idleRandomizerLayerWeight = animator.GetLayerWeight(2);
							animator.SetLayerWeight(2, 0);
						}

						idleRandomizerEnabled = idleRandomizer.enabled;
						idleRandomizer.enabled = false;
					}

					var idle_bool = animator.GetBool(SystemUnityAIAnimatorController.idle_bool_hash);

					animator.SetBool(SystemUnityAIAnimatorController.idle_bool_hash, false);
					animator.SetBool(SystemUnityAIAnimatorController.move_bool_hash, true);

					EventDelegate.Add(tp.onFinished, () =>
					{
						if (null != idleRandomizer)
						{
							if (animator.layerCount >= 3)
								animator.SetLayerWeight(2, idleRandomizerLayerWeight);

							idleRandomizer.enabled = idleRandomizerEnabled;
						}

						animator.SetInteger(SystemUnityAIAnimatorController.idle_random_int_hash, -1);
						animator.SetBool(SystemUnityAIAnimatorController.idle_bool_hash, idle_bool);
						animator.SetBool(SystemUnityAIAnimatorController.move_bool_hash, false);
					}, true);
				}
			}
		}
	}

	public void LoadFromWaves(List<Wave> waves)
	{
		if (waves == null)
			return;

		nodes = new BattleWave[waves.Count];

		for (int i = 0; i < waves.Count; i++)
		{
			var node = Instantiate(node_prefab) as BattleWave;
			node.gameObject.SetActive(true);
			
			var tr = node.transform;
			tr.parent = this.transform;
			tr.localPosition = Vector3.right * i * 6;
			tr.localRotation = Quaternion.identity;
			tr.localScale = Vector3.one;

			nodes[i] = node;
		}

		for (int i = 0; i < waves.Count; i++)
			SetWave(i, waves[i].units);

		var unit_index = 0;
		var shifted_positions = GetFirstWavePositions();

		foreach (Transform t in nodes[0].anchor)
			t.position = shifted_positions[unit_index++];
	}

	public void Unload()
	{
		if (nodes == null)
			return;

		foreach (var node in nodes)
			Destroy(node.gameObject);

		nodes = null;
	}

	/// <summary>
	/// Replaces a node's units. Old anchor children are destroyed (Unity defers this to frame end),
	/// and one unit per id is spawned 4 units apart along local back, facing -90 degrees in y.
	/// Returns false when no nodes exist or the index is past the end.
	/// </summary>
	private bool SetWave(int wave, int[] ids)
	{
		if (nodes == null)
			return false;

		if (wave >= nodes.Length)
			return false;

		foreach (Transform t in nodes[wave].anchor)
			Destroy(t.gameObject);

		if (ids != null)
		{
			for (int i = 0; i < ids.Length; i++)
			{
				var go = UnitSpawner.InstantiateUnit(ids[i], 0);
				var tr = go.transform;
				tr.parent = nodes[wave].anchor;
				tr.localPosition = Vector3.back * i * 4;
				tr.rotation = Quaternion.Euler(0, -90, 0);
				tr.localScale = Vector3.one;
			}
		}

		return true;
	}

	private void Awake()
	{
		instance = this;

		// The prefab stays hidden as a template, so instances are activated explicitly after
		// Instantiate.
		node_prefab.gameObject.SetActive(false);

		defenseTutorial = FindObjectOfType<DefenseTutorial>();

		hexagon_sprite = Resources.Load<Sprite>("Defense editor/wave hexagon");
		hexagon_selection_sprite = Resources.Load<Sprite>("Defense editor/wave hexagon selection");
	}

	private void OnDisable()
	{
		Unload();
	}

	private void OnDestroy()
	{
		if (null != hexagon_sprite)
			Resources.UnloadAsset(hexagon_sprite);

		if (null != hexagon_selection_sprite)
			Resources.UnloadAsset(hexagon_selection_sprite);
	}
}
