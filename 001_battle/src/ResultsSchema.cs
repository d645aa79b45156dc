/*
 * Defines the result payloads for game requests: each class derives from GameResultBase and keeps
 * its data in public fields, with no logic apart from the lookup helpers on OfflineSyncResult.
 * OfflineSyncResult starts every list and model as an empty instance, so code can fill it in
 * place. Its get-or-create methods append a fresh slot when an id is missing. SyncResult carries
 * the same kinds of data but leaves most reference fields null until assigned, so readers of it
 * must check for null. Several results pair a model with a hash field, or use nullable numbers so
 * that an absent value stays distinct from zero.
 */
using JsonFx.Json;
using System.Collections.Generic;
using models.user;
using models.user.queue;
using models.user.building;
using models.user.spell;
using models.user.defense;

public class OfflineSyncResult : GameResultBase
{
	// user only
	public	string			name					=	string.Empty;
	public	List<SpellSlotModel> spells				=	new List<SpellSlotModel>();
	// user & battle
	public	ProgressModel	progress				=	new ProgressModel();
	public	int				rating;
	public	bool			newLevel;
	public 	long 			defenseLogCheckTime;
	public 	long 			defenseDate;
	public	WalletModel		wallet					=	new WalletModel();
	public	List<BuildingSlot> buildings			=	new List<BuildingSlot>();
	public	MetricsModel	metrics					=	new MetricsModel();
	public	List<UnitSlot>	units					=	new List<UnitSlot>();
	public	List<EntityProduction> unitTrainQueue	=	new List<EntityProduction>();
	public	List<EntityProduction> spellProductionQueue	=	new List<EntityProduction>();
	public	List<MissionInfo>missionInfo			=	new List<MissionInfo>();
	public	DefenseModel	defense2				= new DefenseModel();
	/// <summary>
	/// Sized to four entries at construction, all false, so indexes 0 to 3 are readable at once and
	/// any higher index throws.
	/// </summary>
	public	bool[]			collected				=	new bool[ 4 ];
	
	/// <summary>
	/// Scans spells linearly by id. When no slot matches, it creates one with that id and appends
	/// it, so a second call with the same id returns the same instance and the method never returns
	/// null. If the list holds duplicate ids, the first match wins.
	/// </summary>
	public SpellSlotModel GetSpellById( int id )
	{
		foreach ( var o in spells )
			if ( o.id == id )
				return o;
		var o2 = new SpellSlotModel( id );
		spells.Add( o2 );
		return o2;
	}

	/// <summary>
	/// Same get-or-create pattern over units. For example, with units holding ids 1 and 3,
	/// GetUnitById(2) appends a third slot with id 2 and returns it, and a later GetUnitById(2)
	/// finds that slot instead of adding another.
	/// </summary>
	public UnitSlot GetUnitById( int id )
	{
		foreach ( var o in units )
			if ( o.id == id )
				return o;
		var o2 = new UnitSlot( id );
		units.Add( o2 );
		return o2;
	}
	
	/// <summary>
	/// Get-or-create over buildings, so the list grows by one each time an id not yet present is
	/// asked for.
	/// </summary>
	public BuildingSlot GetBuildingWithId( int id )
	{
		foreach ( var buildingSlot in buildings )
			if ( buildingSlot.id == id )
				return buildingSlot;
		var buildingSlot2 = new BuildingSlot( id );
		buildings.Add( buildingSlot2 );
		return buildingSlot2;
	}
	
	/// <summary>
	/// Get-or-create over missionInfo; a mission seen for the first time gets a new entry built
	/// from its id alone.
	/// </summary>
	public MissionInfo GetMissionInfo( int id )
	{
		foreach ( var info in missionInfo )
			if ( info.id == id )
				return info;
		//new mission
		MissionInfo info2 = new MissionInfo( id );
		missionInfo.Add( info2 );
		return info2;
	}
}
	
/// <summary>
/// Carries only a status flag beyond the fields of GameResultBase.
/// </summary>
public class PingResult : GameResultBase
{
	public 	bool			status;
}

// OUTPUT
// only for users who have logedin
public class ProfileResult : GameResultBase
{
	public	string			name;
	public	int				level;
	public	int				rating;
	public	int				missionsAccomplished;
	public	int				attacksWon;
	public	int				attacksLost;
	public	int				defensesWon;
	public	int				defensesLost;
	public	List<UnitSlot>	units;
	public	List<SpellSlotModel>	spells;
	public 	List<TournamentHistoryEntryModel> tournamentHistory;
	public	int[]			achievements;
}

public class QuestSpellTowerResult : GameResultBase
{
	public	int				crystal;
	public	long			dailyPvpReward;
}

// OUTPUT
public class SyncResult : GameResultBase
{
	public	string			name = string.Empty;
	public 	long 			dailyPve;
	/// <summary>
	/// Starts as five zeros, so indexes 0 to 4 are readable even before any value is assigned.
	/// </summary>
	public	long[]			dailyPvp = new long[5];
	public	bool			questSpellTower;
	public	long			dailyPvpReward;
	public	long			dailyPveReward;
	public	bool			tester;
	public 	long 			defenseDate;
	public 	long 			seasonEndTime;
	/// <summary>
	/// A jagged array, so each inner row can have its own length; it stays null unless assigned.
	/// </summary>
	public	int[][]			seasonRewards		= null;
	/// <summary>
	/// Nullable, so that no previous league stays distinct from league 0.
	/// </summary>
	public	int?			prevLeague;
	public	int				league;
	/// <summary>
	/// Holds position and reward together; the season field below stays null unless assigned.
	/// </summary>
	public class SeasonData
	{
		public	int				position;
		public	int				reward;
	}
	public	SeasonData		season;
	public	int				version;
	public 	long?			fbUserId;
	public	string			fbAccessToken;
	public 	long?			twUserId;
	public	string			twToken;
	public	string			twTokenSecret;
	public	string			googleUserId;
	// user only start
	public	List<SpellSlotModel> spells;
	public	ProgressModel	progress;
	public	int				rating;
	public long 			defenseLogCheckTime;
	// user only end
			// user & battle start
	public	WalletModel		wallet;
	public	List<BuildingSlot> buildings;
	public	MetricsModel	metrics;
	public	List<UnitSlot>	units;
	public	List<EntityProduction> unitTrainQueue;
	public	List<EntityProduction> spellProductionQueue;
	public 	List<MissionInfo> missionInfo;
	public	DefenseModel	defense;
	/// <summary>
	/// Both defense and defense2 are present here, while OfflineSyncResult keeps only defense2.
	/// </summary>
	public	DefenseModel	defense2;
}
	
// OUTPUT:
public class TournamentResult : GameResultBase
{
	public	List<TopPlayersModel>	players;
	public	int				league;
}

// OUTPUT:
public class AchievementClaimResult : GameResultBase
{
	public	List<int>		claimedAchievements;
	public  int				crystal;
}

public class BuildingUpgradeResult : GameResultBase
{
	public 	long			walletHash;
	/// <summary>
	/// Explicitly null by default, as is building below, so both must be null-checked before use.
	/// </summary>
	public 	WalletModel 	wallet		= null;
	
	public 	long 			buildingsHash;
	public 	BuildingSlot 	building	= null;
}

// OUTPUT:
public class BuySpellResult : GameResultBase
{
	public	int				crystal;
	public	int				spellId;
	public	int				count;
}

// OUTPUT:
public class CheckBuildingUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public ProgressModel progress;
	public BuildingSlot building;
	public SpellSlotModel spell;
}

// OUTPUT:
public class CheckInboxResult : GameResultBase
{
	/// <summary>
	/// Initialized empty, so a result with no gifts yields an empty list rather than null.
	/// </summary>
	public	List<InboxModel> gifts = new List<InboxModel>();
}

// OUTPUT:
public class CheckSpellUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public SpellSlotModel spell;
}


// OUTPUT:
public class CheckUnitUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public ProgressModel progress;
	public UnitSlot unit;
}

// OUTPUT:
public class ClaimGiftResult : GameResultBase
{
	public 	int				type;
	public 	int				amount;
}

public class CollectResult : GameResultBase
{
	public	long			walletHash;
	/// <summary>
	/// Each amount and time is nullable, so a resource that is left out stays null instead of
	/// reading as 0.
	/// </summary>
	public	int?			gold;
	public	long?			goldTime;
	public	int?			food;
	public	long?			foodTime;
	public	int?			wood;
	public	long?			woodTime;
	public	int?			stone;
	public	long?			stoneTime;
}
	
public class DailyResult : GameResultBase
{
	public	int				crystal;
	public	long			dailyPvpReward;
	public	long			dailyPveReward;
}

public class DefenseShieldResult : GameResultBase
{
	public long defenseDate;
	public int crystal;
}

public class DefenseSyncResult : GameResultBase 
{
	public DefenseNodeModel[] nodes;
	public WalletModel wallet;
}

// OUTPUT:
public class DonateResult : GameResultBase
{
	public 	long			walletHash;
	public	int				crystal;
}

public class EntityProductionCheckResult : GameResultBase
{
	public List<EntityProduction> queue;
	public List<EntityCount> counts;
}

public class EntityProductionEditResult : GameResultBase
{
	public	WalletModel		wallet;
	public 	List<EntityProduction> queue;
	public 	List<EntityCount> counts;
}

public class EntityProductionFinishResult : GameResultBase
{
	public	WalletModel		wallet;
	public 	List<EntityProduction> queue;
	public 	List<EntityCount> counts;
	public	int				version;
}
	
public class FillResult : GameResultBase
{
	public	long			walletHash;
	/// <summary>
	/// As in CollectResult, nullable amounts keep an unset resource distinct from 0, while crystal
	/// is a plain int that defaults to 0.
	/// </summary>
	public	int?			gold;
	public	int?			food;
	public	int?			wood;
	public	int?			stone;
	public	int				crystal;
}
	
public class FinishBuildingUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public ProgressModel progress;
	public BuildingSlot building;
	public SpellSlotModel spell;
}
	
// OUTPUT:
public class FinishSpellUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public SpellSlotModel spell;
}

// OUTPUT:
public class FinishUnitUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public UnitSlot unit;
}

// OUTPUT:
public class FinishWaveUpgradeResult : GameResultBase
{
	public WalletModel		wallet;
	public Wave				wave;
	public int				waveId;
}

// OUTPUT
public class LevelResult : GameResultBase
{
	public	ProgressModel	progress;
}

// OUTPUT:
public class SpellUpgradeResult : GameResultBase
{
	public int crystal;
	public int spellId;
	public int grade;
	public long? upgradeEndTime;
}

public class TowerDestroyResult : GameResultBase
{
	public	UnitSlot[]			towers;
}

public class TowerSetResult : GameResultBase
{
	public	WalletModel		wallet;
	public	UnitSlot[]		towers;
}

// OUTPUT:
public class UnitReallocateStatsResult : GameResultBase
{
	public 	WalletModel wallet;
	public 	UnitSlot	unit;
}

// OUTPUT:
public class UnitUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public UnitSlot unit;
}

public class UnitsSetResult : GameResultBase
{
	public	int				waveId;
	public	int[]			units;
	public	WalletModel		wallet;
	public	long			seasonEndTime;
	public	int				version;
}

// OUTPUT:
public class WaveUpgradeResult : GameResultBase
{
	public WalletModel wallet;
	public int waveId;
	public Wave wave;
}

/// <summary>
/// Adds no fields and carries only what GameResultBase defines.
/// </summary>
public class TutorialFinishResult : GameResultBase
{
}

public class TwitterLinkResult : GameResultBase
{
	public	long			userId;
	public	string			token;
	public	string			tokenSecret;
	public 	int 			crystal;
}
