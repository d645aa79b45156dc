using battle;
using battle.Common;
using battle.EntityEngine;
using battle.Utilities;
using Pf;

namespace Rendering.Utilities
{
	/// <summary>
	/// Unit registry of the scenes that show a battle: every entity is built by its template and
	/// then given the scene components (game object, animator, health bar) by CreateVisual.
	/// </summary>
	public class UnitTypeHelperVisual : UnitTypeHelperBase
	{
		/// <summary>
		/// An id never added throws KeyNotFoundException, as in UnitTypeHelper.
		/// </summary>
		public override Entity Create(HexGrid searchGrid, int unitId, BattleEngine engine, int team, int seekingTeam, Vector2i position)
		{
			var template = templateForIdMapping[unitId];
			Entity entity = template.Create(searchGrid, engine, team, seekingTeam, position);
			template.CreateVisual(entity, searchGrid, engine, team, seekingTeam, position);
			return entity;
		}
	}
}
