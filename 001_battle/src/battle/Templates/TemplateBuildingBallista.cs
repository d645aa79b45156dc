/*
 * Builds a stationary ranged tower entity for the battle engine. Create assembles the logic
 * components, with the AI model taking the stats, the team-specific range power and the team it
 * targets, while CreateVisual adds only the Unity animator and game object components to an entity
 * made earlier. SetName and SetStats must be called before Create, since both values are read
 * there.
 */
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Pathfinding;
using Pf;
using models.content;

namespace battle.Templates
{
	public sealed class TemplateBuildingBallista : ITemplateUnit
	{
		private UnitModel stats;
		private string name;

		public TemplateBuildingBallista()
		{
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public UnitModel GetStats()
		{
			return stats;
		}

		public void SetStats(UnitModel stats)
		{
			this.stats = stats;
		}

		public Entity Create(HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position)
		{
			var entity = new Entity(name);
			
			var componentAiModel = new ComponentAiModel();
			// The damage grade is looked up per team, so the same stats can hit differently for each
			// side.
			componentAiModel.powerRange = stats.GetRangePower(engine.GetUnitGradeDamage(stats.unitId, team));
			componentAiModel.stats = stats;
			// The cast keeps the low 8 bits, so team numbers must lie in -128..127 to pass through
			// unchanged.
			componentAiModel.targetTeamNumber = (sbyte) seekingTeam;
			entity.AttachComponent(componentAiModel);

			entity.AttachComponent(new ComponentAi());
			entity.AttachComponent(new ComponentAiSensor());
			entity.AttachComponent(new ComponentTowerMarker());
			
			var componentTransform = new ComponentTransform();
			// This is the logic grid coordinate; rendering systems convert it to a world position
			// through the search grid.
			componentTransform.Position = position;
			entity.AttachComponent(componentTransform);

			entity.AttachComponent(new ComponentAiActorChangeHealthRange());

			return entity;
		}

		public void CreateVisual(Entity entity, HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position)
		{
			entity.AttachComponent(new Rendering.Components.ComponentUnityAnimator());
			entity.AttachComponent(new Rendering.Components.ComponentUnityGameObject());
		}
	}
}
