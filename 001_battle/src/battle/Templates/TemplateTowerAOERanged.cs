/*
 * Builds a stationary ranged tower entity from the UnitModel given to SetStats. Health and all
 * three attack powers are scaled by the team's health and damage grades from BattleEngine, and
 * level is 1 plus both grades. The AI uses range timing and the squared range distance. The entity
 * gets AI, sensor, tower marker, blocking transform, team and ranged health-actor components, with
 * no path agent or motion component. CreateVisual adds Unity animator, health and game object
 * components, with range animation speed converted from percent. SetStats must be called before
 * Create or CreateVisual.
 */
using UnityEngine;
using battle.Components;
using battle.Common;
using battle.EntityEngine;
using battle.Systems;
using models;
using models.content;
using Pf;
using System;
using logic = battle;
using MovementComponent = battle.Components.ComponentAi;
using battle.Utilities;
using Rendering.Components;

namespace battle.Templates
{
    public sealed class TemplateTowerAOERanged : 
        ITemplateUnit
    {
        /// <summary>
        /// Unit data shared by Create and CreateVisual. It must be set through SetStats first.
        /// </summary>
        private UnitModel stats;
        private string name;
        
        public TemplateTowerAOERanged()
        { }

        public string GetName() { return name; }
        public void SetName(string name) { this.name = name; }

        public UnitModel GetStats() { return stats; }
        public void SetStats(UnitModel stats) { this.stats = stats; }
        
        public Entity Create(HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position)
        {
            var entity = new Entity(name);

            var aiModel = new ComponentAiModel();
            aiModel.stats = stats;
            var gradeH = engine.GetUnitGradeHealth(stats.unitId, team);
            var health = stats.GetHealth(gradeH);
            var gradeD = engine.GetUnitGradeDamage(stats.unitId, team);
            aiModel.powerMelee = stats.GetMeleePower(gradeD);
            aiModel.powerRange = stats.GetRangePower(gradeD);
            aiModel.powerMagical = stats.GetMagicalPower(gradeD);
            aiModel.rangePeriod = stats.rangePeriod;
            // Level adds both grades: grades 1 and 1 give level 3.
            aiModel.level = 1 + gradeH + gradeD;
            // Radii are squared here, so a far sensor radius of 4 is stored as 16.
            aiModel.sensorNearSquared = (stats.sensorRadiusNear * stats.sensorRadiusNear);
            aiModel.sensorFarSquared = (stats.sensorRadiusFar * stats.sensorRadiusFar);
            // Only the squared range distance is set; melee distance and melee period stay at
            // their defaults.
            aiModel.rangeDistanceSquared = (stats.rangeDistance * stats.rangeDistance);
            // The AI type is Mage, and attacks go through the ranged health actor attached below.
            aiModel.type = ComponentAiModel.Type.Mage;
            aiModel.targetTeamNumber = seekingTeam;
            entity.AttachComponent(aiModel);
            
            entity.AttachComponent(new ComponentHealth(health));
            entity.AttachComponent(new ComponentAi());
            entity.AttachComponent(new ComponentAiSensor());
            entity.AttachComponent(new ComponentTowerMarker());

            var transform = new ComponentTransform();
            // The tower blocks its cell.
            transform.blocking = true;
            transform.Position = position;
            entity.AttachComponent(transform);
            
            entity.AttachComponent(new ComponentTeam((sbyte)team));
            
            var changeHealth = new ComponentAiActorChangeHealthRange();
            entity.AttachComponent(changeHealth);
            
            return entity;
        }

        public void CreateVisual(Entity entity, HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position)
        {
            // A range animation percent of 80 gives a speed scale of 0.8.
            entity.AttachComponent(new ComponentUnityAnimator {
                rangeSpeedScale = stats.animationSpeedPercentRange / 100f, });

            entity.AttachComponent(new ComponentUnityHealth());
            entity.AttachComponent(new ComponentUnityGameObject());
        }
    }
}
