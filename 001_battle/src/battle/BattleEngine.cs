/*
 * Builds and runs one battle: the constructor picks spell slots and a tick time limit from the
 * level id. Initialize then lays out a hex search grid with base zones, a battle zone and blocked
 * obstacle cells, attaches the logic systems, and sets up the enemy spawner on the enemy nexus.
 * Start places the enemy nexus, ballistas and starting units, and AttachPlayerNexus adds the
 * player's nexus on its own. Update advances the engine by one step. InitializeVisual and
 * StartVisual layer Unity objects and UI onto that state, so the order is constructor, Initialize,
 * then Start and InitializeVisual, and StartVisual only after InitializeVisual, which creates the
 * minimap system it updates.
 */
using System.Collections.Generic;
using System.Linq;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Systems;
using battle.Templates;
using battle.Utilities;
using models.content;
using models.content.level;
using models.content.town;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.spell;
using models.user;
using Pf;
using System;
using Rendering.Components;
using Rendering.Pathfinding;
using Rendering.Systems;
using UnityEngine;

namespace battle
{
    /// <summary>
    /// Holds the battle's configuration, the search grid, the entity engine with its systems, and
    /// the nexus entities; Initialize must run before any other member that reads engine,
    /// searchGrid or the nexus fields.
    /// </summary>
    public class BattleEngine
    {
        /// <summary>
        /// Column count of the staggered defense board rebuilt in Initialize; together with
        /// white_depth it sizes a 46 x 5 = 230 cell array.
        /// </summary>
        public const int white_width = 46;
        /// <summary>
        /// Row count of that defense board; row z covers grid y = 2 * z, so the five rows span y 0
        /// to 8.
        /// </summary>
        public const int white_depth = 5;
        /// <summary>
        /// Converts seconds to engine ticks in every time value here, e.g. three minutes is 30 * 60
        /// * 3 = 5400 ticks.
        /// </summary>
        public const int ticks_per_second = 30;
        public const int pro1Level = 48;
        public const int pro2Level = 49;
        public const int tutorialPvpLevel = 50;
        public const int artistsLevel = 51;

        /// <summary>
        /// Used as a level id that selects the defense-constructor setup, and also as an
        /// effectively unlimited energy cap and boost cost for PvP spawners.
        /// </summary>
        public const int defense_constructor = int.MaxValue;

        /// <summary>
        /// Neighbour offsets on the defense board, as {x step, row step}, picked by row parity. In
        /// the staggered layout each offset reaches one of the two diagonal cells in the next row
        /// or the cell to the right, so each adjacent pair is visited once.
        /// </summary>
        public static readonly int[][][] obstacle_shifts = new[]
            {
               new[]
                {
                    new[] {-1, 1},
                    new[] {0, 1},
                    new[] {1, 0}
                },
                new[]
                {
                    new[] {0, 1},
                    new[] {1, 1},
                    new[] {1, 0}
                }
            };

        /// <summary>
        /// Maps a level id to the enemy spawner's energy timer, falling in steps from 50 to 10 as
        /// the level rises. The constants here serve only as the numbers 50 and 30; for example
        /// level 12 returns 35, level 18 returns 30, and level 40 falls through to 10. Ids of zero
        /// or below also return 50.
        /// </summary>
        public static int GetEnergyTimerDurationByLevel(int level)
        {
            if (level == 1) return tutorialPvpLevel;
            if (level <= 3) return tutorialPvpLevel;
            if (level <= 6) return 45;
            if (level <= 10) return 40;
            if (level <= 15) return 35;
            if (level <= 20) return ticks_per_second;
            if (level <= 25) return 25;
            if (level <= ticks_per_second) return 20;
            if (level <= 35) return 15;

            return 10;
        }

        /// <summary>
        /// Per-battle data; a null levelId marks a PvP battle whose enemy comes from
        /// battle.enemyDefense and battle.enemyUnits.
        /// </summary>
        public BattleModel battle;

        /// <summary>
        /// Content for a campaign or special level; may be null, but must be set whenever
        /// battle.levelId is set, since several branches then read it without a check.
        /// </summary>
        public LevelModel level;
        List<SpellModel> spellModels;
        EconomicsModel economics;
        public models.content.town.TownModel town;
        public IGameEndedDelegate gameEndedDelegate;
        Vector2i mapSize;
        public UnitTypeHelperBase unitTypeHelper;
        List<SpellSlotModel> spellSlots;
        public int timeLimit;
        /// <summary>
        /// Width in columns of each side's team zone, marked LeftTeam or RightTeam in Initialize.
        /// </summary>
        public int baseGroundTeamSize = 8;
        /// <summary>
        /// Width in columns of each side's base area, whose top two and bottom two rows stay
        /// blocked.
        /// </summary>
        public int baseGroundBlockSize = 10;
        /// <summary>
        /// Columns trimmed from each map edge before the battle_zone flag is set.
        /// </summary>
        public int battleGroundTrimSize = 6;

        public HexGrid searchGrid;
        public Engine engine;
        public SystemPlayer systemPlayer;
        public SystemSpawner systemSpawner;
        public SystemModificatorHealth2Target systemModificatorHealth2Target;
        public bool playerRetreated;
        public bool cheatWin;
        public SystemCheckWinner systemCheckWinner;
        public Entity playerNexus;
        Entity enemyNexus;

        public Engine Engine { get { return engine; } }
        public HexGrid SearchGrid { get { return searchGrid; } }
        public SystemCheckWinner SystemCheckWinner { get { return systemCheckWinner; } }
        public SystemPlayer SystemPlayer { get { return systemPlayer; } }

        /// <summary>
        /// Starting health values and positions are copied out in Initialize and consumed by Start,
        /// AttachPlayerNexus and CreateNexus.
        /// </summary>
        int playerNexusHealth;
        int enemyNexusHealth;
        Vector2i playerNexusPosition;
        public Vector2i enemyNexusPosition;
        /// <summary>
        /// Unit ids for optional ballistas; only set for campaign levels, so PvP and
        /// defense-constructor battles get none.
        /// </summary>
        int? playerBallistaId;
        int? enemyBallistaId;
        List<Unit> playerInitUnits;
        List<Unit> enemyInitUnits;
        List<Unit> enemyInitTowers;
        /// <summary>
        /// All obstacles whose cells are blocked in the grid; InitializeVisual also spawns prefabs
        /// for those with a valid id.
        /// </summary>
        List<Obstacle> obstacles;

        /// <summary>
        /// Caches one loaded prefab per obstacle id, so each id is loaded from Resources at most
        /// once per engine.
        /// </summary>
        Dictionary<int, GameObject> obstaclePrefabs = new Dictionary<int, GameObject>();
        public BattleLog battleLog = new BattleLog();
        Action<Entity> deathCallback;
        Action<SystemModificatorHealth2Target.Resources> resourcesCallback;

        /// <summary>
        /// Stores the inputs and chooses spell slots and the time limit. For pro2Level it also
        /// replaces the passed level's sequence and grades in place, so every wave holds units 23,
        /// 25, 27, 27 and only those three ids have grades.
        /// </summary>
        public BattleEngine(BattleModel battle,
            LevelModel level,
            EconomicsModel economics,
            models.content.town.TownModel town,
            IGameEndedDelegate gameEndedDelegate,
            UnitTypeHelperBase unitTypeHelper,
            List<SpellSlotModel> spellSlots,
            List<SpellModel> spellModels,
            Action<Entity> deathCallback,
            Action<SystemModificatorHealth2Target.Resources> resourcesCallback)
        {
            this.battle = battle;
            this.level = level;

            if (null != level)
            {
                if (level.levelId == pro1Level)
                {
                }
                else
                if (level.levelId == pro2Level)
                {
                    level.sequence = new List<SequenceFrame>() { new SequenceFrame() { unit1 = 23, unit2 = 25, unit3 = 27, unit4 = 27 }, new SequenceFrame() { unit1 = 23, unit2 = 25, unit3 = 27, unit4 = 27 } };
                    level.grades = new List<UnitGrade>() { new UnitGrade() { id = 23 }, new UnitGrade() { id = 25 }, new UnitGrade() { id = 27 } };
                }
            }

            this.economics = economics;
            this.town = town;
            this.gameEndedDelegate = gameEndedDelegate;
            this.unitTypeHelper = unitTypeHelper;
            this.deathCallback = deathCallback;
            this.resourcesCallback = resourcesCallback;
            this.spellModels = spellModels;
            // pro1Level gets four slots with 99 charges; pro2Level and defense_constructor also
            // get grade 3; any other level uses the caller's slots.
            if (level != null && level.levelId == pro1Level)
            {
                this.spellSlots = new List<SpellSlotModel>()
                {
                    new SpellSlotModel(1){count = 99},
                    new SpellSlotModel(2){count = 99},
                    new SpellSlotModel(3){count = 99},
                    new SpellSlotModel(4){count = 99},
                };
            }
            else
                if (level != null && level.levelId == pro2Level)
            {
                this.spellSlots = new List<SpellSlotModel>()
                {
                    new SpellSlotModel(1){count = 99, grade = 3},
                    new SpellSlotModel(2){count = 99, grade = 3},
                    new SpellSlotModel(3){count = 99, grade = 3},
                    new SpellSlotModel(4){count = 99, grade = 3},
                };
            } else
                if (level != null && level.levelId == defense_constructor)
                {
                    this.spellSlots = new List<SpellSlotModel>()
                {
                    new SpellSlotModel(1){count = 99, grade = 3},
                    new SpellSlotModel(2){count = 99, grade = 3},
                    new SpellSlotModel(3){count = 99, grade = 3},
                    new SpellSlotModel(4){count = 99, grade = 3},
                };
                }
                else
                {    this.spellSlots = spellSlots;
                }

            // A null battle.levelId (PvP) takes the first branch before level is read; the
            // one-hour limit (108000 ticks) goes to the artists and both pro levels, and
            // everything else gets 5400 ticks.
            if (battle.levelId == null)
            {
                timeLimit = ticks_per_second * 60 * 3;
            }
            else if (level.levelId == artistsLevel)
            {
                timeLimit = ticks_per_second * 60 * 60;
            }
            else if (level.levelId == defense_constructor)
            {
                timeLimit = ticks_per_second * 60 * 3;
            }
            else if (level.levelId == pro1Level)
            {
                timeLimit = ticks_per_second * 60 * 60;
            }
            else if (level.levelId == pro2Level)
            {
                timeLimit = ticks_per_second * 60 * 60;
            }
            else
            {
                timeLimit = ticks_per_second * 60 * 3;
            }
        }

        /// <summary>
        /// Looks up the health grade for unit type id on a team. Team 0 searches the player's
        /// slots; any other team value searches the enemy's PvP slots or, for a level,
        /// level.grades. The first matching id wins and an id not found returns 0.
        /// </summary>
        public int GetUnitGradeHealth(int id, int team)
        {
            List<UnitSlot> units;
            if (team == 0)
            {
                units = battle.playerUnits;
                foreach (var u in units)
                {
                    if (id == u.id)
                    {
                        return u.healthGrade;
                    }
                }
            }
            else
            {
                if (battle.levelId == null)
                {
                    foreach (var u in battle.enemyUnits)
                    {
                        if (id == u.id)
                        {
                            return u.healthGrade;
                        }
                    }
                }
                else
                {
                    foreach (var u in level.grades)
                    {
                        if (id == u.id)
                        {
                            return u.healthGrade;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetUnitGradeHealth, returning the attack grade; 0 when the id is absent.
        /// </summary>
        public int GetUnitGradeDamage(int id, int team)
        {
            List<UnitSlot> units;
            if (team == 0)
            {
                units = battle.playerUnits;
                foreach (var u in units)
                {
                    if (id == u.id)
                    {
                        return u.attackGrade;
                    }
                }
            }
            else
            {
                if (battle.levelId == null)
                {
                    foreach (var u in battle.enemyUnits)
                    {
                        if (id == u.id)
                        {
                            return u.attackGrade;
                        }
                    }
                }
                else
                {
                    foreach (var u in level.grades)
                    {
                        if (id == u.id)
                        {
                            return u.attackGrade;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetUnitGradeHealth, returning the speed grade; 0 when the id is absent.
        /// </summary>
        public int GetUnitGradeSpeed(int id, int team)
        {
            List<UnitSlot> units;
            if (team == 0)
            {
                units = battle.playerUnits;
                foreach (var u in units)
                {
                    if (id == u.id)
                    {
                        return u.speedGrade;
                    }
                }
            }
            else
            {
                if (battle.levelId == null)
                {
                    foreach (var u in battle.enemyUnits)
                    {
                        if (id == u.id)
                        {
                            return u.speedGrade;
                        }
                    }
                }
                else
                {
                    foreach (var u in level.grades)
                    {
                        if (id == u.id)
                        {
                            return u.speedGrade;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Registers unit type ids 1 to 40 with a resource name and a behaviour template. Ids 10 to
        /// 21 are towers in groups of three per tier, and id 22 reuses the warrior template. Ids
        /// created later via unitTypeHelper.Create and GetStatsForId must be among these.
        /// </summary>
        public static void FillUnitTypeHelper(UnitTypeHelperBase unitTypeHelper)
        {
            unitTypeHelper.AddUnitType(1, "human_warrior_T1", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(2, "human_warrior_T2", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(3, "human_warrior_T3", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(4, "human_archer_T1", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(5, "human_archer_T2", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(6, "human_archer_T3", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(7, "human_mage_T1", new TemplateUnitMage());
            unitTypeHelper.AddUnitType(8, "human_mage_T2", new TemplateUnitMage());
            unitTypeHelper.AddUnitType(9, "human_mage_T3", new TemplateUnitMage());

            unitTypeHelper.AddUnitType(10, "tower_thresher_T1", new TemplateTowerAOEMelee());
            unitTypeHelper.AddUnitType(11, "tower_electro_T1", new TemplateTowerLightning());
            unitTypeHelper.AddUnitType(12, "tower_mortar_T1", new TemplateTowerAOERanged());
            unitTypeHelper.AddUnitType(13, "tower_thresher_T2", new TemplateTowerAOEMelee());
            unitTypeHelper.AddUnitType(14, "tower_electro_T2", new TemplateTowerLightning());
            unitTypeHelper.AddUnitType(15, "tower_mortar_T2", new TemplateTowerAOERanged());
            unitTypeHelper.AddUnitType(16, "tower_thresher_T3", new TemplateTowerAOEMelee());
            unitTypeHelper.AddUnitType(17, "tower_electro_T3", new TemplateTowerLightning());
            unitTypeHelper.AddUnitType(18, "tower_mortar_T3", new TemplateTowerAOERanged());
            unitTypeHelper.AddUnitType(19, "tower_thresher_T4", new TemplateTowerAOEMelee());
            unitTypeHelper.AddUnitType(20, "tower_electro_T4", new TemplateTowerLightning());
            unitTypeHelper.AddUnitType(21, "tower_mortar_T4", new TemplateTowerAOERanged());

            unitTypeHelper.AddUnitType(22, "tutorial_slime", new TemplateUnitWarrior());

            unitTypeHelper.AddUnitType(23, "elf_warrior_T1", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(24, "elf_warrior_T2", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(25, "elf_archer_T1", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(26, "elf_archer_T2", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(27, "elf_mage_T1", new TemplateUnitMage());
            unitTypeHelper.AddUnitType(28, "elf_mage_T2", new TemplateUnitMage());

            unitTypeHelper.AddUnitType(29, "dwarf_warrior_T1", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(30, "dwarf_warrior_T2", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(31, "dwarf_archer_T1", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(32, "dwarf_archer_T2", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(33, "dwarf_mage_T1", new TemplateUnitMage());
            unitTypeHelper.AddUnitType(34, "dwarf_mage_T2", new TemplateUnitMage());

            unitTypeHelper.AddUnitType(35, "desert_warrior_T1", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(36, "desert_archer_T1", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(37, "desert_mage_T1", new TemplateUnitMage());
            unitTypeHelper.AddUnitType(38, "desert_warrior_T2", new TemplateUnitWarrior());
            unitTypeHelper.AddUnitType(39, "desert_archer_T2", new TemplateUnitArcher());
            unitTypeHelper.AddUnitType(40, "desert_mage_T2", new TemplateUnitMage());
        }

        /// <summary>
        /// Builds all battle state before Start; the unit lists are recreated here, so a second
        /// call discards earlier results.
        /// </summary>
        public void Initialize()
        {
            playerInitUnits = new List<Unit>();
            enemyInitUnits = new List<Unit>();
            enemyInitTowers = new List<Unit>();
            obstacles = new List<Obstacle>();
            var enemyWavesList = new List<ComponentSpawner.Entry>();

            playerNexusHealth = battle.playerNexusHealth;

            if (null != level)
            {
                // Hard-coded starting units for special levels come first; the level's own
                // initUnits and towers are then appended to the enemy lists for every level.
                if (level.tutorial)
                {
                    playerInitUnits.Add(new Unit { id = 1, x = 16, y = 4 });
                }
                else if (level.levelId == artistsLevel)
                {
                    playerInitUnits.Add(new Unit { id = 1, x = 24, y = 2 });
                    playerInitUnits.Add(new Unit { id = 7, x = 16, y = 4 });
                    playerInitUnits.Add(new Unit { id = 1, x = 26, y = 6 });

                    enemyInitTowers.Add(new Unit { id = 13, x = 30 });
                    enemyInitUnits.Add(new Unit { id = 33, x = 36, y = 4 });
                    enemyInitUnits.Add(new Unit { id = 33, x = 36, y = 6 });
                    enemyInitUnits.Add(new Unit { id = 1, x = 26, y = 2 });
                    enemyInitUnits.Add(new Unit { id = 1, x = 28, y = 6 });
                }
                else if (level.levelId == pro1Level)
                {
                    playerInitUnits.Add(new Unit { id = 1, x = 15, y = 2 });
                    playerInitUnits.Add(new Unit { id = 4, x = 16, y = 4 });
                    playerInitUnits.Add(new Unit { id = 7, x = 15, y = 6 });
                }
                else if (level.levelId == pro2Level)
                {

                }

                if (level.initUnits != null)
                {
                    enemyInitUnits.AddRange(level.initUnits);
                }
                if (level.towers != null)
                {
                    enemyInitTowers.AddRange(level.towers);
                }
            }

            // init battle logic
            if (battle.levelId != null && defense_constructor != battle.levelId)
            {
                enemyNexusHealth = level.enemyNexus.health;
                mapSize = new Vector2i(level.mapX, level.mapY);
                playerNexusPosition = new Vector2i(level.playerNexus.x, level.playerNexus.y);
                enemyNexusPosition = new Vector2i(level.enemyNexus.x, level.enemyNexus.y);
                playerBallistaId = level.playerBallistaId;
                enemyBallistaId = level.enemyBallistaId;

                if (level.sequence != null)
                {
                    foreach (var sequenceFrame in level.sequence)
                    {
                        if (sequenceFrame == null) continue;
                        enemyWavesList.Add(new ComponentSpawner.Entry { units = sequenceFrame.Units });
                    }
                }
            }
            else
            {
                // PvP and defense-constructor battles use a fixed 92 x 9 map with nexuses at x 8
                // and 84 on the middle row; battle.enemyNexusHealth must have a value or .Value
                // throws.
                enemyNexusHealth = battle.enemyNexusHealth.Value;
                mapSize = new Vector2i(92, 9);
                playerNexusPosition = new Vector2i(8, 4);
                enemyNexusPosition = new Vector2i(84, 4);

                if (battle.enemyDefense != null)
                {
                    if (battle.enemyDefense.objects != null)
                    {
                        foreach (var defObj in battle.enemyDefense.objects)
                        {
                            if (defObj == null) continue;
                            // Only tower objects become units here; barrier objects are turned
                            // into obstacles further down.
                            if (defObj.object_type != (int)DefenseModel.NodeType.tower) continue;
                            enemyInitTowers.Add(new Unit { id = defObj.object_id, x = defObj.x, y = defObj.y });
                        }
                    }

                    if (battle.enemyDefense.waves != null)
                    {
                        foreach (var wave in battle.enemyDefense.waves)
                        {
                            if (wave == null) continue;
                            enemyWavesList.Add(new ComponentSpawner.Entry { units = wave.units });
                        }
                    }
                }
            }

            // init grid
            searchGrid = new HexGrid();
            // Every node starts neutral and unblocked before the zones below are painted on.
            searchGrid.InitNodes(mapSize, 0.9f);
            for (var index = 0; index < searchGrid.nodes.Length; ++index)
            {
                searchGrid.nodes[index].type = GridNodeType.Neutral;
                searchGrid.nodes[index].block = 0;
            }
            var pos = new Vector2i(0, 0);
            // For each row, blocks the first baseGroundBlockSize columns and marks the first
            // baseGroundTeamSize columns as LeftTeam.
            while (pos.y < searchGrid.size.y)
            {
                pos.x = 0;
                while (pos.x < baseGroundBlockSize)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.block = 4;
                    pos.x++;
                }
                pos.x = 0;
                while (pos.x < baseGroundTeamSize)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.type = GridNodeType.LeftTeam;
                    pos.x++;
                }
                pos.y++;
            }
            pos = new Vector2i(0, 0);
            // Mirrors the left side on the right: the last 10 columns blocked and the last 8
            // marked RightTeam.
            while (pos.y < searchGrid.size.y)
            {
                pos.x = searchGrid.size.x - baseGroundBlockSize;
                while (pos.x < searchGrid.size.x)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.block = 4;
                    pos.x++;
                }
                pos.x = searchGrid.size.x - baseGroundTeamSize;
                while (pos.x < searchGrid.size.x)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.type = GridNodeType.RightTeam;
                    pos.x++;
                }
                pos.y++;
            }
            pos = new Vector2i(0, 0);
            // Flags the battle zone; on a 92-wide map that is columns 6 through 85.
            while (pos.y < searchGrid.size.y)
            {
                pos.x = battleGroundTrimSize;
                while (pos.x < searchGrid.size.x - battleGroundTrimSize)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.battle_zone = true;
                    pos.x++;
                }
                pos.y++;
            }
            // Unblocks every column in rows 2 to size.y - 3, so base blocking survives only on the
            // two top and two bottom rows; on a 9-row map rows 2 to 6 are cleared and rows 0, 1, 7
            // and 8 keep it.
            pos = new Vector2i(0, 2);
            while (pos.y < searchGrid.size.y - 2)
            {
                pos.x = 0;
                while (pos.x < searchGrid.size.x)
                {
                    var visualNode = searchGrid.GetByRect(pos);
                    visualNode.block = 0;
                    pos.x++;
                }
                pos.y++;
            }
            
            // For levels the obstacle list is the level's own list object, so obstacles added
            // later go into it as well.
            if (battle.levelId != null && level.obstacles != null)
            {
                obstacles = level.obstacles;
            }

            // Turns the enemy defense layout into obstacles: each barrier becomes a 1 x 1
            // obstacle, and adjacent barriers get connector obstacles between them.
            if (battle.enemyDefense != null && battle.enemyDefense.objects != null)
            {
                // Maps each barrier node to its obstacle so the neighbour pass can find and retag
                // both ends of a connection.
                var obstacleNodes = new Dictionary<DefenseNodeModel, Obstacle>();

                foreach (var defObj in battle.enemyDefense.objects)
                {
                    if (defObj.object_type != (int)DefenseModel.NodeType.barrier) continue;
                    var obstacle = new Obstacle { id = 12, x = defObj.x, y = defObj.y, height = 1, width = 1 };
                    obstacleNodes.Add(defObj, obstacle);
                    obstacles.Add(obstacle);
                }

                // Places barriers and towers on a 46 x 5 board. Grid rows are even (z = y / 2),
                // and odd rows are shifted one column, so x = (grid x - z % 2) / 2. Example: a
                // node at (7, 2) gives z = 1, x = 3, index 1 * 46 + 3 = 49. A later object at the
                // same cell replaces an earlier one.
                var board = new DefenseNodeModel[white_width * white_depth];
                foreach (var defObj in battle.enemyDefense.objects)
                {
                    if (defObj.object_type != (int)DefenseModel.NodeType.barrier && defObj.object_type != (int)DefenseModel.NodeType.tower) continue;
                    var defObjZ = defObj.y / 2;
                    var defObjX = (defObj.x - defObjZ % 2) / 2;
                    var defObjIndex = defObjZ * white_width + defObjX;
                    board[defObjIndex] = defObj;
                }
                // Fills the empty cells with fresh nodes at their grid coordinates (x * 2 + z % 2,
                // z * 2), so every board cell is non-null for the passes below.
                for (var z = 0; z < white_depth; z++)
                {
                    for (var x = 0; x < white_width; x++)
                    {
                        var index = z * white_width + x;
                        if (board[index] != null) continue;
                        board[index] = new DefenseNodeModel { x = x * 2 + z % 2, y = z * 2 };
                    }
                }

                {
                    // Along the top row, when a barrier sits over a barrier in the next row and
                    // the top cell to its right is empty, that empty cell becomes a barrier with
                    // id -1. Such obstacles block the grid but get no prefab, since
                    // InitializeVisual skips negative ids.
                    var z = 0;
                    for (var x = 0; x < white_width - 1; x++)
                    {
                        var currUpperIndex = z * white_width + x;
                        var currLowerIndex = (z + 1) * white_width + x;
                        if (board[currUpperIndex].object_type != (int)DefenseModel.NodeType.barrier) continue;
                        if (board[currLowerIndex].object_type != (int)DefenseModel.NodeType.barrier) continue;
                        var upperIndex = z * white_width + x + 1;
                        if (board[upperIndex].object_type != (int)DefenseModel.NodeType.none) continue;
                        board[upperIndex].object_id = -1;
                        board[upperIndex].object_type = (int)DefenseModel.NodeType.barrier;
                        var obstacle = new Obstacle { id = board[upperIndex].object_id, x = board[upperIndex].x, y = board[upperIndex].y, height = 1, width = 1 };
                        obstacleNodes.Add(board[upperIndex], obstacle);
                        obstacles.Add(obstacle);
                    }
                }
                {
                    // Same fill along the bottom row, checked against the row above it.
                    var z = white_depth - 1;
                    for (var x = 0; x < white_width - 1; x++)
                    {
                        var currUpperIndex = z * white_width + x;
                        var currLowerIndex = (z - 1) * white_width + x;
                        if (board[currUpperIndex].object_type != (int)DefenseModel.NodeType.barrier) continue;
                        if (board[currLowerIndex].object_type != (int)DefenseModel.NodeType.barrier) continue;
                        var upperIndex = z * white_width + x + 1;
                        if (board[upperIndex].object_type != (int)DefenseModel.NodeType.none) continue;
                        board[upperIndex].object_id = -1;
                        board[upperIndex].object_type = (int)DefenseModel.NodeType.barrier;
                        var obstacle = new Obstacle { id = board[upperIndex].object_id, x = board[upperIndex].x, y = board[upperIndex].y, height = 1, width = 1 };
                        obstacleNodes.Add(board[upperIndex], obstacle);
                        obstacles.Add(obstacle);
                    }
                }

                // Links each pair of neighbouring barriers with a connector obstacle at their
                // integer midpoint. A right neighbour (dx 2, dz 0) gives angle 0; a down-right
                // diagonal (dx 1, dz 2) gives -round(63.43) = -63; a down-left one (dx -1, dz 2)
                // gives -117.
                var modObstacles = new HashSet<Obstacle>();
                for (var z = 0; z < white_depth; z++)
                {
                    var shifts = obstacle_shifts[z % 2];
                    for (var x = 0; x < white_width; x++)
                    {
                        var defObj = board[z * white_width + x];

                        foreach (var shift in shifts)
                        {
                            var shiftX = x + shift[0];
                            var shiftZ = z + shift[1];
                            // Offsets that leave the board are skipped, so the last column and
                            // last row create no links outward.
                            if (shiftX < 0 || shiftX >= white_width || shiftZ < 0 || shiftZ >= white_depth) continue;
                            var shiftDefObj = board[shiftZ * white_width + shiftX];

                            if (defObj.object_type != (int)DefenseModel.NodeType.barrier) continue;
                            if (shiftDefObj.object_type != (int)DefenseModel.NodeType.barrier) continue;

                            modObstacles.Add(obstacleNodes[defObj]);
                            modObstacles.Add(obstacleNodes[shiftDefObj]);

                            var dirX = shiftDefObj.x - defObj.x;
                            var dirZ = shiftDefObj.y - defObj.y;
                            var angle = (int)Math.Round(-Math.Atan2(dirZ, dirX) * 180 / Math.PI);

                            // The connector gets id 13 only when both ends have non-negative ids;
                            // one filled-in end gives it -1, which blocks without a prefab.
                            var obstacleId = defObj.object_id >= 0 && shiftDefObj.object_id >= 0 ? 13 : -1;
                            obstacles.Add(new Obstacle { id = obstacleId, x = (shiftDefObj.x + defObj.x) / 2, y = (shiftDefObj.y + defObj.y) / 2, height = 1, width = 1, angle = angle });
                        }
                    }
                }

                // Every barrier that took part in a link and has a non-negative id gets id 14
                // instead of 12.
                var modObstaclesArray = new Obstacle[modObstacles.Count];
                modObstacles.CopyTo(modObstaclesArray);
                for (var i = 0; i < modObstaclesArray.Length; i++)
                {
                    if (modObstaclesArray[i].id >= 0)
                    {
                        modObstaclesArray[i].id = 14;
                    }
                }
            }

            // disable passage through obstacles
            foreach (var obstacle in obstacles)
            {
                // Blocks every cell an obstacle covers; the index x + y * width is not
                // range-checked, so obstacle rectangles must lie inside the grid.
                var start = new Vector2i(obstacle.x, obstacle.y);
                while (start.y < obstacle.y + obstacle.height)
                {
                    start.x = obstacle.x;
                    while (start.x < obstacle.x + obstacle.width)
                    {
                        var s = searchGrid.nodes[start.x + (start.y * searchGrid.size.x)];
                        s.block = 4;
                        start.x++;
                    }
                    start.y++;
                }
            }

            // this one is useful so enemy ai systems can pickup correct neighbours
            searchGrid.InitEdges();

            // Logic systems are attached here; SystemModificatorHealth2Target receives the death
            // and resource callbacks, and SystemCheckWinner receives the time limit chosen in the
            // constructor.
            engine = new Engine(this);

            engine.AttachSystem(systemSpawner = new SystemSpawner());
            engine.AttachSystem(new SystemAi1Timer());
            engine.AttachSystem(new SystemAi2SensorCalculateDistances());
            engine.AttachSystem(new SystemAi2SensorFindEnemy());
            engine.AttachSystem(new SystemAi3ActorChangeHealthMelee());
            engine.AttachSystem(new SystemAi3ActorChangeHealthRange());
            engine.AttachSystem(new SystemAi4ActorMove());
            engine.AttachSystem(new SystemProjectileLauncher());
            engine.AttachSystem(new SystemProjectileManager());
            engine.AttachSystem(new SystemModificatorHealth1Aoe());
            engine.AttachSystem(systemModificatorHealth2Target = new SystemModificatorHealth2Target(deathCallback, resourcesCallback));
            engine.AttachSystem(new SystemModificatorReceptivity1Aoe());
            engine.AttachSystem(new SystemModificatorReceptivity2Target());
            engine.AttachSystem(new SystemModificatorSpeed1Aoe());
            engine.AttachSystem(new SystemModificatorSpeed2Target());
            engine.AttachSystem(systemCheckWinner = new SystemCheckWinner(timeLimit));
            engine.AttachSystem(new SystemRemoveEntityIfDead());
            playerNexus = new Entity("Building Nexus");
            // The player system exists only when economicsLevel is non-zero; the economics arrays
            // are indexed by level - 1, so level 1 reads index 0. AttachPlayerNexus and the
            // level-1 energy setup below need this system.
            if (this.battle.economicsLevel != 0)
            {
                systemPlayer = new SystemPlayer(this.battle.playerUnits, spellModels, spellSlots, economics.startPerGrade[this.battle.economicsLevel - 1]);
                systemPlayer.energyCap = economics.capPerGrade[this.battle.economicsLevel - 1];
                systemPlayer.energyTimerDuration = economics.timerPerGrade[this.battle.economicsLevel - 1];
                systemPlayer.energyTimer = systemPlayer.energyTimerDuration;
                engine.AttachSystem(systemPlayer);
            }

            enemyNexus = new Entity("Building Nexus");
            var componentSpawner = new ComponentSpawner();
            // PvP and defense-constructor spawners never gain energy over time. They start with
            // exactly the summed spawn price of the first wave, so enemyWavesList must hold at
            // least one entry, and they send whole waves one after another after a delay. Example:
            // a 10-second wave delay gives a 300-tick timer.
            if (battle.levelId == null || level.levelId == defense_constructor)
            {
                componentSpawner.energyCapByLevel = defense_constructor;
                componentSpawner.energyBoostCostByLevel = defense_constructor;

                var enemyLevel = (int)battle.enemyEconomicsLevel;
                componentSpawner.energyTimerDurationByLevel = economics.timerPerGrade[enemyLevel - 1];

                foreach (var unitId in enemyWavesList[0].units)
                {
                    var unitStats = unitTypeHelper.GetStatsForId(unitId);
                    componentSpawner.energy = componentSpawner.energy + unitStats.spawnPrice;
                }

                componentSpawner.energyEnabled = false;
                componentSpawner.spawnPacked = true;
                componentSpawner.spawnCylclically = false;
                var spawnEntryDelaySeconds = (int)battle.enemyWavesDelay;
                var spawnEntryDelayTicks = spawnEntryDelaySeconds * ticks_per_second;
                componentSpawner.spawnEntryDelayTimer = new Timer(spawnEntryDelayTicks, spawnEntryDelayTicks);
            }
            else if (level.levelId == pro1Level || level.levelId == pro2Level)
            {
                // Pro levels take the enemy's economics grade for both the energy cap and the
                // timer.
                var enemyLevel = (int)battle.enemyEconomicsLevel;
                componentSpawner.energyCapByLevel = economics.capPerGrade[enemyLevel - 1];
                componentSpawner.energyTimerDurationByLevel = economics.timerPerGrade[enemyLevel - 1];
            }
            else
            {
                // Other campaign levels take the cap from the player's economics grade and the
                // timer from the level id via GetEnergyTimerDurationByLevel; level 1 also starts
                // the player with 5 energy.
                componentSpawner.energyCapByLevel = economics.capPerGrade[battle.economicsLevel - 1];
                componentSpawner.energyTimerDurationByLevel = GetEnergyTimerDurationByLevel(level.levelId);
                if (level.levelId == 1)
                {
                    this.systemPlayer.energy_int = 5;
                    this.systemPlayer.energy_float = this.systemPlayer.energy_int;
                }
            }
            // The first energy tick waits one full timer period, and enemy units spawn at these
            // three offsets from the nexus.
            componentSpawner.energyTimer = componentSpawner.energyTimerDurationByLevel;
            componentSpawner.spawnPacks = enemyWavesList.ToArray();
            componentSpawner.spawnPositionShifts = new[]
                                {
                                    new Vector2i(3, 2),
                                    new Vector2i(4, 0),
                                    new Vector2i(3, -2),
                                };
            enemyNexus.AttachComponent(componentSpawner);
        }

        /// <summary>
        /// Places the enemy side and the starting units. It needs Initialize first, because the
        /// enemy nexus already carries the spawner and the unit lists are built there. Ballistas
        /// stand two cells in front of their nexus, and the player nexus is attached separately by
        /// AttachPlayerNexus.
        /// </summary>
        public void Start()
        {
            CreateNexus(enemyNexus, enemyNexusHealth, 1, 0, enemyNexusPosition, false);
            engine.AttachEntity(enemyNexus);

            if (playerBallistaId != null)
            {
                var ballista = unitTypeHelper.Create(searchGrid, playerBallistaId.Value, this, 0, 1, searchGrid.RectToLogic(playerNexusPosition + new Vector2i(-2, 0)));
                engine.AttachEntity(ballista);
            }

            foreach (var unit in playerInitUnits)
            {
                var entity = unitTypeHelper.Create(searchGrid, unit.id, this, 0, 1, searchGrid.RectToLogic(new Vector2i(unit.x, unit.y)));
                engine.AttachEntity(entity);
            }

            if (enemyBallistaId != null)
            {
                var ballista = unitTypeHelper.Create(searchGrid, enemyBallistaId.Value, this, 1, 0, searchGrid.RectToLogic(enemyNexusPosition + new Vector2i(2, 0)));
                engine.AttachEntity(ballista);
            }

            foreach (var unit in enemyInitUnits)
            {
                var entity = unitTypeHelper.Create(searchGrid, unit.id, this, 1, 0, searchGrid.RectToLogic(new Vector2i(unit.x, unit.y)));
                engine.AttachEntity(entity);
            }

            foreach (var unit in enemyInitTowers)
            {
                var entity = unitTypeHelper.Create(searchGrid, unit.id, this, 1, 0, searchGrid.RectToLogic(new Vector2i(unit.x, unit.y)));
                engine.AttachEntity(entity);
            }
        }

        /// <summary>
        /// Places the player nexus and tells the player system where it stands; needs systemPlayer,
        /// which Initialize creates only for a non-zero economics level.
        /// </summary>
        public void AttachPlayerNexus()
        {
            systemPlayer.position = playerNexusPosition;
            CreateNexus(playerNexus, playerNexusHealth, 0, 1, playerNexusPosition, true);
            engine.AttachEntity(playerNexus);
        }

        /// <summary>
        /// Advances the battle by one engine update; whatever the systems do per update happens
        /// inside this call.
        /// </summary>
        public void Update()
        {
            engine.Update();
        }

        /// <summary>
        /// Builds a nexus out of components: a marker, an AI model with 100 in all three
        /// receptivity stats, the team that it seeks, health and a transform. Only the player nexus
        /// is created blocking.
        /// </summary>
        void CreateNexus(Entity entity, int health, int team, int seekingTeam, Vector2i position, bool blocking)
        {
            // component that marks this entity as nexus
            // this component is used by systems which targeting nexus by enemy units
            var nexusMarker = new ComponentNexusMarker();
            entity.AttachComponent(nexusMarker);

            var aiModel = new ComponentAiModel();
            aiModel.stats = new UnitModel();
            aiModel.stats.meleeReceptivity = 100;
            aiModel.stats.rangeReceptivity = 100;
            aiModel.stats.magicalReceptivity = 100;
            aiModel.targetTeamNumber = (sbyte)seekingTeam;
            entity.AttachComponent(aiModel);

            var team_ = new ComponentTeam((sbyte)team);
            entity.AttachComponent(team_);

            var health_ = new ComponentHealth(health);
            entity.AttachComponent(health_);

            var transform = new ComponentTransform();
            transform.blocking = blocking;
            transform.Position = searchGrid.RectToLogic(position);
            entity.AttachComponent(transform);

            // The enemy nexus gets two extra entities at (1, -2) and (1, 2) from its cell. They
            // carry the same marker, AI, team and health objects rather than copies, so the nexus
            // has three positions that can be targeted.
            if (team == 1)
            {
                var entityAux1 = new Entity(entity + " Aux");
                var entityAux2 = new Entity(entity + " Aux");
                entityAux1.AttachComponent(nexusMarker);
                entityAux2.AttachComponent(nexusMarker);
                entityAux1.AttachComponent(aiModel);
                entityAux2.AttachComponent(aiModel);
                entityAux1.AttachComponent(team_);
                entityAux2.AttachComponent(team_);
                entityAux1.AttachComponent(health_);
                entityAux2.AttachComponent(health_);
                var transformAux1 = new ComponentTransform();
                transformAux1.Position = searchGrid.RectToLogic(position + new Vector2i(1, -2));
                entityAux1.AttachComponent(transformAux1);
                var transformAux2 = new ComponentTransform();
                transformAux2.Position = searchGrid.RectToLogic(position + new Vector2i(1, 2));
                entityAux2.AttachComponent(transformAux2);
                engine.AttachEntity(entityAux1);
                engine.AttachEntity(entityAux2);
            }
        }

        public List<GameObject> obstacles_game_objects;
        /// <summary>
        /// Destroys the obstacle objects and every entity's Unity instance; entities without one
        /// are skipped, and a call before InitializeVisual or Initialize does nothing.
        /// </summary>
        public void DeinitVisuals()
        {
            if (obstacles_game_objects != null)
            {
                foreach (var obstacle_game_object in obstacles_game_objects)
                {
                    UnityEngine.Object.Destroy(obstacle_game_object);
                }
                obstacles_game_objects.Clear();
            }

            if (engine != null)
            {
                if (engine.entities != null)
                {
                    foreach (var entity in engine.entities)
                    {
                        var unityGameObjectComponent = entity.GetComponent<ComponentUnityGameObject>();
                        if (unityGameObjectComponent == null || null == unityGameObjectComponent.instance) continue;
                        UnityEngine.Object.Destroy(unityGameObjectComponent.instance);
                    }
                }
            }
        }

        public static SearchGridVisual searchGridVisual;
        SystemUnityMinimap systemUnityMinimap;
        /// <summary>
        /// Builds the Unity side of an initialized battle. The spells array must have at least as
        /// many entries as the spell tower returns spells.
        /// </summary>
        public void InitializeVisual(UIBattleMinimap minimapNode,
                                        GameObject[] spells, GameObject freeSpell,
                                        GameObject enemyGates, GameObject[] enemyGatesDisable, GameObject enemyGatesExplosion,
                                        UISlider playerNexusHpSlider, UILabel playerNexusHpLabel,
                                        UISlider enemyNexusHpSlider, UILabel enemyNexusHpLabel,
                                        UIPanel threeDimensionalGuiPanel)
        {
            searchGridVisual = new SearchGridVisual(searchGrid);

            // Snaps each node's height to the ground by casting a ray down from 100 units above
            // it; nodes with nothing below keep their height.
            foreach (var nodeItem in searchGrid.nodes)
            {
                if (nodeItem == null) continue;

                var pointVisual = nodeItem.world_position.ToVector3();
                var ray = new Ray(pointVisual + Vector3.up * 100f, Vector3.down);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    nodeItem.world_position.y = hit.point.y;
                }
            }

            string playBackgroundprefix = string.Empty;
            if (level != null)
            {
                // Odd scene ids try a "_night" variant of each obstacle prefab first and fall back
                // to the plain one. The cache keeps whichever loaded first for that id.
                playBackgroundprefix = (level.sceneId % 2 == 0) ? string.Empty : "_night";
            }
            obstacles_game_objects = new List<GameObject>();
            foreach (var item in obstacles)
            {
                // Ids below 0 or beyond the prefab table get no visual, which covers the -1 filler
                // barriers and connectors.
                if (item.id < 0 || item.id > ProjectSettingsDbObstacles.prefabs.Length - 1)
                    continue;
                GameObject prefabObstacle;
                if (!obstaclePrefabs.TryGetValue(item.id, out prefabObstacle))
                {
                    var name = ProjectSettingsDbObstacles.prefabs[item.id];
                    prefabObstacle = Resources.Load<GameObject>(name + playBackgroundprefix);
                    if (null == prefabObstacle)
                    { prefabObstacle = Resources.Load<GameObject>(name); }
                    obstaclePrefabs.Add(item.id, prefabObstacle);
                }

                var pos = new Vector2i(item.x, item.y);
                // Puts the prefab on the centre cell of the obstacle, using integer halves of its
                // size, and turns it by its angle around the up axis.
                pos += new Vector2i(item.width / 2, item.height / 2);
                var index = searchGrid.RectToIndex(pos);
                var obj = UnityEngine.Object.Instantiate(prefabObstacle) as GameObject;
                obj.transform.position = searchGrid.nodes[index].world_position.ToVector3();

                obj.transform.rotation = Quaternion.AngleAxis((float)item.angle, Vector3.up);
                obstacles_game_objects.Add(obj);
            }

            // Rendering systems go on the same engine as the logic systems, and the nexus health
            // UI components must be attached before the player nexus banner.
            engine.AttachSystem(new SystemUnityEnemyGates(enemyGates, enemyGatesDisable, enemyGatesExplosion));
            engine.AttachSystem(new SystemUnityModificatorEffectHealthTarget());
            engine.AttachSystem(new SystemUnityModificatorEffectReceptivityTarget());
            engine.AttachSystem(new SystemUnityModificatorEffectSpeedTarget());
            engine.AttachSystem(new SystemUnityModificatorEffectAoe());
            engine.AttachSystem(new SystemUnityGameObjectManager());
            engine.AttachSystem(new SystemUnityAIAnimatorController());
            engine.AttachSystem(new SystemUnityLookAtTarget());
            engine.AttachSystem(systemUnityMinimap = new SystemUnityMinimap(minimapNode));
            engine.AttachSystem(new SystemUnityHealth(threeDimensionalGuiPanel));
            engine.AttachSystem(new SystemUnityNexusHealth());
            enemyNexus.AttachComponent(new ComponentUnityNexusHealth { healthSlider = enemyNexusHpSlider.GetOrAddComponent<NexusHealthSlider>(), healthLabel = enemyNexusHpLabel });
            playerNexus.AttachComponent(new ComponentUnityNexusHealth { healthSlider = playerNexusHpSlider.GetOrAddComponent<NexusHealthSlider>(), healthLabel = playerNexusHpLabel });
            var bannerGameObject = Resources.Load<GameObject>("Buildings/Banner");
            playerNexus.AttachComponent(new ComponentUnityGameObject { instance = UnityEngine.Object.Instantiate(bannerGameObject) as GameObject });

            // Outside enemy visit or choose mode, each spell from the spell tower is bound to the
            // button at the same index, and the free spell button is set up. The local town here
            // is the building from the user model, not the town field.
            bool isEnemyMode = Rendering.CuteTowers.IsEnemyVisitMode || Rendering.CuteTowers.IsEnemyChooseMode;
            if (!isEnemyMode)
            {
                // setup battle buttons
                var town = models.user.UserModel.Instance.GetBuildingWithId((int)models.content.building.BuildingName.SpellTower);
                var _spells = town.GetAllSpells();
                for (int spellIndex = 0; spellIndex < _spells.Length; spellIndex++)
                {
                    var cell_spell = _spells[spellIndex];
                    var spellGO = spells[spellIndex];
                    var spellObj = spellGO.GetComponent<UIBattleSpell>();
                    spellObj.Set(cell_spell);
                    spellObj.CreateMarker();
                }

                var freeSpellGO = freeSpell.GetComponent<UIBattleFreeSpell>();
                freeSpellGO.Set();
                freeSpellGO.CreateMarker();
            }
        }

        /// <summary>
        /// Needs InitializeVisual first, since it updates the minimap system created there once,
        /// right after giving the player nexus an animator.
        /// </summary>
        public void StartVisual()
        {
            playerNexus.AttachComponent(new ComponentUnityAnimator());
            systemUnityMinimap.Update();
        }
    }
}
