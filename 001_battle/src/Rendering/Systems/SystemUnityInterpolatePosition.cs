/*
 * Moves each tracked unit's Unity object along a straight line between two world positions,
 * stepping a progress value every Update. EntityAttached starts an entity at rest on its grid
 * cell's world position and EntityDetached drops it; SetBattleEngine must run before any attach
 * because the grid lookup goes through battleEngine.
 */
using System.Collections.Generic;
using battle;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using Rendering.Nodes;
using UnityEngine;

namespace Rendering.Systems
{
	public sealed class SystemUnityInterpolatePosition : ISystem
	{
		private BattleEngine battleEngine;
		private Dictionary<Entity, NodeUnityMotion> nodes;

		public SystemUnityInterpolatePosition()
		{
			nodes = new Dictionary<Entity, NodeUnityMotion>();
		}
	    
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			var node = NodeUnityMotion.Create(entity);
			if(null != node)
			{
				var positionRealInitial = battleEngine.SearchGrid.GetByLogic(node.transform.Position).world_position;
				node.motion.OriginPositionReal = positionRealInitial;
				node.motion.TargetPositionReal = positionRealInitial;
				// Dictionary.Add throws if the same entity is attached twice.
				nodes.Add(entity, node);
			}
		}
		
		public void EntityDetached(Entity entity)
		{
			nodes.Remove(entity);
		}

		public void Update()
		{
			foreach(var nodePair in nodes)
			{
				var node = nodePair.Value;
				
				int duration;
				var componentAi = (ComponentAi) nodePair.Key.GetComponent(typeof(ComponentAi));
				if(null != componentAi)
				{
					duration = componentAi.duration;
				}
				else
				{
					// Entities without a ComponentAi are left where they are this frame.
					continue;
				}
				
				// Advance grows by 1/duration per Update, so with duration 4 it rises by 0.25 per
				// call and covers the segment in four updates if it starts at 0.
				node.motion.Advance += 1f / (float) duration;

				var positionReal = Vector3f.Lerp(node.motion.OriginPositionReal, node.motion.TargetPositionReal, node.motion.Advance);
				node.unityGameObject.instanceTransform.position = positionReal.ToVector3();
			}
		}
	}
}
