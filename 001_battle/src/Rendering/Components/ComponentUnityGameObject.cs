using battle.EntityEngine;
using UnityEngine;

namespace Rendering.Components
{
	/// <summary>
	/// The scene object that shows an entity. SystemUnityGameObjectManager builds instance from the
	/// unit's prefab when it is left null, and fills instanceTransform and effects from it.
	/// </summary>
	public sealed class ComponentUnityGameObject : IComponent
	{
		public GameObject instance;
		public Transform instanceTransform;
		public UnitSettingsEffects effects;
		/// <summary>
		/// Grade handed to UnitSpawner when the instance is built.
		/// </summary>
		public int grade;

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
