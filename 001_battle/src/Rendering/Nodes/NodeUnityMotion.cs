using battle.Components;
using battle.EntityEngine;
using Rendering.Components;

namespace Rendering.Nodes
{
	/// <summary>
	/// The components a moving scene object needs, gathered from one entity.
	/// </summary>
	public sealed class NodeUnityMotion
	{
		public ComponentTransform transform;
		public ComponentUnityMotion motion;
		public ComponentUnityGameObject unityGameObject;

		/// <summary>
		/// Null unless the entity has all three components.
		/// </summary>
		public static NodeUnityMotion Create(Entity entity)
		{
			var transform = entity.GetComponent<ComponentTransform>();
			var motion = entity.GetComponent<ComponentUnityMotion>();
			var unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
			if (null == transform || null == motion || null == unityGameObject)
			{
				return null;
			}
			return new NodeUnityMotion { transform = transform, motion = motion, unityGameObject = unityGameObject };
		}
	}
}
