/*
 * Result types for server commands, each adding fields to GameResultBase or ResultBase; the
 * battle, tutorial and upgrade commands read wallet, progress, rating, defenseDate, unitId and
 * grade from them in OnSuccess and copy them into UserModel.Instance.
 */
using System.Collections.Generic;
using models.user;

public class LeaderboardResult : GameResultBase
{
    public List<TopPlayersModel> topPlayers;
    public List<TopPlayersModel> players;
}

public class EnvironmentBattleResult : GameResultBase
{
    public long walletHash;
    public WalletModel wallet;
    public models.user.battle.BattleModel battle;
}

public class PlayerBattleResult : GameResultBase
{
    public WalletModel wallet;
    public models.user.battle.BattleModel battle;
    public long defenseDate;
}

public class TutorialBattleResult : GameResultBase
{
    public ProgressModel progress;
    public WalletModel wallet;
    public int rating;
}

/// <summary>
/// Shared by UnitTrainCommand and TowerUpgradeCommand.
/// </summary>
public class UnitTrainResult : GameResultBase
{
    public WalletModel wallet;
    public int unitId;
    public int grade;
}

public class VersionResult : ResultBase
{
    public int version;
}
