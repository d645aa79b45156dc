/*
 * Keeps a registry of unit templates by id, with their names and the list of registered ids,
 * filled by AddUnitType and emptied by Clear. Derived classes create entities from the registered
 * templates.
 */
using System.Collections.Generic;
using battle;
using Pf;
using battle.Common;
using battle.Templates;
using battle.EntityEngine;
using models.content;

namespace battle.Utilities 
{
    public abstract class UnitTypeHelperBase
    {
        public abstract Entity Create(HexGrid searchGrid, int unitId, BattleEngine engine, int team, int seekingTeam, Vector2i position);

        public List<int> UnitsIds = new List<int>();
        protected Dictionary<int, ITemplateUnit> templateForIdMapping = new Dictionary<int, ITemplateUnit>();
        private Dictionary<int, string> nameForIdMapping = new Dictionary<int, string>();

        public string NameForId(int unitId)
        {
            // An unknown id throws KeyNotFoundException.
            return nameForIdMapping[unitId];
        }

        public models.content.UnitModel GetStatsForId(int unitId)
        {
            // An unknown id returns null. SetStatsForId quietly ignores one.
            if (templateForIdMapping.ContainsKey(unitId))
            {
                var template = templateForIdMapping[unitId];
                return template.GetStats();
            }

            return null;
        }

        public void SetStatsForId(int unitId, models.content.UnitModel stats)
        {
            if (templateForIdMapping.ContainsKey(unitId))
            {
                var template = templateForIdMapping[unitId];
                template.SetStats(stats);
            }
        }

        public void AddUnitType(int unitId, string name, ITemplateUnit template)
        {
            // The name is set on the template first. Dictionary.Add then throws on a duplicate id,
            // so each id can be registered once until Clear is called.
            template.SetName(name);
            nameForIdMapping.Add(unitId, name);
            templateForIdMapping.Add(unitId, template);
            UnitsIds.Add(unitId);
        }

        public void Clear()
        {
            nameForIdMapping.Clear();
            templateForIdMapping.Clear();
            UnitsIds.Clear();
        }
    }
}
