using battle.EntityEngine;

namespace Rendering.Components
{
	/// <summary>
	/// The HUD bar and label that show a nexus's health; SystemUnityNexusHealth keeps them current.
	/// </summary>
	public sealed class ComponentUnityNexusHealth : IComponent
	{
		public NexusHealthSlider healthSlider;
		public UILabel healthLabel;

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
