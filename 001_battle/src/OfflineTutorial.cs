/*
 * Stands in for the game server while offline mode is on. IsOfflineCommand decides which commands
 * still go over the network, and RunCommand answers the rest by changing a cached user snapshot
 * and building the result types the caller expects. The snapshot (user) and the registration
 * result (register) are written as JSON under the persistent data folder by SaveRegisterResult and
 * SaveUserModel, reloaded by an OfflineSyncCommand, and rewritten after every RunCommand. A
 * BattleModel built by the PVE start handler is shared with the battle-end handlers, which read
 * its rewards and then clear it. All handlers within one command use a single timestamp, taken at
 * the start of RunCommand.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Type = System.Type;
using UnityEngine;
using models.content;
using models.user;
using models.user.spell;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.queue;
using JsonFx.Json;
using Command.user;

public static class OfflineTutorial
{
    /// <summary>
    /// Three rows of unit ids. The battle handlers look up each spent unit id in these rows, and
    /// row i increments array metric 23 at key i + 1. The first row that contains the id wins, and
    /// an id in no row counts toward no group. For example, unit 26 is in row index 1, so spending
    /// it adds to metrics[23, 2].
    /// </summary>
    public static int[][] group_units = new int[][]{
        new int[]{ 1, 2, 3, 24, 29, 30, 35, 38 },
        new int[]{ 4, 5, 6, 26, 31, 32, 36, 39 },
        new int[]{ 7, 8, 9, 28, 33, 34, 37, 40 },
    };

    /// <summary>
    /// Both files live under Application.persistentDataPath and are deleted together by
    /// RemoveOfflineData.
    /// </summary>
    public static string registerPath = Application.persistentDataPath + "/register_offline.json";
    public static string userPath = Application.persistentDataPath + "/user_offline.json";
    
    /// <summary>
    /// Filled by SaveRegisterResult or by loading during an OfflineSyncCommand; on load its
    /// seasonRewards are pushed into ProjectSettingsUser.
    /// </summary>
    public static RegisterResult register;
    /// <summary>
    /// The state every handler reads and changes. It stays null until SaveUserModel or an
    /// OfflineSyncCommand fills it, so those must run before any other offline command.
    /// </summary>
    public static OfflineSyncResult user;
    /// <summary>
    /// Set by the PVE start handler and read, then set to null, by the battle-end handlers. An end
    /// command therefore needs a start command before it.
    /// </summary>
    public static BattleModel battle;

    /// <summary>
    /// Read once from the PlayerPrefs key "offline" when the class is first used. The setter writes
    /// the flag back and calls Save, so the choice survives a restart.
    /// </summary>
    static bool _enabled = PlayerPrefs.GetInt("offline", 0) == 1;
    public static bool enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            _enabled = value;
            PlayerPrefs.SetInt("offline", _enabled? 1: 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Copied from Server.Now at the start of each RunCommand. Helpers such as GetUnitsCounts and
    /// AddUnit read it, so a call outside RunCommand sees the previous command's time, or 0 before
    /// the first command.
    /// </summary>
    static long command_server_now;

    /// <summary>
    /// Returns true only when offline mode is enabled and the command is not one of the listed
    /// types, which always go to the network. Any other type counts as offline, including types
    /// that RunCommand has no branch for; those get a null result.
    /// </summary>
    public static bool IsOfflineCommand<T>(CommandBase<T> command) where T : ResultBase
    {
        if (!enabled)
            return false;

        if (command is RegisterCommand)
            return false;

        if (command is GoogleLinkCommand)
            return false;

        if (command is GoogleAuthCommand)
            return false;

        // The content command is answered offline only when the content file exists, because
        // RunCommand reads that file to build the result.
        if (command is UpdateContentCommand && !File.Exists(ContentModel.contentPath))
            return false;

        if (command is AuthCommand)
            return false;

        if (command is SyncCommand)
            return false;

        if (command is NameCommand)
            return false;

        if (command is GameFinishCommand)
            return false;

        if (command is TutorialFinishCommand)
            return false;

        if (command is FacebookLinkCommand)
            return false;

        if (command is TwitterLinkCommand)
            return false;
        
        return true;
    }

    /// <summary>
    /// Deletes whichever of the two files exists. The in-memory register and user fields are left
    /// as they are.
    /// </summary>
    public static void RemoveOfflineData()
    {
        if (File.Exists(registerPath))
            File.Delete(registerPath);

        if (File.Exists(userPath))
            File.Delete(userPath);
    }

    /// <summary>
    /// Keeps the result in memory and overwrites the register file with its JSON.
    /// </summary>
    public static void SaveRegisterResult(RegisterResult result)
    {
        register = result;

        string response_json = JsonWriter.Serialize(register);
        File.WriteAllText(registerPath, response_json);
    }

    /// <summary>
    /// Builds a fresh snapshot from the live model. Progress and wallet are rebuilt field by field,
    /// and buildings, units and spells are rebuilt as new slot lists, while metrics, defense2 and
    /// the scalar fields are assigned directly. A null list on the model yields an empty list. The
    /// snapshot then overwrites the user file.
    /// </summary>
    public static void SaveUserModel(UserModel user_model)
    {
        user = new OfflineSyncResult();

        user.name = user_model.name;

        user.progress = new ProgressModel()
        {
            claimedAchievements = user_model.progress.claimedAchievements,
            exp = user_model.progress.exp,
            level = user_model.progress.level,
            nextCampaignId = user_model.progress.nextCampaignId,
        };

        user.wallet = new WalletModel
        {
            crystal = user_model.wallet.crystal,
            food = user_model.wallet.food,
            foodTime = user_model.wallet.foodTime,
            freeCrystal = user_model.wallet.freeCrystal,
            gold = user_model.wallet.gold,
            goldTime = user_model.wallet.goldTime,
            stone = user_model.wallet.stone,
            stoneTime = user_model.wallet.stoneTime,
            wood = user_model.wallet.wood,
            woodTime = user_model.wallet.woodTime
        };

        user.metrics = user_model.metrics;
        user.defense2 = user_model.defense2;
        user.rating = user_model.rating;
        user.defenseLogCheckTime = user_model.defenseLogCheckTime;
        user.defenseDate = user_model.defenseDate;

        // Mission progress is not taken from the model; it starts as an empty list.
        user.missionInfo = new List<MissionInfo>();

        user.buildings = new List<models.user.building.BuildingSlot>();

        if (user_model.buildings != null)
        {
            foreach (var building in user_model.buildings)
                user.buildings.Add(new models.user.building.BuildingSlot() { id = building.id, grade = building.grade, upgradeEndTime = building.upgradeEndTime });
        }

        user.units = new List<models.user.building.UnitSlot>();

        if (user_model.units != null)
        {
            // Each unit copy carries only id, stats and requiredLevel; the unit's count is not set
            // here.
            foreach (var unit in user_model.units)
                user.units.Add(new models.user.building.UnitSlot() { id = unit.id, stats = unit.stats, requiredLevel = unit.requiredLevel });
        }

        user.spells = new List<SpellSlotModel>();

        if (user_model.spells != null)
        {
            foreach (var spell in user_model.spells)
                user.spells.Add(new SpellSlotModel() { id = spell.id, grade = spell.grade, count = spell.count, requiredPlayerLevel = spell.requiredPlayerLevel });
        }


        string user_json = JsonWriter.Serialize(user);
        File.WriteAllText(userPath, user_json);
    }

    /// <summary>
    /// Settles the training queue. Every entry whose productionEndTime is at or before
    /// command_server_now is removed, and it adds one to its unit slot's count. The method then
    /// reports each slot whose count is not zero. For example, with unit 4 queued to end at 1000
    /// and at 2000 and now at 1500, the first entry is removed and unit 4 gains one, while the
    /// second stays queued.
    /// </summary>
    private static List<models.user.queue.EntityCount> GetUnitsCounts()
    {
        // unit train
        var finished_items = new List<EntityProduction>();

        foreach (var item in user.unitTrainQueue)
        {
            if (item.productionEndTime > command_server_now)
                continue;

            finished_items.Add(item);
        }

        // Removal happens in its own loop because removing from a List while a foreach runs over
        // it throws InvalidOperationException.
        foreach (var finished_item in finished_items)
            user.unitTrainQueue.Remove(finished_item);

        foreach (var finished_item in finished_items)
        {
            var unit_slot = user.GetUnitById(finished_item.id);
            unit_slot.count++;
        }

        var unit_count_list = new List<EntityCount>();

        foreach (var unit_slot in user.units)
        {
            if (unit_slot.count == 0)
                continue;

            unit_count_list.Add(new EntityCount() { id = unit_slot.id, count = unit_slot.count });
        }

        return unit_count_list;
    }

    /// <summary>
    /// Adds the collected resources and experience, then levels up as long as exp reaches the next
    /// level's threshold. Each step subtracts the threshold, sets the level, raises newLevel and
    /// pays that level's wallet rewards. For example, at level 2 with exp 90 plus 30 gained and a
    /// threshold of 100, the result is exp 20 and level 3, with level 3's rewards paid. The
    /// threshold for level 4 is then checked.
    /// </summary>
    private static void GetCollected(battle.Systems.SystemModificatorHealth2Target.Resources collected)
    {
        user.wallet.gold += collected.gold;
        user.wallet.wood += collected.wood;
        user.wallet.stone += collected.stone;
        user.progress.exp += collected.experience;

        var exp_next = ExperienceModel.GetById(user.progress.level + 1);

        while (user.progress.exp >= exp_next.exp)
        {
            user.progress.exp -= exp_next.exp;
            user.progress.level = exp_next.level;
            user.newLevel = true;

            user.wallet.gold += exp_next.goldReward;
            user.wallet.food += exp_next.foodReward;
            user.wallet.stone += exp_next.stoneReward;
            user.wallet.wood += exp_next.woodReward;
            user.wallet.crystal += exp_next.crystalReward;

            exp_next = ExperienceModel.GetById(user.progress.level + 1);
        }
    }

    /// <summary>
    /// Dispatches on the command's runtime type. Each branch builds a concrete result and casts it
    /// with "as RT", so a command paired with the wrong RT yields null, as does a command with no
    /// branch. Results that are GameResultBase get the content version and the command time. The
    /// user file is rewritten after every call, whichever branch ran. The callback is then invoked
    /// at once, before this method returns, with the result, which may be null.
    /// </summary>
    public static void RunCommand<CT, RT>(CT command, RestClient.SuccessCallback<RT> successCallback) where CT : CommandBase<RT> where RT : ResultBase
    {
        // Captured first so every handler and helper in this call uses the same time.
        command_server_now = Server.Now;

        RT result = null;

        // Reads both files; File.ReadAllText throws if either is missing. The loaded snapshot is
        // itself the sync result.
        if (command is OfflineSyncCommand)
        {
            Debug.Log("offline sync result was found; loading");
            
            string register_json = File.ReadAllText(registerPath);
            register = JsonReader.Deserialize<RegisterResult>(register_json);
            ProjectSettingsUser.seasonRewards = register.seasonRewards;

            string user_file_json = File.ReadAllText(userPath);
            user = JsonReader.Deserialize<OfflineSyncResult>(user_file_json);

            result = user as RT;
        }
        else if (command is UpdateContentCommand)
        {
            Debug.Log("offline content result was found; loading");
            
            string response_json = File.ReadAllText(ContentModel.contentPath);
            // The raw text of the content file is handed back as the content of the result.
            result = new ContentEncryptedResult()
            {
                content = response_json
            } as RT;
        }
        else if (command is PingCommand)
        {
            result = new PingResult()
            {
                status = true
            } as RT;
        }
        else if (command is TutorialPveEndCommand)
        {
            TutorialPveEndCommand real_command = command as TutorialPveEndCommand;
            result = RunCommand_TutorialPveEndCommand(real_command) as RT;
        }
        else if (command is BattleVerifyCommand)
        {
            BattleVerifyCommand real_command = command as BattleVerifyCommand;
            result = RunCommand_BattleVerifyCommand(real_command) as RT;
        }
        else if (command is TutorialPvpEndCommand)
        {
            TutorialPvpEndCommand real_command = command as TutorialPvpEndCommand;
            result = RunCommand_TutorialPvpEndCommand(real_command) as RT;
        }
        else if (command is DefenseLogCommand)
        {
            // The defense log is always empty; the check time is set to the command time.
            result = new DefenseLogResult()
            {
                defenseLogCheckTime = command_server_now,
                defenseLog = new List<DefenseLogModel>(),

                wallet = user.wallet,
                rating = user.rating,
            } as RT;
        }
        else if (command is BuildingUpgradeCommand)
        {
            BuildingUpgradeCommand real_command = command as BuildingUpgradeCommand;
            result = RunCommand_BuildingUpgradeCommand(real_command) as RT;
        }
        else if (command is FinishBuildingUpgradeCommand)
        {
            FinishBuildingUpgradeCommand real_command = command as FinishBuildingUpgradeCommand;
            result = RunCommand_FinishBuildingUpgradeCommand(real_command) as RT;
        }
        else if (command is CheckBuildingUpgradeCommand)
        {
            CheckBuildingUpgradeCommand real_command = command as CheckBuildingUpgradeCommand;
            result = RunCommand_CheckBuildingUpgradeCommand(real_command) as RT;
        }
        else if (command is UnitTrainEditCommand)
        {
            UnitTrainEditCommand real_command = command as UnitTrainEditCommand;
            result = RunCommand_UnitTrainEditCommand(real_command) as RT;
        }
        else if (command is UnitTrainCheckCommand)
        {
            UnitTrainCheckCommand real_command = command as UnitTrainCheckCommand;
            result = RunCommand_UnitTrainCheckCommand(real_command) as RT;
        }
        else if (command is UnitTrainFinishCommand)
        {
            UnitTrainFinishCommand real_command = command as UnitTrainFinishCommand;
            result = RunCommand_UnitTrainFinishCommand( real_command ) as RT;
        }
        else if (command is CollectCommandBase)
        {
            // One branch covers every CollectCommandBase subclass; RunCommand_CollectCommand tells
            // them apart.
            CollectCommandBase real_command = command as CollectCommandBase;
            result = RunCommand_CollectCommand(real_command) as RT;
        }
        else if (command is BattleActionsCommand)
        {
            BattleActionsCommand real_command = command as BattleActionsCommand;
            result = RunCommand_BattleActionsCommand(real_command) as RT;
        }
        else if (command is PveStartCommand)
        {
            PveStartCommand real_command = command as PveStartCommand;
            result = RunCommand_PveStartCommand(real_command) as RT;
        }
        else if (command is AchievementClaimCommand)
        {
            AchievementClaimCommand real_command = command as AchievementClaimCommand;
            result = RunCommand_AchievementClaimCommand(real_command) as RT;
        }
        else if (command is DefenseBuyCommand)
        {
            DefenseBuyCommand real_command = command as DefenseBuyCommand;
            result = RunCommand_DefenseBuyCommand(real_command) as RT;
        }
        else if (command is DefenseSellCommand)
        {
            DefenseSellCommand real_command = command as DefenseSellCommand;
            result = RunCommand_DefenseSellCommand(real_command) as RT;
        }
        else if (command is DefenseSyncCommand)
        {
            DefenseSyncCommand real_command = command as DefenseSyncCommand;
            result = RunCommand_DefenseSyncCommand(real_command) as RT;
        }
        else if (command is UnitsSetCommand)
        {
            UnitsSetCommand real_command = command as UnitsSetCommand;
            result = RunCommand_UnitsSetCommand(real_command) as RT;
        }

        if (result != null)
        {
            GameResultBase game_result = result as GameResultBase;
            
            if (game_result != null)
            {
                game_result.contentVersion = ContentModel.contentVersion;
                game_result.time = command_server_now;
            }
        }

        // Saving here keeps the file in step with memory after every command, including ones that
        // change nothing, such as Ping.
        string user_json = JsonWriter.Serialize(user);
        File.WriteAllText(userPath, user_json);

        successCallback(result);
    }

    /// <summary>
    /// Adds the achievement id to the claimed list without checking for duplicates. The
    /// achievement's crystalReward is added to the wallet and also to simple metric 18, which is
    /// the only metric returned.
    /// </summary>
    static AchievementClaimResult RunCommand_AchievementClaimCommand(AchievementClaimCommand real_command)
    {
        user.progress.claimedAchievements.Add(real_command.achievementId);

        var achievement_model = AchievementModel.GetById(real_command.achievementId);
        user.wallet.crystal += achievement_model.crystalReward;
        var metric_model = user.metrics[18];
        metric_model.value += achievement_model.crystalReward;
        Debug.Log("got crystals: " + achievement_model.crystalReward);
        var updated_simples = new List<SimpleMetric>() { metric_model };

        Debug.Log("CRYSTALS: " + user.wallet.crystal);

        AchievementClaimResult result = new AchievementClaimResult()
        {
            claimedAchievements = user.progress.claimedAchievements,
            updatedSimpleMetrics = updated_simples,
            crystal = user.wallet.crystal
        };

        return result;
    }

    /// <summary>
    /// Each frame that carries a unit id counts as spending one unit of it: the unit's count drops
    /// by one and its group counter rises by one. Every slot with a nonzero count is returned,
    /// together with all three group values of metric 23, changed or not. For example, frames
    /// spending units 1, 1 and 26 leave unit 1 two lower and unit 26 one lower, and add 2 to
    /// metrics[23, 1] and 1 to metrics[23, 2].
    /// </summary>
    static BattleActionsResult RunCommand_BattleActionsCommand(BattleActionsCommand real_command)
    {
        var group_counter = new ArrayMetricValue[]
        {
            user.metrics[23, 1],
            user.metrics[23, 2],
            user.metrics[23, 3],
        };

        var actions = real_command.data as battle.Utilities.PlayerActions;

        foreach (var kv in actions.frames)
        {
            // Frames without a unit carry no spending and are skipped.
            if (kv.Value.unit == null)
                continue;

            var unit = user.GetUnitById(kv.Value.unit.Value);
            unit.count--;

            for (int i = 0; i < group_units.Length; i++)
            {
                var group = group_units[i];

                int idx_unit = Array.IndexOf<int>(group, kv.Value.unit.Value);

                if (idx_unit < 0)
                    continue;

                // The counter is a metric value object held by user.metrics, so the increment
                // lands in the snapshot that is saved after the command.
                group_counter[i].value++;
                break;
            }
        }

        var unit_count_list = new List<EntityCount>();

        foreach (var unit_slot in user.units)
        {
            if (unit_slot.count == 0)
                continue;

            unit_count_list.Add(new EntityCount() { id = unit_slot.id, count = unit_slot.count });
        }

        var updated_arrms = new List<ArrayMetric>()
        {
            new ArrayMetric()
            {
                id = 23,
                values = new List<ArrayMetricValue>(group_counter)
            },
        };

        var result = new BattleActionsResult()
        {
            unitCounts = unit_count_list,
            status = true,
            updatedArrayMetrics = updated_arrms,
        };

        return result;
    }

    /// <summary>
    /// Spends units the same way as the battle actions handler, then pays rewards for level ids 2
    /// and 3 only. For any other level, the metric lists and missionInfo in the result stay null.
    /// The damage percent is read from the running battle engine, and the shared battle is cleared
    /// at the end.
    /// </summary>
    public static BattleVerifyResult RunCommand_BattleVerifyCommand(BattleVerifyCommand real_command)
    {
        var group_counter = new ArrayMetricValue[]
        {
            user.metrics[23, 1],
            user.metrics[23, 2],
            user.metrics[23, 3],
        };

        var actions = real_command.data as battle.Utilities.PlayerActions;

        foreach (var kv in actions.frames)
        {
            if (kv.Value.unit == null)
                continue;

            var unit = user.GetUnitById(kv.Value.unit.Value);
            unit.count--;

            for (int i = 0; i < group_units.Length; i++)
            {
                var group = group_units[i];

                int idx_unit = Array.IndexOf<int>(group, kv.Value.unit.Value);

                if (idx_unit < 0)
                    continue;

                group_counter[i].value++;
                break;
            }
        }

        var unit_count_list = new List<EntityCount>();

        foreach (var unit_slot in user.units)
        {
            if (unit_slot.count == 0)
                continue;

            unit_count_list.Add(new EntityCount() { id = unit_slot.id, count = unit_slot.count });
        }

        List<SimpleMetric> updated_simples = null;
        List<ArrayMetric> updated_arrms = null;
        MissionInfo missionInfo = null;

        if (battle.levelId == 2)
        {
            // The collected totals live on the rendering object and are overwritten here from the
            // battle's data before any reward is paid.
            var collected = Rendering.CuteTowers.thisStatic.collected;

            // A battle with zero stars pays nothing; otherwise the enemy's wallet and the battle's
            // reward exp are paid in full, with a missing reward exp counted as 0.
            if (real_command.starsCount == 0)
            {
                collected.gold = 0;
                collected.wood = 0;
                collected.stone = 0;
                collected.experience = 0;
            }
            else
            {
                collected.gold = battle.enemyGold;
                collected.wood = battle.enemyWood;
                collected.stone = battle.enemyStone;
                collected.experience = battle.rewardExp ?? 0;
            }

            // The crystal total is recorded before GetCollected, so the difference afterwards
            // equals the crystals paid by level-ups. For example, 40 before and one level-up worth
            // 5 gives 45, so metric 18 gains 5.
            int crystals = user.wallet.crystal;

            GetCollected(collected);

            var metric1 = user.metrics[9];
            metric1.value += 1;

            var metric2 = user.metrics[11];
            metric2.value += collected.gold;

            var metric3 = user.metrics[18];
            metric3.value += user.wallet.crystal - crystals;

            updated_simples = new List<SimpleMetric>() { metric1, metric2, metric3, };

            var arrm3 = user.metrics[3, 7];
            arrm3.value = 1;

            updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 23,
                    values = new List<ArrayMetricValue>(group_counter)
                },

                new ArrayMetric()
                {
                    id = 3,
                    values = new List<ArrayMetricValue>() { arrm3 }
                },
            };

            // The mission's remaining loot is reduced by what was just taken and floored at 0. For
            // example, 100 gold remaining minus 60 collected leaves 40, and 100 minus 120 leaves
            // 0.
            missionInfo = user.GetMissionInfo(battle.levelId.Value);

            missionInfo.gold = Math.Max(0, missionInfo.gold - collected.gold);
            missionInfo.wood = Math.Max(0, missionInfo.wood - collected.wood);
            missionInfo.stone = Math.Max(0, missionInfo.stone - collected.stone);
            missionInfo.exp = Math.Max(0, missionInfo.exp - collected.experience);

            // The best star count so far is kept and capped at 3.
            missionInfo.starsCount = Math.Min(3, Math.Max(missionInfo.starsCount, real_command.starsCount.Value));

            // The campaign moves on only after a win with at least one star, and only when this
            // level is the current frontier or beyond it.
            if (real_command.starsCount > 0 && user.progress.nextCampaignId <= battle.levelId.Value)
                user.progress.nextCampaignId = battle.levelId.Value + 1;
        }
        else if (battle.levelId == 3)
        {
            // Unlike level 2, the collected totals are used as they come from the rendering
            // object, whatever the star count.
            var collected = Rendering.CuteTowers.thisStatic.collected;

            int crystals = user.wallet.crystal;

            GetCollected(collected);

            var metric1 = user.metrics[9];
            metric1.value += 1;

            var metric2 = user.metrics[11];
            metric2.value += collected.gold;

            var metric3 = user.metrics[18];
            metric3.value += user.wallet.crystal - crystals;

            updated_simples = new List<SimpleMetric>() { metric1, metric2, metric3, };

            var arrm3 = user.metrics[3,4];
            arrm3.value = 1;

            updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 23,
                    values = new List<ArrayMetricValue>(group_counter)
                },

                new ArrayMetric()
                {
                    id = 3,
                    values = new List<ArrayMetricValue>() { arrm3 }
                },
            };

            missionInfo = user.GetMissionInfo(battle.levelId.Value);

            missionInfo.gold = Math.Max(0, missionInfo.gold - collected.gold);
            missionInfo.wood = Math.Max(0, missionInfo.wood - collected.wood);
            missionInfo.stone = Math.Max(0, missionInfo.stone - collected.stone);
            missionInfo.exp = Math.Max(0, missionInfo.exp - collected.experience);

            missionInfo.starsCount = Math.Min(3, Math.Max(missionInfo.starsCount, real_command.starsCount.Value));

            if (real_command.starsCount > 0 && user.progress.nextCampaignId <= battle.levelId.Value)
                user.progress.nextCampaignId = battle.levelId.Value + 1;
        }

        BattleVerifyResult result = new BattleVerifyResult()
        {
            progress = user.progress,
            rating = user.rating,
            wallet = user.wallet,
            starsCount = real_command.starsCount.Value,
            spells = user.spells,
            updatedSimpleMetrics = updated_simples,
            updatedArrayMetrics = updated_arrms,
            unitCounts = unit_count_list,
            missionInfo = missionInfo,
            damagePercent = Rendering.CuteTowers.thisStatic.battleEngine.systemModificatorHealth2Target.damage_percent,
        };
        
        // Cleared so that a later end command needs a new PVE start.
        battle = null;

        return result;
    }
    
    /// <summary>
    /// Starts an upgrade using the grade entry at index user_building.grade. The upgrade time is
    /// given in minutes and converted to milliseconds: for example, 5 minutes gives now + 300000. A
    /// missing price counts as 0. The wallet is not checked before the prices are subtracted.
    /// </summary>
    public static BuildingUpgradeResult RunCommand_BuildingUpgradeCommand(BuildingUpgradeCommand real_command)
    {
        var user_building = user.GetBuildingWithId(real_command.buildingId);
        var building_model = models.content.building.BuildingModel.GetById(user_building.id);
        models.content.building.Grade grade_model = building_model.grades[user_building.grade];

        user_building.upgradeEndTime = command_server_now + grade_model.upgradeTime.Value * 60 * 1000;

        user.wallet.wood = user.wallet.wood - (grade_model.upgradeWoodPrice ?? 0);
        user.wallet.stone = user.wallet.stone - (grade_model.upgradeStonePrice ?? 0);

        BuildingUpgradeResult result = new BuildingUpgradeResult()
        {
            building = user_building,
            wallet = user.wallet,
        };

        return result;
    }

    /// <summary>
    /// Completes the upgrade only if its end time has passed when compared with a fresh Server.Now.
    /// The grade then goes up by one and the end time is cleared. For building 6, the spell named
    /// by the grade entry at the new grade minus one gets a count of 5. Array metric 1, keyed by
    /// building id, is set to the new grade. If the upgrade is not complete, the building is
    /// returned unchanged and the spell and metrics stay null.
    /// </summary>
    public static CheckBuildingUpgradeResult RunCommand_CheckBuildingUpgradeCommand(CheckBuildingUpgradeCommand real_command)
    {
        var user_building = user.GetBuildingWithId(real_command.buildingId);
        SpellSlotModel unlocked_spell = null;
        List<ArrayMetric> updated_arrms = null;

        if (user_building.upgradeEndTime != null &&
            user_building.upgradeEndTime <= Server.Now)
        {
            user_building.grade++;
            user_building.upgradeEndTime = null;

            if (real_command.buildingId == 6)
            {
                var building_model = models.content.building.BuildingModel.GetById(user_building.id);
                var grade_model = building_model.grades[user_building.grade - 1];

                unlocked_spell = user.GetSpellById(grade_model.unlockSpell.Value);
                unlocked_spell.count = 5;
            }

            var metric = user.metrics[1, real_command.buildingId];
            metric.value = user_building.grade;

            updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 1,
                    values = new List<ArrayMetricValue>()
                    {
                        metric
                    }
                }
            };
        }

        CheckBuildingUpgradeResult result = new CheckBuildingUpgradeResult()
        {
            building = user_building,
            progress = user.progress,
            wallet = user.wallet,
            updatedArrayMetrics = updated_arrms,
            spell = unlocked_spell,
        };

        return result;
    }

    /// <summary>
    /// Each of the four resources pays 50 only the first time it is collected; a flag in
    /// user.collected at index 0 to 3 makes later collects pay 0. Array metric 10 at the same index
    /// grows by the amount paid. All four wallet values are returned, each stamped with the command
    /// time. For example, the first gold collect adds 50 gold and 50 to metrics[10, 0], and the
    /// second adds nothing.
    /// </summary>
    public static CollectResult RunCommand_CollectCommand(CollectCommandBase real_command)
    {
        int count = 50;
        int index = -1;
        if (real_command is GoldCollectCommand)
        {
            index = 0;
            if (user.collected[index])
                count = 0;
            user.wallet.gold += count;
        }
        else if(real_command is FoodCollectCommand)
        {
            index = 1;
            if (user.collected[index])
                count = 0;
            user.wallet.food += count;
        }
        else if (real_command is WoodCollectCommand)
        {
            index = 2;
            if (user.collected[index])
                count = 0;
            user.wallet.wood += count;
        }
        else if (real_command is StoneCollectCommand)
        {
            index = 3;
            if (user.collected[index])
                count = 0;
            user.wallet.stone += count;
        }

        // The flag is set after paying, so only the first collect per resource is paid.
        user.collected[index] = true;

        var metric10_index = user.metrics[10, index];
        metric10_index.value += count;
        var updated_arrms = new List<ArrayMetric> {
            new ArrayMetric() { id = 10, values = new List<ArrayMetricValue>() { metric10_index } },
        };

        CollectResult result = new CollectResult()
        {
            gold = user.wallet.gold,
            goldTime = command_server_now,
            food = user.wallet.food,
            foodTime = command_server_now,
            wood = user.wallet.wood,
            woodTime = command_server_now,
            stone = user.wallet.stone,
            stoneTime = command_server_now,
            updatedArrayMetrics = updated_arrms
        };

        return result;
    }

    /// <summary>
    /// The client may send a full node array, which replaces the stored one. The node at (x, y) is
    /// then looked up. A found node that already holds an object (object_type not 0) blocks the
    /// purchase. A missing node is created and appended. A purchase marks the node as type 1 with
    /// the built id and charges the tower's wood and stone cost.
    /// </summary>
    static DefenseSyncResult RunCommand_DefenseBuyCommand(DefenseBuyCommand real_command)
    {
        var data = real_command.data as DefenseBuyCommand.Data;

        if (data.nodes != null)
            user.defense2.objects = data.nodes;
        
        var node_model = default(DefenseNodeModel);

        if (user.defense2.objects != null)
        {
            for (int i = 0; i < user.defense2.objects.Length; ++i)
            {
                var node = user.defense2.objects[i];

                if (data.x != node.x ||
                    data.y != node.y)
                {
                    continue;
                }

                node_model = node;

                break;
            }
        }

        if (node_model != null)
        {
            if (node_model.object_type != 0)
                node_model = null;
        }
        else
        {
            node_model = new DefenseNodeModel()
            {
                x = data.x,
                y = data.y,
            };

            if (user.defense2.objects == null)
            {
                user.defense2.objects = new DefenseNodeModel[]
                {
                    node_model
                };
            }
            else
            {
                // Arrays cannot grow, so the array is replaced with a copy one element longer.
                var nodes_list = new List<DefenseNodeModel>(user.defense2.objects);
                nodes_list.Add(node_model);
                user.defense2.objects = nodes_list.ToArray();
            }
        }

        if (node_model != null)
        {
            node_model.object_type = 1;
            node_model.object_id = data.build_id;

            var unit_slot = user.GetUnitById(data.build_id);
            var unit_model = UnitModel.GetById(data.build_id);

            user.wallet.wood -= PlayerTownStructure.GetTowerCostWood(data.build_id, -1);
            user.wallet.stone -= PlayerTownStructure.GetTowerCostStone(data.build_id, -1);
        }

        var result = new DefenseSyncResult()
        {
            nodes = user.defense2.objects,
            wallet = user.wallet,
        };

        return result;
    }

    /// <summary>
    /// After an optional full replacement of the nodes, the node at (sellX, sellY) is removed. If
    /// it held a tower (type 1), half of that tower's price at the unit's current level is
    /// refunded, using integer division: for example, a price of 75 wood refunds 37. If no node
    /// matches, nothing changes.
    /// </summary>
    static DefenseSyncResult RunCommand_DefenseSellCommand(DefenseSellCommand real_command)
    {
        var data = real_command.data as DefenseSellCommand.Data;

        if (data.nodes != null)
            user.defense2.objects = data.nodes;

        var node_model = default(DefenseNodeModel);

        if (user.defense2.objects != null)
        {
            for (int i = 0; i < user.defense2.objects.Length; ++i)
            {
                var node = user.defense2.objects[i];

                if (node.x != data.sellX ||
                    node.y != data.sellY)
                {
                    continue;
                }

                node_model = node;

                break;
            }
        }

        if (node_model != null &&
            user.defense2.objects != null &&
            user.defense2.objects.Length > 0)
        {
            var nodes_list = new List<DefenseNodeModel>(user.defense2.objects);
            nodes_list.Remove(node_model);
            user.defense2.objects = nodes_list.ToArray();

            if (node_model.object_type == 1)
            {
                var unit_slot = user.GetUnitById(node_model.object_id);
                var unit_model = UnitModel.GetById(node_model.object_id);

                user.wallet.wood += unit_model.RankTowerPricesWood[unit_slot.CurrentLevel] / 2;
                user.wallet.stone += unit_model.RankTowerPricesStone[unit_slot.CurrentLevel] / 2;
            }
        }

        var result = new DefenseSyncResult()
        {
            nodes = user.defense2.objects,
            wallet = user.wallet,
        };

        return result;
    }

    static DefenseSyncResult RunCommand_DefenseSyncCommand(DefenseSyncCommand real_command)
    {
        var data = real_command.data as DefenseSyncCommand.Data;

        // The stored nodes are replaced wholesale with whatever the client sent, null included.
        user.defense2.objects = data.nodes;

        var result = new DefenseSyncResult()
        {
            nodes = user.defense2.objects,
            wallet = user.wallet,
        };

        return result;
    }

    /// <summary>
    /// Charges crystals for the remaining whole minutes: UpgradeRemainedSeconds divided by 60 and
    /// truncated, so 150 seconds counts as 2 minutes. The building's grade and end time are only
    /// read here. The metric takes the current grade, and for building 6 the unlocked spell comes
    /// from grade entry grade minus one, with its count set to 5.
    /// </summary>
    public static FinishBuildingUpgradeResult RunCommand_FinishBuildingUpgradeCommand(FinishBuildingUpgradeCommand real_command)
    {
        var user_building = user.GetBuildingWithId(real_command.buildingId);
        SpellSlotModel unlocked_spell = null;
        List<ArrayMetric> updated_arrms = null;

        int remained_minute = user_building.UpgradeRemainedSeconds / 60;
        int required_crystal = UITownBuildingMenuFinishUpgradeButton.GetRequiredCrystal(remained_minute);

        user.wallet.crystal -= required_crystal;

        if (real_command.buildingId == 6)
        {
            var building_model = models.content.building.BuildingModel.GetById(user_building.id);
            var grade_model = building_model.grades[user_building.grade - 1];

            unlocked_spell = user.GetSpellById(grade_model.unlockSpell.Value);
            unlocked_spell.count = 5;
        }

        var metric = user.metrics[1, real_command.buildingId];
        metric.value = user_building.grade;

        updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 1,
                    values = new List<ArrayMetricValue>()
                    {
                        metric
                    }
                }
            };

        FinishBuildingUpgradeResult result = new FinishBuildingUpgradeResult()
        {
            building = user_building,
            progress = user.progress,
            spell = unlocked_spell,
            wallet = user.wallet,
            updatedArrayMetrics = updated_arrms,
        };

        return result;
    }

    /// <summary>
    /// Builds the shared battle from the level's content and the mission's remaining loot. The
    /// enemy has no waves and three empty tower slots. The chosen unit ids are resolved to the
    /// user's own unit slots. Training that has finished is settled before the counts are reported.
    /// </summary>
    static PveStartResult RunCommand_PveStartCommand(PveStartCommand real_command)
    {
        var mission_info = user.GetMissionInfo(real_command.levelId);
        var level_model = models.content.level.LevelModel.GetById(real_command.levelId);

        battle = new BattleModel
        {
            enemyNexusHealth = level_model.enemyNexus.health,
            levelId = level_model.levelId,

            playerNexusHealth = level_model.playerNexus.health,
            playerUnits = new List<UnitSlot>(),
            
            economicsLevel = 1,

            enemyWalletGold = mission_info.gold,
            enemyWalletWood = mission_info.wood,
            enemyWalletStone = mission_info.stone,
            rewardExp = mission_info.exp,

            enemyDefense = new DefenseModel
            {
                waves = new List<Wave>(),

                towers = new UnitSlot[]
                {
                    new UnitSlot(),
                    new UnitSlot(),
                    new UnitSlot()
                }
            }
        };

        foreach (var unit_id in real_command.pveBattle.playerUnits)
            battle.playerUnits.Add(user.GetUnitById(unit_id));

        // Moves finished training into unit counts, so the battle starts with up-to-date numbers.
        var unit_count_list = GetUnitsCounts();

        PveStartResult result = new PveStartResult()
        {
            battle = battle,
            wallet = user.wallet,
            unitCounts = unit_count_list,
            unitQueue = user.unitTrainQueue
        };

        return result;
    }

    /// <summary>
    /// Only level 1 does anything. The win is judged from collected.star, not from the command. The
    /// mission's stars are set to 3 and the campaign advances whatever the star count, array metric
    /// 3 at key 1 is set to 1, and the shared battle is cleared.
    /// </summary>
    public static TutorialBattleEndResult RunCommand_TutorialPveEndCommand(TutorialPveEndCommand real_command)
    {
        List<SimpleMetric> updated_simples = null;
        List<ArrayMetric> updated_arrms = null;

        if (battle.levelId == 1)
        {
            var collected = Rendering.CuteTowers.thisStatic.collected;

            if (collected.star == 0)
            {
                collected.gold = 0;
                collected.wood = 0;
                collected.stone = 0;
                collected.experience = 0;
            }
            else
            {
                collected.gold = battle.enemyGold;
                collected.wood = battle.enemyWood;
                collected.stone = battle.enemyStone;
                collected.experience = battle.rewardExp ?? 0;
            }

            int crystals = user.wallet.crystal;

            GetCollected(collected);

            var metric = user.metrics[18];
            metric.value += user.wallet.crystal - crystals;
            updated_simples = new List<SimpleMetric>() { metric };

            var arrm = user.metrics[3, 1];
            arrm.value = 1;

            updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 3,
                    values = new List<ArrayMetricValue>() { arrm }
                }
            };

            var mission_info = user.GetMissionInfo(battle.levelId.Value);

            mission_info.gold = Math.Max(0, mission_info.gold - collected.gold);
            mission_info.wood = Math.Max(0, mission_info.wood - collected.wood);
            mission_info.stone = Math.Max(0, mission_info.stone - collected.stone);
            mission_info.exp = Math.Max(0, mission_info.exp - collected.experience);

            mission_info.starsCount = 3;

            if (user.progress.nextCampaignId <= battle.levelId.Value)
                user.progress.nextCampaignId = battle.levelId.Value + 1;
        }

        TutorialBattleEndResult result = new TutorialBattleEndResult()
        {
            progress = user.progress,
            rating = user.rating,
            wallet = user.wallet,

            updatedSimpleMetrics = updated_simples,
            updatedArrayMetrics = updated_arrms,
        };

        battle = null;

        return result;
    }
    
    /// <summary>
    /// The data maps unit ids to the number of units spent. Each unit's count and its group counter
    /// change by that number; for example, an entry {26: 4} takes 4 from unit 26 and adds 4 to
    /// metrics[23, 2]. The enemy's wallet and reward exp are always paid. Simple metrics 4, 7 and
    /// 18 and array metric 5 at keys 0, 2 and 3 are updated. The gold price comes from building 1's
    /// grade entry, read from the live UserModel.Instance rather than from the snapshot.
    /// </summary>
    public static TutorialBattleEndResult RunCommand_TutorialPvpEndCommand(TutorialPvpEndCommand real_command)
    {
        var group_counter = new ArrayMetricValue[]
        {
            user.metrics[23, 1],
            user.metrics[23, 2],
            user.metrics[23, 3],
        };

        var dic = real_command.data as Dictionary<int, int>;

        foreach (var kv in dic)
        {
            var unit = user.GetUnitById(kv.Key);
            unit.count -= kv.Value;

            for (int i = 0; i < group_units.Length; i++)
            {
                var group = group_units[i];

                int idx_unit = Array.IndexOf<int>(group, kv.Key);

                if (idx_unit < 0)
                    continue;

                group_counter[i].value += kv.Value;
                break;
            }
        }

        var unit_count_list = new List<EntityCount>();

        foreach (var unit_slot in user.units)
        {
            if (unit_slot.count == 0)
                continue;

            unit_count_list.Add(new EntityCount() { id = unit_slot.id, count = unit_slot.count });
        }

        List<SimpleMetric> updated_simples = null;
        List<ArrayMetric> updated_arrms = null;

        var collected = Rendering.CuteTowers.thisStatic.collected;
        collected.gold = battle.enemyGold;
        collected.wood = battle.enemyWood;
        collected.stone = battle.enemyStone;
        collected.experience = battle.rewardExp ?? 0;

        int crystals = user.wallet.crystal;

        GetCollected(collected);
        
        var metric1 = user.metrics[4];
        metric1.value += 1;

        var metric2 = user.metrics[7];
        // Metric 7 grows by the kill count kept on the collected totals.
        metric2.value += collected.killed;

        var metric3 = user.metrics[18];
        metric3.value += user.wallet.crystal - crystals;

        updated_simples = new List<SimpleMetric>() { metric1, metric2, metric3 };

        var arrm1 = user.metrics[5, 0];
        arrm1.value += collected.gold;

        var arrm2 = user.metrics[5, 2];
        arrm2.value += collected.wood;

        var arrm3 = user.metrics[5, 3];
        arrm3.value += collected.stone;

        updated_arrms = new List<ArrayMetric>()
            {
                new ArrayMetric()
                {
                    id = 23,
                    values = new List<ArrayMetricValue>(group_counter)
                },
                new ArrayMetric()
                {
                    id = 5,
                    values = new List<ArrayMetricValue>() { arrm1, arrm2, arrm3 },
                }
            };

        var dropUserBuilding = models.user.UserModel.Instance.GetBuildingWithId(1);
        var dropBuildingModel = models.content.building.BuildingModel.GetById(1);
        // The price is read from the grade entry at building 1's grade minus one.
        var dropGradeModel = dropBuildingModel.grades[dropUserBuilding.grade - 1];

        var minusGold = dropGradeModel.pvpChangePrice.Value;
        user.wallet.gold -= minusGold;
        
        // These fixed values overwrite any level and exp that GetCollected set; wallet rewards
        // already paid by level-ups stay.
        user.rating = 10;
		user.progress.level = 3;
		user.progress.exp = 10;

        TutorialBattleEndResult result = new TutorialBattleEndResult()
        {
            progress = user.progress,
            rating = user.rating,
            wallet = user.wallet,

            updatedSimpleMetrics = updated_simples,
            updatedArrayMetrics = updated_arrms,

            unitCounts = unit_count_list,
        };

        battle = null;

        return result;
    }

    /// <summary>
    /// Settles finished training and returns the remaining queue with the unit counts.
    /// </summary>
    public static EntityProductionCheckResult RunCommand_UnitTrainCheckCommand(UnitTrainCheckCommand real_command)
    {
        // unit train
        var unit_counts = GetUnitsCounts();
        
        var result = new EntityProductionCheckResult()
        {
            queue = user.unitTrainQueue,
            counts = unit_counts,
        };

        return result;
    }

    /// <summary>
    /// The counts are taken before the edits run, so they reflect finished training as of now
    /// rather than the edits, which change only the queue and the wallet. An action above 0 queues
    /// one unit; 0 or below removes one.
    /// </summary>
    public static EntityProductionEditResult RunCommand_UnitTrainEditCommand(UnitTrainEditCommand real_command)
    {
        // unit train
        var unit_counts = GetUnitsCounts();

        var data = real_command.data as EntityProductionEditData;

        foreach (var action in data.actions)
        {
            if (action.action > 0){
                AddUnit(action.id);
            }
            else {
                RemoveUnit(action.id);
            }
        }

        var result = new EntityProductionEditResult()
        {
            queue = user.unitTrainQueue,
            counts = unit_counts,
            wallet = user.wallet
        };

        return result;
    }

    /// <summary>
    /// Chains the new entry after the latest-ending queued entry of the same unit. If there is
    /// none, it follows the latest-ending entry of any unit, and on an empty queue it starts at the
    /// command time. Production time is given in seconds and converted to milliseconds. For
    /// example, with unit 5 ending at 20000 and a production time of 30, a new unit 5 ends at
    /// 50000.
    /// </summary>
    static void AddUnit(int id)
    {
        EntityProduction boiling_item = null;

        foreach (var item in user.unitTrainQueue)
        {
            if (id != item.id)
                continue;

            // Skips an item only when the held one ends strictly later, so among equal end times
            // the last one in the list is kept.
            if (boiling_item != null && boiling_item.productionEndTime > item.productionEndTime)
                continue;

            boiling_item = item;
        }

        if (boiling_item == null)
        {
            foreach (var item in user.unitTrainQueue)
            {
                if (boiling_item != null && boiling_item.productionEndTime > item.productionEndTime)
                    continue;

                boiling_item = item;
            }
        }

        long new_production_end_time = boiling_item != null ? boiling_item.productionEndTime : command_server_now;

        var unit_model = UnitModel.GetById(id);
        new_production_end_time += (unit_model.productionTime ?? 0) * 1000;
        var unit_slot = user.GetUnitById(id);

        // Food is charged when the unit is queued and given back in RemoveUnit.
        user.wallet.food -= PlayerTownStructure.GetUnitCostFood(id, -1);

        user.unitTrainQueue.Add( new EntityProduction(){ id = id, productionEndTime = new_production_end_time } );
    }

    /// <summary>
    /// Removes the latest-ending queued entry of this unit and refunds its food cost. The end times
    /// of the other entries are not shifted. If no entry matches, nothing changes.
    /// </summary>
    static void RemoveUnit(int id)
    {
        EntityProduction finishing_item = null;

        foreach (var item in user.unitTrainQueue)
        {
            if (id != item.id)
                continue;

            if (finishing_item != null && finishing_item.productionEndTime > item.productionEndTime)
                continue;

            finishing_item = item;
        }

        if (finishing_item != null)
        {
            var unit_model = UnitModel.GetById(finishing_item.id);
            var unit_slot = user.GetUnitById(finishing_item.id);

            user.wallet.food += PlayerTownStructure.GetUnitCostFood(id, -1);

            user.unitTrainQueue.Remove(finishing_item);
        }
    }

    /// <summary>
    /// Finds the latest end time in the whole queue and charges crystals for the whole minutes left
    /// until it; an empty queue counts as 0 minutes. It then sets every entry's end to the command
    /// time, so GetUnitsCounts moves all of them into unit counts and empties the queue.
    /// </summary>
    public static EntityProductionFinishResult RunCommand_UnitTrainFinishCommand(UnitTrainFinishCommand real_command)
    {
        EntityProduction finishing_item = null;

        foreach (var item in user.unitTrainQueue)
        {
            if (finishing_item != null && finishing_item.productionEndTime > item.productionEndTime)
                continue;

            finishing_item = item;
        }

        long unit_new_production_end_time = finishing_item != null ? finishing_item.productionEndTime : command_server_now;
        var remained_seconds = unit_new_production_end_time - command_server_now;
        // The difference is in milliseconds, matching the * 1000 scaling used elsewhere in this
        // class. Dividing by 60000 truncates, so 150000 ms left counts as 2 minutes.
        var remained_minutes = (int)remained_seconds / (1000 * 60);

        var required_crystal = UITownBuildingMenuFinishUpgradeButton.GetRequiredCrystal(remained_minutes);

        user.wallet.crystal -= required_crystal;

        foreach (var item in user.unitTrainQueue)
            item.productionEndTime = command_server_now;

        var unit_count_list = GetUnitsCounts();

        var result = new EntityProductionFinishResult()
        {
            queue = user.unitTrainQueue,
            counts = unit_count_list,
            wallet = user.wallet
        };

        return result;
    }

    static UnitsSetResult RunCommand_UnitsSetCommand(UnitsSetCommand real_command)
    {
        if (user.defense2.waves == null)
            user.defense2.waves = new List<Wave>();

        // Wave ids start at 1. Missing waves are added with moraleGrade 1 until the list reaches
        // waveId; for example, a waveId of 3 with one stored wave adds two.
        while (user.defense2.waves.Count < real_command.waveId)
            user.defense2.waves.Add(new Wave { moraleGrade = 1 });

        var wave = user.defense2.waves[real_command.waveId - 1];

        // Every slot of the chosen wave is filled with the same unit id.
        for (int i = 0; i < wave.units.Length; i++)
            wave.units[i] = real_command.unitId;

        var result = new UnitsSetResult()
        {
            units = user.defense2.waves[real_command.waveId - 1].units,
            wallet = user.wallet,
            waveId = real_command.waveId
        };

        return result;
    }
}
