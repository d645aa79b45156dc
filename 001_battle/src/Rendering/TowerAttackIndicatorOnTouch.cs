using System;
using UnityEngine;
using battle.Components;
using DefenseContructor;
using Rendering;

/// <summary>
/// While a tower is pressed, one shared circle shows its attack zone, sized as the defence editor
/// sizes it. Other entities turn this off.
/// </summary>
public class TowerAttackIndicatorOnTouch : MonoBehaviour
{
	/// <summary>
	/// Shared by all towers and built by the first one; CuteTowers.Deinit destroys it, and the
	/// next battle builds it again.
	/// </summary>
	public static CircleRenderer circle;

	private models.content.UnitModel stats;

	/// <summary>
	/// Needs the EntityReference on the same object.
	/// </summary>
	public void Init()
	{
		var entity = GetComponent<EntityReference>().entity;
		var model = entity.GetComponent<ComponentAiModel>();
		enabled = null != entity.GetComponent<ComponentTowerMarker>() && null != model;
		if (!enabled)
			return;

		stats = model.stats;
		if (null == circle)
		{
			var go = new GameObject("tower attack zone");
			go.layer = LayerMask.NameToLayer("cam2");
			go.AddComponent<SyncPosition>();
			circle = go.AddComponent<CircleRenderer>();
			circle.material = Resources.Load<Material>("Defense editor/bright line");
			go.SetActive(false);
		}
	}

	void OnPress(bool isPressed)
	{
		// Messages reach disabled scripts too.
		if (!enabled)
			return;

		if (!isPressed)
		{
			circle.gameObject.SetActive(false);
			return;
		}

		circle.GetComponent<SyncPosition>().target = transform;
		// One cell is two cell radii wide; the radii follow DefenseNode.Encircle.
		float cell = CuteTowers.thisStatic.battleEngine.searchGrid.cell_radius * 2f;
		int distance = Math.Max(stats.meleeDistance, stats.rangeDistance);
		float outerRadius = (stats.sensorRadiusNear + distance) * cell / 4;
		float innerRadius = (distance - stats.sensorRadiusNear) * cell / 2;
		circle.InitWithValues(outerRadius, 64, innerRadius);
		circle.gameObject.SetActive(true);
	}
}
