/*
 * Applies per-target health changes and turns the removal of team-1 entities into resource
 * rewards. SetBattleEngine precomputes the enemy side's health pool, tower count, unit count and
 * summed levels. It reads these from the level definition in PVE, or from the enemy defense in
 * PVP, and fixes the reward pool from the battle's enemy resources. Update ticks every
 * ComponentModificatorHealthTarget entity, applies scaled damage or healing to its target and
 * tracks damage to the team-1 nexus; once damage_percent reaches 50, it pays a star.
 * EntityDetached reports team-1 removals to deathCallback and pays a share of the pool through
 * resourcesCallback. SetBattleEngine must run before either of the other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using battle.Components;
using battle.EntityEngine;
using battle.Utilities;
using UnityEngine;

namespace battle.Systems
{
	//--------------------------------------------------------
	public sealed class SystemModificatorHealth2Target: ISystem
	{
		/// <summary>
		/// The full reward pool fixed in SetBattleEngine; each per-entity share is computed from
		/// it. It is replaced with an empty Resources once the nexus pays out.
		/// </summary>
		private Resources          total;
		/// <summary>
		/// The pool still unpaid. Each share and star is subtracted from it, and whatever is left
		/// is paid in one piece when the nexus is removed.
		/// </summary>
		private Resources          nexus;
		/*можно используя эти переменные для динамиского расчета в любой момент*/
		private int                total_level_of_units   = 0;
		/// <summary>
		/// The sum of 1 + health grade + damage grade + speed grade over all counted towers; it is
		/// the PVP divisor for tower shares.
		/// </summary>
		private int                total_level_of_towers  = 0;
		/// <summary>
		/// The enemy nexus health plus the health of every counted unit and tower; it is the
		/// denominator of damage_percent.
		/// </summary>
		private long               total_health           = 0;
		/// <summary>
		/// Starts equal to total_health. It drops by nexus damage deltas and by the max health of
		/// each removed team-1 non-nexus entity, and is set to zero when the nexus is removed.
		/// </summary>
		private long               current_health         = 0;
		private int                total_towers_count     = 0;
		/// <summary>
		/// Counts down as towers are removed; the removal that brings it to zero or below earns a
		/// star.
		/// </summary>
		private int                current_towers_count   = 0;
		/// <summary>
		/// The number of PVE enemy units counted at setup; it is the divisor for per-unit gold and
		/// experience in PVE.
		/// </summary>
		private int                pve_units_count        = 0;		
		/// <summary>
		/// Makes sure the nexus pool is paid out only once.
		/// </summary>
		private bool               nexus_has_been_destroyed = false;
		/// <summary>
		/// Makes sure the fifty-percent star is paid out only once.
		/// </summary>
		private bool               fifty_percent_has_been_damaged = false;
		private BattleEngine       battleEngine;
		private Action<Entity>     deathCallback;	
		private Action<Resources>  resourcesCallback;
		
		public SystemModificatorHealth2Target(System.Action<Entity> deathCallback, System.Action<Resources> resourcesCallback)
		{
			this.deathCallback     = deathCallback;
			this.resourcesCallback = resourcesCallback;
		}
		/// <summary>
		/// Example: total_health 1000 and current_health 350 give 100*350/1000 = 35, so the
		/// property returns 65. The arithmetic is done in long, and the result is 0 when
		/// total_health is zero or negative.
		/// </summary>
		public int damage_percent {
			get 
			{
				if(total_health <= 0)
					return 0;
				return (100 - (int)(100  * current_health / total_health));
			}
		}
		
		//-----------------------------------------------------------------------------------
		public void SetBattleEngine (BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
			//------------------------------------------------
			total_health          = 0;
			total_towers_count    = 0;
			total_level_of_units  = 0;
			total_level_of_towers = 0;
			// PVE applies when a level exists and its levelId is not int.MaxValue; every other
			// case goes through the PVP branch.
			if(battleEngine.level != null && battleEngine.level.levelId != int.MaxValue) // PVE
			{
				pve_units_count = 0;
				total_health = battleEngine.level.enemyNexus.health;
				if(battleEngine.level.initUnits != null)
				{
					pve_units_count = battleEngine.level.initUnits.Count;
					foreach(var item in battleEngine.level.initUnits)
					{
						// Each unit adds 1 plus its three grade values to the level sum. For
						// example, grades 2, 1 and 0 add 4. It also adds its health at the health
						// grade to the pool.
						int unit_grade_health_1 = battleEngine.GetUnitGradeHealth(item.id, 1);
						int unit_grade_damage_1 = battleEngine.GetUnitGradeDamage(item.id, 1);
						int unit_grade_speed_1  = battleEngine.GetUnitGradeSpeed (item.id, 1);
						total_level_of_units    += 1 + unit_grade_health_1 + unit_grade_damage_1 + unit_grade_speed_1;
						var stats = battleEngine.unitTypeHelper.GetStatsForId(item.id);
						total_health += stats.GetHealth(unit_grade_health_1);
					}
				}
				// Estimates how many wave units can spawn within the battle by cycling through the
				// sequence against a budget of timeLimit + waveDelay. Each unit costs
				// spawnPrice*waveDelay and each wave costs 300 more. Example: timeLimit 1000,
				// waveDelay 100, and one wave of two units with spawnPrice 2. The budget goes
				// 1100, 900, 700, then 400 after the wave; on the second pass it goes 200, 0, then
				// -300, so four units are counted.
				if( battleEngine.level.sequence != null && battleEngine.level.sequence.Count > 0 )
				{
					var waveDelay = BattleEngine.GetEnergyTimerDurationByLevel(battleEngine.level.levelId);
					int battleDuration = battleEngine.timeLimit + waveDelay;
					while(battleDuration > 0)
					{
						foreach (var sq in battleEngine.level.sequence)
						{
							int wave_total_health = 0;
							int wave_total_units = sq.Units.Length;
							foreach(var unit_id in sq.Units)
							{
								int unit_grade_health_1 = battleEngine.GetUnitGradeHealth(unit_id, 1);
								int unit_grade_damage_1 = battleEngine.GetUnitGradeDamage(unit_id, 1);
								int unit_grade_speed_1  = battleEngine.GetUnitGradeSpeed (unit_id, 1);
								total_level_of_units    += 1 + unit_grade_health_1 + unit_grade_damage_1 + unit_grade_speed_1;
								var unitModel = battleEngine.unitTypeHelper.GetStatsForId(unit_id);
								wave_total_health += unitModel.GetHealth(unit_grade_health_1);
								battleDuration    -= unitModel.spawnPrice * waveDelay;
								// A wave that overruns the budget adds no health or unit count,
								// but the levels its units already added to total_level_of_units
								// stay in the sum.
								if(battleDuration < 0)
								{
									wave_total_health = 0;
									wave_total_units = 0;
									break;
								}
							}
							pve_units_count += wave_total_units;
							total_health    += wave_total_health;
							battleDuration  -= 300;
							if(battleDuration <= 0)
								break;
						}
					}
				}
				if(battleEngine.level.towers != null)
				{
					// In PVE, the tower count is simply the number of tower entries in the level.
					total_towers_count = battleEngine.level.towers.Count;
					foreach(var item in battleEngine.level.towers)
					{
						int unit_grade_health_1 = battleEngine.GetUnitGradeHealth(item.id, 1);
						int unit_grade_damage_1 = battleEngine.GetUnitGradeDamage(item.id, 1);
						int unit_grade_speed_1  = battleEngine.GetUnitGradeSpeed (item.id, 1);
						total_level_of_towers   += 1 + unit_grade_health_1 + unit_grade_damage_1 + unit_grade_speed_1;
						var stats = battleEngine.unitTypeHelper.GetStatsForId(item.id);
						total_health += stats.GetHealth(unit_grade_health_1);
					}
				}
			}
			else // PVP
			{   /* e.g. total level of units == (level == 1) + (health 1 == 0) + (damage 1 == 0) + (speed 1 == 0)
				 * e.g. total level of towers == (level == 1) + (health 1 == 0) + (damage 1 == 0) + (speed 1 == 0)
				 * e.g. need to get 100 gold, 30 exp for 1-full-health-upgraded unit, 1 tower, 1-full-health-upgraded tower
				 *      that means unit_reward = 50 gold, 30 exp and tower_reward = 50 gold, 30 exp, 
				 * e.g. total gold = 120% -1upgradedfullhealthunits- + 80% -1upgradedfullhealthtower-
				 * e.g. 100% gold == 84% gold for 1-full-health-upgraded unit + 16% gold for 1-full-health-upgraded tower.
				 */
				if(battleEngine.level != null)
				{
					// The PVP nexus health comes from the level when there is one; otherwise it
					// comes from the battle, with 0 if that value is null.
					total_health = battleEngine.level.enemyNexus.health;
				}
				else
				{
					total_health = battleEngine.battle.enemyNexusHealth ?? 0;
				}
				if(battleEngine.battle.enemyDefense != null)
				{
					if(battleEngine.battle.enemyDefense.objects != null)
						foreach (var item in battleEngine.battle.enemyDefense.objects)
						{
							if(item == null)
								continue;
							// Only defense objects of the tower node type are counted; other
							// object types add nothing.
							if(item.object_type != (int)models.user.defense.DefenseModel.NodeType.tower)
								continue;
							int unit_grade_health_1 = battleEngine.GetUnitGradeHealth(item.object_id, 1);
							int unit_grade_damage_1 = battleEngine.GetUnitGradeDamage(item.object_id, 1);
							int unit_grade_speed_1  = battleEngine.GetUnitGradeSpeed (item.object_id, 1);
							total_level_of_towers   += 1 + unit_grade_health_1 + unit_grade_damage_1 + unit_grade_speed_1;
							var stats = battleEngine.unitTypeHelper.GetStatsForId(item.object_id);
							total_health += stats.GetHealth(unit_grade_health_1);
							total_towers_count ++;
						}
					// Unlike PVE waves, every unit in every PVP defense wave is counted, with no
					// time budget applied.
					if(battleEngine.battle.enemyDefense.waves != null)
					foreach(var wave in battleEngine.battle.enemyDefense.waves)
					{
						foreach(var item in wave.units)
						{
							int unit_grade_health_1 = battleEngine.GetUnitGradeHealth(item, 1);
							int unit_grade_damage_1 = battleEngine.GetUnitGradeDamage(item, 1);
							int unit_grade_speed_1  = battleEngine.GetUnitGradeSpeed (item, 1);
							total_level_of_units   += 1 + unit_grade_health_1 + unit_grade_damage_1 + unit_grade_speed_1;
							var stats = battleEngine.unitTypeHelper.GetStatsForId(item);
							total_health += stats.GetHealth(unit_grade_health_1);
						}
					}
				}
			}
			//------------------------------------------------
			current_health = total_health;
			current_towers_count = total_towers_count;
			//------------------------------------------------
			total = new Resources
			{
				gold       = battleEngine.battle.enemyGold,
				wood       = battleEngine.battle.enemyWood,
				stone      = battleEngine.battle.enemyStone,
				experience = battleEngine.battle.rewardExp ?? 0,
				star       = 3
			};
			// A separate object holding the same values, so that subtracting payouts from nexus
			// leaves total unchanged for later share calculations.
			nexus = new Resources
			{
				gold       = total.gold,
				wood       = total.wood,
				stone      = total.stone,
				experience = total.experience,
				star       = total.star
			};
		}
		//-------------------------------------------------
		public void EntityAttached (Entity entity)
		{
		}
		//-------------------------------------------------
		public void EntityDetached (Entity entity)
		{
			var log = battleEngine.battleLog;

			// Only team-1 entities are handled. deathCallback fires for every one of them,
			// including the nexus, before any reward logic runs.
			var team = entity.GetComponent<ComponentTeam>();
			if(team != null && team.number == 1)
			{
				if(deathCallback != null)
					deathCallback(entity);
				if(resourcesCallback != null)
				{
					if(entity.GetComponent<ComponentNexusMarker>() != null)
					{
						// The first time a nexus is removed, current_health is set to 0 so the
						// logged damage_percent reads 100, and whatever is left in the pool is
						// paid out. Both pools are then emptied, so the positive-amount checks
						// below pay nothing for any later removal.
						if(nexus_has_been_destroyed == false)
						{
							current_health = 0;
							nexus_has_been_destroyed = true;
							nexus.reason = (int)ResourceGainReason.nexus_death;
							log.AppendLine("resourcesCallback, " + ((ResourceGainReason)nexus.reason).ToString());
							log.AppendLine("damage_percent: " + damage_percent);							
							log.AppendLine("gold: " + nexus.gold + ", wood: " + nexus.wood + ", stone: " + nexus.stone + ", experience: " + nexus.experience + ", star: " + nexus.star);
							resourcesCallback(nexus); // deliver current nexus resources
							total = new Resources();
							nexus = new Resources();
						}
					}
					else
					{
						var health = entity.GetComponent<ComponentHealth>();
						if(health != null)
						{
							// The entity's max health is subtracted, not its remaining health, and
							// the result is floored at zero.
							current_health = Math.Max(0, current_health - health.max);
						}
						var tagTower = entity.GetComponent<ComponentTowerMarker>();
						bool isTower = (null != tagTower);
						var model = entity.GetComponent<ComponentAiModel>();
						var gained = new Resources();
						//----------------------------
						if(battleEngine.level != null && battleEngine.level.levelId != int.MaxValue) // PVE
						{
							// PVE shares are equal for every unit. Example: total.gold 1000,
							// unitRewardPercent 60 and pve_units_count 20 give 1000*60/(100*20) =
							// 30 gold. Units pay gold, towers pay wood and stone, and both pay
							// experience, each only while that amount remains in the pool.
							if(nexus.gold > 0 && !isTower)
							{
								gained.gold = total.gold * battleEngine.town.unitRewardPercent / (100 *  pve_units_count);
								log.AppendLine("total.gold " + total.gold);
								log.AppendLine("battleEngine.town.unitRewardPercent " + battleEngine.town.unitRewardPercent);
								log.AppendLine("pve_units_count " + pve_units_count);
								log.AppendLine("unit resources.gold = " + 
									total.gold + "*" + battleEngine.town.unitRewardPercent + "/ (100 *" +	pve_units_count + ")");
							}
							if(nexus.wood > 0 && isTower)
							{
								gained.wood = total.wood * battleEngine.town.towerRewardPercent / (100 *  total_towers_count);
								log.AppendLine("total.wood " + total.wood);
								log.AppendLine("battleEngine.town.towerRewardPercent " + battleEngine.town.towerRewardPercent);
								log.AppendLine("total_towers_count " + total_towers_count);
								log.AppendLine("tower resources.wood = " + 
									total.wood + "*" + battleEngine.town.towerRewardPercent + "/ (" + 
										100 + "*" +	total_towers_count + ")");
							}
							if(nexus.stone > 0 && isTower)
							{	gained.stone = total.stone * battleEngine.town.towerRewardPercent / (100 *  total_towers_count);
								log.AppendLine("total.stone " + total.stone);
								log.AppendLine("battleEngine.town.towerRewardPercent " + battleEngine.town.towerRewardPercent);
								log.AppendLine("total_towers_count " + total_towers_count);
								log.AppendLine("tower resources.stone = " + 
									total.stone + "*" + battleEngine.town.towerRewardPercent + "/ (100 *" +	total_towers_count + ")");
							}
							if(nexus.experience > 0)
							{
								if(isTower)
								{
									gained.experience = total.experience * battleEngine.town.towerExpPercent / (100 *  total_towers_count);
								log.AppendLine("total.experience " + total.experience);
								log.AppendLine("battleEngine.town.towerExpPercent " + battleEngine.town.towerExpPercent);
								log.AppendLine("total_towers_count " + total_towers_count);
								log.AppendLine("tower resources.experience = " + 
									total.experience + "*" + battleEngine.town.towerExpPercent + "/ (100 *" +	total_towers_count + ")");
								}
								else
								{
									gained.experience = total.experience * battleEngine.town.unitExpPercent / (100 *  pve_units_count);
								log.AppendLine("total.experience " + total.experience);
								log.AppendLine("battleEngine.town.unitExpPercent " + battleEngine.town.unitExpPercent);
								log.AppendLine("pve_units_count " + pve_units_count);
								log.AppendLine("unit resources.experience = " + 
									total.experience + "*" + battleEngine.town.unitExpPercent + "/ (100 *" + pve_units_count + ")");
								}
							}
							gained.star = 0;			
						}
						else // PVP
						{
							// PVP shares are weighted by the entity's model level. Example:
							// total.gold 1000, level 4, unitRewardPercent 80 and
							// total_level_of_units 40 give 1000*4*80/(100*40) = 80 gold. Integer
							// division truncates.
							if(nexus.gold > 0 && !isTower)
							{	gained.gold = total.gold * model.level * battleEngine.town.unitRewardPercent / (100 *  total_level_of_units);
								log.AppendLine("total.gold " + total.gold);
								log.AppendLine("model.level " + model.level);
								log.AppendLine("battleEngine.town.unitRewardPercent " + battleEngine.town.unitRewardPercent);
								log.AppendLine("total_level_of_units " + total_level_of_units);
								log.AppendLine("unit resources.gold = " + 
									total.gold + "*" + model.level + "*" + battleEngine.town.unitRewardPercent + "/ (100 *" +	total_level_of_units + ")");
							}
							if(nexus.wood > 0 && isTower)
							{   gained.wood = total.wood * model.level * battleEngine.town.towerRewardPercent / (100 *  total_level_of_towers);
								log.AppendLine("total.wood " + total.wood);
								log.AppendLine("model.level " + model.level);
								log.AppendLine("battleEngine.town.towerRewardPercent " + battleEngine.town.towerRewardPercent);
								log.AppendLine("total_level_of_towers " + total_level_of_towers);
								log.AppendLine("tower resources.wood = " + 
									total.wood + "*" + model.level + "*" + battleEngine.town.towerRewardPercent + "/ (100 *" + total_level_of_towers + ")");
							}
							if(nexus.stone > 0 && isTower)
							{	gained.stone = total.stone * model.level * battleEngine.town.towerRewardPercent / (100 *  total_level_of_towers);
								log.AppendLine("total.stone " + total.stone);
								log.AppendLine("model.level " + model.level);
								log.AppendLine("battleEngine.town.towerRewardPercent " + battleEngine.town.towerRewardPercent);
								log.AppendLine("total_level_of_towers " + total_level_of_towers);
								log.AppendLine("tower resources.stone = " + 
									total.stone + "*" + model.level + "*" + battleEngine.town.towerRewardPercent + "/ (100 *" + total_level_of_towers + ")");
							}
							if(nexus.experience > 0)
							{
								if(isTower)
								{	gained.experience = total.experience * model.level * battleEngine.town.towerExpPercent / (100 *  total_level_of_towers);
									log.AppendLine("total.experience " + total.experience);
									log.AppendLine("model.level " + model.level);
									log.AppendLine("battleEngine.town.towerExpPercent " + battleEngine.town.towerExpPercent);
									log.AppendLine("total_level_of_towers " + total_level_of_towers);
									log.AppendLine("tower resources.experience = " + 
										total.experience + "*" + model.level + "*" + battleEngine.town.towerExpPercent + "/ (100 *" + total_level_of_towers + ")");
								}
								else
								{	gained.experience = total.experience * model.level * battleEngine.town.unitExpPercent / (100 *  total_level_of_units);
									log.AppendLine("total.experience " + total.experience);
									log.AppendLine("model.level " + model.level);
									log.AppendLine("battleEngine.town.unitExpPercent " + battleEngine.town.unitExpPercent);
									log.AppendLine("total_level_of_units " + total_level_of_units);
									log.AppendLine("unit resources.experience = " + 
										total.experience + "*" + model.level + "*" + battleEngine.town.unitExpPercent + "/ (100 *" + total_level_of_units + ")");
								}
							}
							gained.star = 0;			
						}
						//----------------------------
						if(isTower)
						{
							// The removal that brings the tower count to zero or below earns a
							// star, if any are left, and reports destroyed_towers instead of
							// tower_death.
							current_towers_count--;
							if(current_towers_count <= 0)
							{
								gained.star = nexus.star > 0 ? 1 : 0;
								gained.reason = (int)ResourceGainReason.destroyed_towers;
							}
							else
							{
								gained.reason = (int)ResourceGainReason.tower_death;
							}
						}
						else
						{
							// A unit counts as killed only when its share included some gold.
							if(gained.gold > 0)
								gained.killed = 1;
							gained.reason = (int)ResourceGainReason.unit_death;
						}
						//----------------------------
						log.AppendLine("resourcesCallback, " + ((ResourceGainReason)gained.reason).ToString());
						log.AppendLine("damage_percent: " + damage_percent);							
						log.AppendLine("gold: " + gained.gold + ", wood: " + gained.wood + ", stone: " + gained.stone + ", experience: " + gained.experience + ", star: " + gained.star);
						resourcesCallback(gained);
						//----------------------------ост. ресурсов
						nexus.gold       = Math.Max(0, nexus.gold - gained.gold);
						nexus.wood       = Math.Max(0, nexus.wood - gained.wood);
						nexus.stone      = Math.Max(0, nexus.stone - gained.stone);
						nexus.experience = Math.Max(0, nexus.experience - gained.experience);
						nexus.star       = Math.Max(0, nexus.star - gained.star);
					}
				}
			}
		}
		//--------------------------------------------------------
		public void Update ()
		{
			var engine = battleEngine.engine;
			var log = battleEngine.battleLog;

			// Finished target entities are collected here and detached after the scan, so
			// engine.entities is not changed while it is being enumerated.
			var entitiesToDelete = new List<Entity> ();
			foreach (var item in engine.entities)
			{
				var modificator = item.GetComponent<ComponentModificatorHealthTarget>();
				if(modificator == null)
					continue;
					
				if(modificator.attacker != null)
				{
					// если атакующий юнит взорвался, то наносить дамаг не нужно
					// дамаг наносит взрыв снаряда, а не юнита, мы даже не знаем, какой это был юнит
					var speedModificator = modificator.attacker.GetComponent<ComponentAi>();
					// These checks apply only while the attacker's interruptTimer is positive. The
					// entity is dropped if the attacker is in the Attack state, has no health
					// left, or its sensor reports outOfRange. Otherwise, a speedMod of zero pauses
					// the timer.
					if(speedModificator.interruptTimer > 0)
					{
						if((ComponentAi.State)speedModificator.state == ComponentAi.State.Attack)
					    {
							entitiesToDelete.Add(item);
							continue;
						}
						// если атака взорвавшегося юнита была уже запущена и только ожидается ее выстрел,
						// то эта атака и бомба при взрыве восстановят юниту не 0, а по дамагу взрыва бомбы
						var healthModificator = modificator.attacker.GetComponent<ComponentHealth>();
						if(healthModificator != null)
						if(healthModificator.Current <= 0)
					    {
							entitiesToDelete.Add(item);
							continue;
						}
						// аналогично если использовали каст 5-го заклинания, чтобы фэйковый юнит нанес дамаг Взрыва
						var outOfRangeModificator = modificator.attacker.GetComponent<ComponentAiSensor>();
						if(outOfRangeModificator.outOfRange == true)
					    {
							entitiesToDelete.Add(item);
							continue;
						}
						if(speedModificator.speedMod == 0) // если юнит прошел момент приближения и встал торчком - то он не теряет своего здоровья
							continue;
					}
				}
				//---------------------------
				modificator.elapsed += 10;
				
				// Uses the same timing as the area stage: the timer adds 10 per Update and fires
				// when it reaches delay. After the first firing, delay becomes repeatPeriod.
				if(modificator.elapsed < modificator.delay) 
					continue;
					
				modificator.elapsed -= modificator.delay;
				modificator.delay = modificator.repeatPeriod;
				
				//---------------------------
				var aoeHealth = modificator.target.GetComponent<ComponentHealth>();
				// If the target has no health component or is already at zero or below, the entity
				// is removed without applying anything.
				if(aoeHealth == null || aoeHealth.Current <= 0)
				{
					entitiesToDelete.Add(item);
					continue;
				}
				
				var unitModel = modificator.target.GetComponent<ComponentAiModel>();
				var receptivity = modificator.target.GetComponent<ComponentModificatorReceptivityTarget>();
				int melee = modificator.meleePower;
				// Only negative powers are scaled, by the target's receptivity modifier and then
				// by its model's receptivity; positive values pass through unchanged. Example:
				// melee -100 with a receptivity percent of 50 and meleeReceptivity 80 gives -50,
				// then -40.
				if(melee < 0)
				{	// получаемый дамаг для юнита тоже зависит от того,
					// смягчает его зелье или сенсетивити-скилл - SK_Manastrix
					if(receptivity != null) 
						melee = melee * receptivity.percent / 100;
					melee = melee * unitModel.stats.meleeReceptivity / 100;
				}
				int range = modificator.rangePower;
				if(range < 0)
				{
					if(receptivity != null) 
						range = range * receptivity.percent / 100;
					range = range * unitModel.stats.rangeReceptivity / 100;
				}
				int magic = modificator.magicalPower;
				if(magic < 0)
				{
					if(receptivity != null) 
						magic = magic * receptivity.percent / 100;
					magic = magic * unitModel.stats.magicalReceptivity / 100;
				}
				int delta = melee + range + magic;
				
				// Damage to the team-1 nexus lowers current_health right away, while other
				// entities count against it only when they are removed.
				if( modificator.target.GetComponent<ComponentNexusMarker>() != null)
				{
					var team = modificator.target.GetComponent<ComponentTeam>();
					if(team != null && team.number == 1)
					{
						current_health = Math.Max(current_health + delta, 0);
					}
				}
				//--------------
				aoeHealth.Current += delta;
				modificator.repetitions_counter ++;
				modificator.repetitions --;
				if(modificator.repetitions <= 0)
				{
					entitiesToDelete.Add(item);
				}
				
				// кастуем заклинание - "паралич"
				if(modificator.repetitions_counter == 1)
				{
					if(modificator.spellId == (int)models.enums.SpellIdEnum.ENTANGLEMENT
					|| modificator.spellId == (int)models.enums.SpellIdEnum.BOMBING)
					{
						if(modificator.target.GetComponent<ComponentTowerMarker>() == null)
						{
							var ai = modificator.target.GetComponent<ComponentAi>();
							ai.state = ComponentAi.State.IdleAction;
							ai.stateChange = true;
							//--------------------------
							var speedMod = modificator.target.GetComponent<ComponentModificatorSpeedTarget>();
							if(speedMod == null)
							{
								speedMod = new ComponentModificatorSpeedTarget();
								modificator.target.AttachComponent<ComponentModificatorSpeedTarget>(speedMod);
							}
							speedMod.spellId = -1;
							speedMod.duration = 300;
							speedMod.percent = 0;
						}
					}
				}
			}
			foreach (var entity in entitiesToDelete)
			{
				engine.DetachEntity(entity);
			}
			entitiesToDelete.Clear();	
			//______________________________________________________
			if(!fifty_percent_has_been_damaged && damage_percent >= 50)
			{
				fifty_percent_has_been_damaged = true;
				Resources gained = new Resources
				{
					star = nexus.star > 0? 1: 0
				};
				gained.reason = (int)ResourceGainReason.fifty_percent_health_damage;
				//----------------------------
				log.AppendLine("resourcesCallback, " + ((ResourceGainReason)gained.reason).ToString());
				log.AppendLine("damage_percent: " + damage_percent);							
				log.AppendLine("gold: " + gained.gold + ", wood: " + gained.wood + ", stone: " + gained.stone + ", experience: " + gained.experience + ", star: " + gained.star);
				resourcesCallback(gained);
				nexus.star = Math.Max(0, nexus.star - gained.star);
			}
		}
		
		/// <summary>
		/// Stored as an int in Resources.reason and logged by name.
		/// </summary>
		public enum ResourceGainReason
		{
			none = 0, unit_death, tower_death, destroyed_towers, 
			fifty_percent_health_damage, nexus_death
		}
		
		/// <summary>
		/// The payload passed to resourcesCallback: amounts gained, a reason code, and killed,
		/// which is set to 1 for a unit kill that paid gold.
		/// </summary>
		public class Resources
		{
			public int reason     {get; set;}
			public int gold       {get; set;}
			public int wood       {get; set;}
			public int stone      {get; set;}
			public int experience {get; set;}
			public int star       {get; set;}
			public int killed     {get; set;}
			
			/// <summary>
			/// Compares the amounts and killed but not reason.
			/// </summary>
			public override bool Equals(object obj)
			{
				var other = (Resources)obj;
				if(other.gold != gold)
					return false;
				if(other.wood != wood)
					return false;
				if(other.stone != stone)
					return false;
				if(other.experience != experience)
					return false;
				if(other.star != star)
					return false;
				if(other.killed != killed)
					return false;
				return true;
			}
		}
	}
}
