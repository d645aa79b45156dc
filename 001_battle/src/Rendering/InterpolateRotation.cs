using UnityEngine;
using battle.Components;
using Rendering.Components;

/// <summary>
/// Turns a unit's scene object (or its rotation anchor) toward its entity's direction on the flat
/// plane, easing the turn over several frames.
/// </summary>
public class InterpolateRotation : MonoBehaviour
{
	private ComponentTransform componentTransform;
	private Transform rotationAnchor;

	/// <summary>
	/// Needs the EntityReference on the same object.
	/// </summary>
	public void Init()
	{
		var entity = GetComponent<EntityReference>().entity;
		componentTransform = entity.GetComponent<ComponentTransform>();
		var unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
		enabled = null != componentTransform;
		rotationAnchor = null != unityGameObject && null != unityGameObject.effects && null != unityGameObject.effects.rotationAnchor
			? unityGameObject.effects.rotationAnchor
			: transform;
	}

	void Update()
	{
		// Only yaw: the vertical part is dropped, and a zero direction keeps the current facing.
		var direction = componentTransform.DirectionReal.ToVector3();
		direction.y = 0f;
		if (direction.sqrMagnitude > 0f)
		{
			rotationAnchor.rotation = Quaternion.Lerp(rotationAnchor.rotation, Quaternion.LookRotation(direction), Time.deltaTime * 10f);
		}
	}
}
