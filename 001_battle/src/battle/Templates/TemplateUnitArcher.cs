/*
 * Builds a mobile unit that attacks both at range and in melee, from the UnitModel given to
 * SetStats. Create reads the health, damage and speed grades from BattleEngine. They scale health,
 * attack powers and movement period, and level is 1 plus all three grades. The entity gets AI,
 * sensor, path agent, motion, blocking transform with a team-specific node type, team, and both
 * ranged and melee health-actor components. CreateVisual reads the speed grade again to set the
 * animator's movement blending, plus both attack animation speeds. SetStats must be called before
 * either method.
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
    public sealed class TemplateUnitArcher : 
        ITemplateUnit
    {
        /// <summary>
        /// Unit data for both methods. It must be set before Create or CreateVisual runs.
        /// </summary>
        private UnitModel stats;
        private string name;
		
        public TemplateUnitArcher()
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
            // The speed grade changes the movement period and also adds to the level.
            var gradeS = engine.GetUnitGradeSpeed(stats.unitId, team);
            aiModel.movementPeriod = stats.GetMovementPeriod(gradeS);
            aiModel.meleePeriod = stats.meleePeriod;
            aiModel.rangePeriod = stats.rangePeriod;
            // Grades 1, 2 and 1 give level 5.
            aiModel.level = 1 + gradeH + gradeD + gradeS;
            aiModel.sensorNearSquared = (stats.sensorRadiusNear * stats.sensorRadiusNear);
            aiModel.sensorFarSquared = (stats.sensorRadiusFar * stats.sensorRadiusFar);
            // Both the melee and range distances are squared, so this unit can be given either
            // kind of attack range.
            aiModel.meleeDistanceSquared = (stats.meleeDistance * stats.meleeDistance);
            aiModel.rangeDistanceSquared = (stats.rangeDistance * stats.rangeDistance);
            // The AI type is Archer, and both melee and range timing are set.
            aiModel.type = ComponentAiModel.Type.Archer;
            aiModel.targetTeamNumber = seekingTeam;
            entity.AttachComponent(aiModel);
            
            entity.AttachComponent(new ComponentHealth(health));
            entity.AttachComponent(new ComponentAi());
            entity.AttachComponent(new ComponentAiSensor());
            entity.AttachComponent(new ComponentAiPathAgent());

            var transform = new ComponentTransform();
            transform.blocking = true;
            transform.Position = position;
            // The node type is indexed by team, so team must be 0 or 1. Team 0 gets Neutral or
            // LeftTeam, which is 3, and team 1 gets Neutral or RightTeam, which is 5.
            transform.type = GridNodeTypeByTeam.types[team];
            entity.AttachComponent(transform);

            entity.AttachComponent(new ComponentUnityMotion());
            
            entity.AttachComponent(new ComponentTeam((sbyte)team));
            
            // Both the ranged and the melee health actors are attached, so the unit can damage in
            // either mode.
            var changeHealthRange = new ComponentAiActorChangeHealthRange();
            entity.AttachComponent(changeHealthRange);

            var changeHealth = new ComponentAiActorChangeHealthMelee();
            entity.AttachComponent(changeHealth);
            
            return entity;
        }
        
        public void CreateVisual(Entity entity, HexGrid searchGrid, BattleEngine engine, int team, int seekingTeam, Vector2i position)
        {
            // Read again here because CreateVisual does not use anything computed in Create.
            var gradeS = engine.GetUnitGradeSpeed(stats.unitId, team);
            // Mathf.Lerp clamps its fraction to 0..1, so speed grades of 5 and above give the
            // maximum blending. With min 80, max 120 and grade 2, the fraction is 0.4, which gives
            // 96, stored as 0.96.
            entity.AttachComponent(new ComponentUnityAnimator {
                movementBlending = Mathf.Lerp(stats.movementBlendingPercentMin, stats.movementBlendingPercentMax, gradeS / 5f) / 100f,
                meleeSpeedScale = stats.animationSpeedPercentMelee / 100f, 
                rangeSpeedScale = stats.animationSpeedPercentRange / 100f});

            entity.AttachComponent(new ComponentUnityHealth());
            entity.AttachComponent(new ComponentUnityGameObject());
        }
    }
}
