/*
 * Unit template contract: a named holder of UnitModel stats that builds an Entity for a team at a
 * hex-grid position.
 */
using battle.EntityEngine;
using battle.Common;
using Pf;
using models.content;
using battle;
namespace battle.Templates
{
	public interface ITemplateUnit
	{
		string GetName();
		void SetName(string name);
		UnitModel GetStats();
		void SetStats(UnitModel stats);
		Entity Create(HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position);
		/// <summary>
		/// Takes the same arguments as Create, plus an existing Entity to work on.
		/// </summary>
		void CreateVisual(Entity entity, HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position);
	}
}
