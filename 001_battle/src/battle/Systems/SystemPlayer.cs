/*
 * Keeps one player's side of a battle: energy, unit and spell slots, spell cooldown timers, and
 * one pending request each for a unit spawn, a paid spell and a free spell. The Request methods
 * only store a request. Update ticks all cooldowns, then tries the spawn, the paid spell and the
 * free spell in that order, regenerates energy and advances tick. Each action that goes through
 * attaches a unit or spell entity to the engine and is written into a per-tick frame.
 * GetAndClearPlayerActions hands out those frames with the bought-spell counts and then empties
 * both.
 */
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Utilities;
using models.content;
using models.user.building;
using models.user.spell;
using System.Collections.Generic;

namespace battle.Systems
{
    public class SystemPlayer : ISystem
    {
        private BattleEngine battleEngine;

        /// <summary>
        /// -1 means no pending request; each request is either carried out or discarded by the next
        /// Update.
        /// </summary>
        public int requestedUnitId = -1;
        public int requestedSpellId = -1;
        /// <summary>
        /// (-1, -1) marks no requested position and is restored after each cast.
        /// </summary>
        public Vector2i requestedSpellPosition = new Vector2i(-1, -1);

        public Vector2i requestedFreeSpellPosition = new Vector2i(-1, -1);

        /// <summary>
        /// Frames are keyed by tick, so a spawn and a spell in the same update share one frame.
        /// </summary>
        private Dictionary<int, PlayerActionsFrame> playerActions = new Dictionary<int, PlayerActionsFrame>();
        /// <summary>
        /// Spells bought per id since the last GetAndClearPlayerActions call, seeded by BuySpell.
        /// </summary>
        private Dictionary<int, int> boughtSpells = new Dictionary<int, int>();

        public Vector2i position;
        /// <summary>
        /// Offsets from position used in turn: the first spawn goes to position + (-3, 2), the
        /// second to position + (-3, -2), and the third back to the first.
        /// </summary>
        private Vector2i[] spawnShifts = new Vector2i[]
            {
                new Vector2i(-3, 2),
                new Vector2i(-3, -2)
            };
        private int spawnShiftIndex = 0;

        public int starsCount = 0;

        public int tick = 0;

        public Dictionary<int, UnitSlot> unitSlots;
        public Dictionary<int, SpellSlotModel> spellSlots;

        public Dictionary<int, SpellModel> spellModels;
        public Dictionary<int, Timer> spellCooldowns;

        /// <summary>
        /// energy_float creeps up by 1/energyTimerDuration each update. energy_int only rises by
        /// one when energyTimer completes, and it is the value unit prices are checked against; at
        /// that moment energy_float is snapped back to energy_int.
        /// </summary>
        public float energy_float = 0;
        public int energy_int = 0;
        public float energy { get { return energy_float; } }
        /// <summary>
        /// Neither energyCap nor energyTimerDuration is set by the constructor; both are read on
        /// every Update.
        /// </summary>
        public int energyCap;
        public int energyTimer = 0;
        public int energyTimerDuration;

        public bool requestedFreeSpell = false;
        /// <summary>
        /// The free spell reuses the spell model and cooldown stored under id 5, so spellModels
        /// passed to the constructor must include that id or a requested free spell throws
        /// KeyNotFoundException.
        /// </summary>
        private int requestedFreeSpellId = 5;
        /// <summary>
        /// Tick of the last paid cast; TryCastFreeSpell compares it with tick to defer a free spell
        /// that would share a frame with a paid one.
        /// </summary>
        private int lastSpellCastTick = -1;
        
        /// <summary>
        /// Units and slots are keyed by their id and models by spellId; a duplicate id makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public SystemPlayer(List<UnitSlot> playerUnits, List<SpellModel> spellModels, List<SpellSlotModel> spellSlots, int _energy)
			: base()
        {
            unitSlots = new Dictionary<int,UnitSlot>();
            foreach(var u in playerUnits)
            {
                unitSlots.Add(u.id, u);
            }

            this.spellSlots = new Dictionary<int,SpellSlotModel>();
            foreach (var s in spellSlots)
            {
                this.spellSlots.Add(s.id, s);
            }

            this.spellModels = new Dictionary<int,SpellModel>();
            spellCooldowns = new Dictionary<int, Timer>();
            foreach (var m in spellModels)
            {
                // Energy Cooldown
                int cooldown = m.cooldown;
                // Spell 3 with a caller-supplied slot has its cooldown scaled by its grade
                // multiplier instead of its power, e.g. cooldown 600 with multiplier 120 gives
                // 720. The check runs before slots are created below, so only slots passed in
                // count.
                if (m.spellId == 3 && this.spellSlots.ContainsKey(m.spellId))
                {
                    int powerMult = GetPowerMultiplier(m);
                    cooldown = cooldown * powerMult / 100;
                }

                this.spellModels.Add(m.spellId, m);
                spellCooldowns.Add(m.spellId, new Timer(cooldown, cooldown));

                // Every model ends up with a slot, so later spellSlots lookups by spell id
                // succeed; an added slot has only its id set.
                if (!this.spellSlots.ContainsKey(m.spellId))
                {
                    SpellSlotModel slot = new SpellSlotModel();
                    slot.id = m.spellId;
                    this.spellSlots.Add(m.spellId, slot);
                }
            }

            energy_float = _energy;
            energy_int = _energy;
        }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        {
        }

        public void EntityDetached(Entity entity)
        {
        }

        public void Update()
        {
            BattleLog log = battleEngine.battleLog;
            log.AppendLine("SystemPlayer");

            log.Append("Tick: ");
            log.AppendLine(tick.ToString());

            // Cooldowns tick before the actions, so a cooldown finishing this update can already
            // be used this update.
            foreach (var kv in spellCooldowns)
            {
                kv.Value.Tick();
            }

            // The order matters: the spawn spends energy first, and the paid spell runs before the
            // free spell so that lastSpellCastTick is current when the free spell checks it.
            TrySpawnUnit();
            TryCastSpell();
            TryCastFreeSpell();

            // Example with energyTimerDuration 50: energy_float gains 0.02 each update. After 50
            // updates energyTimer reaches 50, energy_int gains 1 and energy_float is set equal to
            // it; both stay at or below energyCap.
            energy_float = System.Math.Min(energy_float + 1 / (float)energyTimerDuration, energyCap);
            ++energyTimer;
            if (energyTimer >= energyTimerDuration)
            {
                energyTimer = 0;
                energy_int = System.Math.Min(energy_int + 1, energyCap);
                energy_float = energy_int;
            }

            // tick advances last, so every frame written during this Update uses the same key.
            tick++;
        }

        /// <summary>
        /// Only the latest request survives; a later call before Update replaces it.
        /// </summary>
        public void RequestSpawnUnit(int id)
        {
            requestedUnitId = id;
        }

        public void RequestCastSpell(int id, Vector2i gridPosition)
        {
            requestedSpellId = id;
            requestedSpellPosition = gridPosition;
        }

        public void RequestCastFreeSpell(Vector2i gridPosition)
        {
            requestedFreeSpell = true;
            requestedFreeSpellPosition = gridPosition;
        }

        /// <summary>
        /// When fewer than four entries are present, as after GetAndClearPlayerActions clears them,
        /// the counts are reset to zero for ids 1 to 4.
        /// </summary>
        public void BuySpell(int spellID, int count)
        {
            if (boughtSpells.Count < 4)
            {
                boughtSpells.Clear();
                boughtSpells.Add(1, 0);
                boughtSpells.Add(2, 0);
                boughtSpells.Add(3, 0);
                boughtSpells.Add(4, 0);
            }

            // A positive count is added both to the bought total and to the slot's charges, so
            // spellID must be one of 1 to 4 and must have a slot.
            if (spellID > 0 && count > 0)
            {
                boughtSpells[spellID] += count;
                spellSlots[spellID].count += count;
            }
        }

        /// <summary>
        /// Returns copies of the recorded frames and bought counts, the current tick as ticks, and
        /// 3 stars when cheatWin is set, then clears the recorded data so each frame is handed out
        /// once.
        /// </summary>
        public PlayerActions GetAndClearPlayerActions()
        {
            PlayerActions playerActions = new PlayerActions();
            playerActions.cheatWin = battleEngine.cheatWin;
            playerActions.starsCount = battleEngine.cheatWin ? 3 : (int?)starsCount;
            playerActions.frames = new Dictionary<int, PlayerActionsFrame>(this.playerActions);
            playerActions.boughtSpells = new Dictionary<int,int>(this.boughtSpells);
            playerActions.ticks = tick;

            this.playerActions.Clear();
            this.boughtSpells.Clear();

            return playerActions;
        }

        private void TrySpawnUnit()
        {
            var factory = battleEngine.unitTypeHelper;
            var searchGrid = battleEngine.searchGrid;

            // An id without a unit slot, which includes the idle value -1 unless a slot uses it,
            // is simply dropped.
            if (!unitSlots.ContainsKey(requestedUnitId))
            {
                requestedUnitId = -1;
                return;
            }
            var price = factory.GetStatsForId(requestedUnitId).spawnPrice;
            // The price is checked against the whole-unit energy_int and taken from both counters,
            // e.g. paying 3 from 5.6 and 5 leaves 2.6 and 2.
            if (price > energy_int)
            {
                requestedUnitId = -1;
                return;
            }

            energy_int -= price;
            energy_float -= price;

            var shift = spawnShifts[spawnShiftIndex];
            spawnShiftIndex = (spawnShiftIndex + 1) % spawnShifts.Length;

            var entity = factory.Create(
                searchGrid,
                requestedUnitId,
                battleEngine,
                0,
                1,
                searchGrid.RectToLogic(position + shift));
            battleEngine.engine.AttachEntity(entity);

            var receptivity = new ComponentModificatorReceptivityTarget();
            entity.AttachComponent<ComponentModificatorReceptivityTarget>(receptivity);
            receptivity.spellId = 3;
            receptivity.duration = 1200;
            receptivity.percent = 0;

            var slot = unitSlots[requestedUnitId];
            slot.count--;

            // Fill player actions
            PlayerActionsFrame frame;
            if (playerActions.ContainsKey(tick))
            {
                frame = playerActions[tick];
            }
            else
            {
                frame = new PlayerActionsFrame();
                playerActions.Add(tick, frame);
            }
            frame.unit = requestedUnitId;

            battleEngine.battleLog.AppendLine(frame.ToString());

            requestedUnitId = -1;
        }

        /// <summary>
        /// Checks run in this order: a pending id, an existing slot, an elapsed cooldown, and at
        /// least one entity of the target team within the model radius of the position. The first
        /// failure discards the request and logs the reason.
        /// </summary>
        private void TryCastSpell()
        {
            BattleLog log = battleEngine.battleLog;
            log.AppendLine("requestedSpellId " + requestedSpellId);
            if (requestedSpellId < 1)
                return;

            if (!spellSlots.ContainsKey(requestedSpellId))
            {
                log.AppendLine("!spellSlots.ContainsKey(" + requestedSpellId + ")");
                requestedSpellId = -1;
                return;
            }
            var spellCooldown = spellCooldowns[requestedSpellId];
            if (!spellCooldown.GetElapsed())
            {
                log.AppendLine("!spellCooldown.GetElapsed(), requestedSpellId " + requestedSpellId);
                requestedSpellId = -1;
                return;
            }

            var model = spellModels[requestedSpellId];

            int targetTeamNumber = -1;
            // Spells 1 and 2 pick team 0 for positive magicalPower, spell 3 for below 100 and
            // spell 4 for above 100, otherwise team 1; e.g. spell 4 at 120 targets team 0. Other
            // ids keep -1.
            switch (requestedSpellId)
            {
                case 1:
                case 2:
                    targetTeamNumber = model.magicalPower > 0 ? 0 : 1;
                    break;
                case 3:
                    targetTeamNumber = model.magicalPower < 100 ? 0 : 1;
                    break;
                case 4:
                    targetTeamNumber = model.magicalPower > 100 ? 0 : 1;
                    break;
            }

            var engine = battleEngine.engine;
            if (!EntitySearcher.EntitiesAreInsideRadiusOfSpell(engine, targetTeamNumber, requestedSpellPosition, model.radius))
            {
                log.AppendLine("!EntitySearcher.EntitiesAreInsideRadiusOfSpell(engine, targetTeamNumber, requestedSpellPosition, model.radius)");
                log.AppendLine("targetTeamNumber " + targetTeamNumber);
                log.AppendLine("requestedSpellPosition, x: " + requestedSpellPosition.x + ", y: " + requestedSpellPosition.y);
                log.AppendLine("model.radius " + model.radius);
                requestedSpellId = -1;
                return;
            }

            var spellSlot = spellSlots[requestedSpellId];
            // With no charges left the spell is bought on the spot through BuySpell, so the cast
            // still goes ahead and is counted in boughtSpells.
            if (spellSlot.count <= 0)
            {
                BuySpell(requestedSpellId, 1);
            }

            // Powers are scaled by the grade multiplier with integer division, e.g. magicalPower
            // 50 at multiplier 130 gives 65. Spell 3 keeps its raw powers because its multiplier
            // went into its cooldown in the constructor.
            int powerMult = GetPowerMultiplier(model);
            var spell = new Entity(string.Empty);
            switch (requestedSpellId)
            {
                case 1:
                case 2:
                    spell.name = "AOE change health";
                    spell.AttachComponent<ComponentModificatorHealthAoe>(
                        new ComponentModificatorHealthAoe()
                        {
                            spellId = requestedSpellId,
                            targetTeamNumber = targetTeamNumber,
                            radius = model.radius,
                            meleePower = model.meleePower * powerMult / 100,
                            rangePower = model.rangePower * powerMult / 100,
                            magicalPower = model.magicalPower * powerMult / 100,
                            delay = model.delay,
                            targetRepetitions = model.targetRepetitions,
                            targetRepeatPeriod = model.targetRepeatPeriod,
                            aoeRepetitions = model.aoeRepetitions,
                            aoeRepeatPeriod = model.aoeRepeatPeriod,
                            position = requestedSpellPosition
                        });
                    break;
                case 3:
                    spell.name = "AOE change receptivity";
                    spell.AttachComponent<ComponentModificatorReceptivityAoe>(
                        new ComponentModificatorReceptivityAoe()
                        {
                            spellId = requestedSpellId,
                            targetTeamNumber = targetTeamNumber,
                            radius = model.radius,
                            meleePower = model.meleePower,
                            rangePower = model.rangePower,
                            magicalPower = model.magicalPower,
                            delay = model.delay,
                            targetRepetitions = model.targetRepetitions,
                            targetRepeatPeriod = model.targetRepeatPeriod,
                            aoeRepetitions = model.aoeRepetitions,
                            aoeRepeatPeriod = model.aoeRepeatPeriod,
                            position = requestedSpellPosition
                        });
                    break;
                case 4:
                    spell.name = "AOE change speed";
                    spell.AttachComponent<ComponentModificatorSpeedAoe>(
                        new ComponentModificatorSpeedAoe()
                        {
                            spellId = requestedSpellId,
                            targetTeamNumber = targetTeamNumber,
                            radius = model.radius,
                            meleePower = model.meleePower * powerMult / 100,
                            rangePower = model.rangePower * powerMult / 100,
                            magicalPower = model.magicalPower * powerMult / 100,
                            delay = model.delay,
                            targetRepetitions = model.targetRepetitions,
                            targetRepeatPeriod = model.targetRepeatPeriod,
                            aoeRepetitions = model.aoeRepetitions,
                            aoeRepeatPeriod = model.aoeRepeatPeriod,
                            position = requestedSpellPosition
                        });
                    break;
            }
            engine.AttachEntity(spell);

            spellSlot.count--;

            // Fill player actions
            PlayerActionsFrame frame;
            if (playerActions.ContainsKey(tick))
            {
                frame = playerActions[tick];
            }
            else
            {
                frame = new PlayerActionsFrame();
                playerActions.Add(tick, frame);
            }
            frame.spell = requestedSpellId;
            frame.spellX = (int?)requestedSpellPosition.x;
            frame.spellY = (int?)requestedSpellPosition.y;

            battleEngine.battleLog.AppendLine(frame.ToString());

            // After a cast the cooldown restarts and lastSpellCastTick is set, which makes
            // TryCastFreeSpell wait for the next tick.
            spellCooldown.Reset();
            lastSpellCastTick = tick;
            requestedSpellId = -1;
            requestedSpellPosition = new Vector2i(-1, -1);
        }

        /// <summary>
        /// A free spell skips slots, charges, energy and the radius check, always targets team 1,
        /// and is limited only by the cooldown of id 5; an unfinished cooldown discards the
        /// request.
        /// </summary>
        private void TryCastFreeSpell()
        {
            BattleLog log = battleEngine.battleLog;
            log.AppendLine("requestedFreeSpell " + requestedFreeSpell);
            if (!requestedFreeSpell)
                return;
            // A paid spell already occupies this tick's frame; keep the request for the next tick.
            if (lastSpellCastTick == tick)
                return;

            var spellCooldown = spellCooldowns[requestedFreeSpellId];
            if (!spellCooldown.GetElapsed())
            {
                log.AppendLine("!spellCooldown.GetElapsed(), requestedFreeSpellId " + requestedFreeSpellId);
                requestedFreeSpell = false;
                return;
            }

            var model = spellModels[requestedFreeSpellId];

            int powerMult = GetPowerMultiplier(model);
            var spell = new Entity(string.Empty);
            spell.name = "AOE change health free";
            spell.AttachComponent<ComponentModificatorHealthAoe>(
                new ComponentModificatorHealthAoe()
                {
                    spellId = requestedFreeSpellId,
                    targetTeamNumber = 1,
                    radius = model.radius,
                    meleePower = model.meleePower * powerMult / 100,
                    rangePower = model.rangePower * powerMult / 100,
                    magicalPower = model.magicalPower * powerMult / 100,
                    delay = model.delay,
                    targetRepetitions = model.targetRepetitions,
                    targetRepeatPeriod = model.targetRepeatPeriod,
                    aoeRepetitions = model.aoeRepetitions,
                    aoeRepeatPeriod = model.aoeRepeatPeriod,
                    position = requestedFreeSpellPosition
                });
            battleEngine.engine.AttachEntity(spell);

            // Fill player actions
            PlayerActionsFrame frame;
            // TryCastSpell did not cast this tick, so the spell fields of the shared frame are
            // free for the writes below.
            if (playerActions.ContainsKey(tick))
            {
                frame = playerActions[tick];
            }
            else
            {
                frame = new PlayerActionsFrame();
                playerActions.Add(tick, frame);
            }
            frame.spell = requestedFreeSpellId;
            frame.spellX = (int?)requestedFreeSpellPosition.x;
            frame.spellY = (int?)requestedFreeSpellPosition.y;

            // Unlike a paid cast, the frame is not logged here and lastSpellCastTick stays
            // unchanged.
            spellCooldown.Reset();
            requestedFreeSpell = false;
            requestedFreeSpellPosition = new Vector2i(-1, -1);
        }

        /// <summary>
        /// Returns 100 plus the rank bonus chosen by the slot's grade: grade 0 gives 100, and grade
        /// 2 with rank2 30 gives 130. The grade must be 0 to 3 and the model's spell id must have a
        /// slot.
        /// </summary>
        private int GetPowerMultiplier(SpellModel model)
        {
            var mods = new int[] { 0, model.rank1, model.rank2, model.rank3 };
            return 100 + mods[spellSlots[model.spellId].grade];
        }
    }
}
