using battle.EntityEngine;
using UnityEngine;

namespace Rendering.Components
{
	/// <summary>
	/// Animator of an entity's scene object and the scales SystemUnityAIAnimatorController applies
	/// to it. The animator is taken from the instance when the entity is attached.
	/// </summary>
	public sealed class ComponentUnityAnimator : IComponent
	{
		public Animator animator;
		public float movementBlending;
		public float meleeSpeedScale = 1f;
		public float rangeSpeedScale = 1f;
		/// <summary>
		/// Upper bound (exclusive) of the random attack variant picked on each state change.
		/// </summary>
		public int attack_hack;

		private Entity entity;

		public Entity GetEntity()
		{
			return entity;
		}

		public void SetEntity(Entity entity)
		{
			this.entity = entity;
		}
	}
}
