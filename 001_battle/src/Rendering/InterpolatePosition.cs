using UnityEngine;
using battle;
using battle.Common;
using battle.Components;
using Rendering.Nodes;

/// <summary>
/// Moves a unit's scene object along the step its entity is taking: from the motion's origin to
/// its target over the engine ticks the move lasts. Entities that never move turn it off.
/// </summary>
public class InterpolatePosition : MonoBehaviour
{
	private NodeUnityMotion node;
	private ComponentAi ai;
	private Vector3f origin;
	private Vector3f target;
	private float advance;

	/// <summary>
	/// Needs the EntityReference on the same object.
	/// </summary>
	public void Init()
	{
		var entity = GetComponent<EntityReference>().entity;
		node = NodeUnityMotion.Create(entity);
		ai = entity.GetComponent<ComponentAi>();
		enabled = null != node && null != ai;
		if (!enabled)
			return;

		// The current step counts as done, so the object stays where it was placed until the
		// entity takes its first step.
		origin = node.motion.OriginPositionReal;
		target = node.motion.TargetPositionReal;
		advance = 1f;
	}

	private static bool Same(Vector3f a, Vector3f b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	void Update()
	{
		var motion = node.motion;
		if (!Same(motion.OriginPositionReal, origin) || !Same(motion.TargetPositionReal, target))
		{
			origin = motion.OriginPositionReal;
			target = motion.TargetPositionReal;
			advance = 0f;
		}

		if (advance >= 1f)
			return;

		// duration is in engine ticks, and the battle runs ticks_per_second ticks per second of
		// game time, so the object arrives when the entity's next step may start.
		int duration = ai.duration;
		advance = duration > 0 ? advance + Time.deltaTime * BattleEngine.ticks_per_second / duration : 1f;
		transform.position = Vector3f.Lerp(origin, target, advance).ToVector3();
	}
}
