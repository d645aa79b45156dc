/*
 * Creates battle entities by looking up the template registered for a unit id and asking it to
 * build the entity. An id that was never registered throws KeyNotFoundException.
 */
using battle;
using Pf;
using battle.Common;
using battle.Templates;
using battle.EntityEngine;

namespace battle.Utilities 
{
    public class UnitTypeHelper : UnitTypeHelperBase
    {
        public override battle.EntityEngine.Entity Create(Pf.HexGrid searchGrid, int unitId, BattleEngine engine, int team, int seekingTeam, Vector2i position)
        {
            var template = templateForIdMapping[unitId];
            Entity entity = template.Create(searchGrid, engine, team, seekingTeam, position);
            return entity;
        }
    }
}
