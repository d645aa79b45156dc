using battle.EntityEngine;

namespace Rendering.Components
{
	/// <summary>
	/// The health bar shown over an entity. healthSprite names the bar prefab under
	/// Sprites/Health when the entity has no scene object of its own.
	/// </summary>
	public sealed class ComponentUnityHealth : IComponent
	{
		public HealthSprite instance;
		public string healthSprite;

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
