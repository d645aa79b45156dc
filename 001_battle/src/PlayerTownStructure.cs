/*
 * Runs the player's town scene: it shows wallet and collection counters, works out crystal prices
 * for finishing upgrades early, and keeps a local buffer of unit hire-queue edits that is merged
 * with the server's training queue. Queue edits go through AddUnitQueueAction into
 * unit_queue_actions, are batched into UnitTrainEditCommand by SendUnitQueueActionBuffer, and stay
 * marked in pending_sent while a request is in flight. Update drives per-second work (building
 * progress, achievement popup, league check, finished-training check) and a 2-second send delay
 * for buffered edits. GUI prompts collect in GUIEventList and are started one at a time by
 * LateUpdate once the scene is loaded, no tutorial is active and no window or tooltip is showing.
 */
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using models.user;
using System.Collections;
using models.content;
using models.content.town;
using TownModel = models.content.town.TownModel;
using models.content.building;
using System.Collections.Generic;
using models.user.building;
using models.user.queue;
using System.Linq;

public class PlayerTownStructure : MonoBehaviour
{
	public ShowMeHow showMeHow;
	public PVPEnemyWindow pvpEnemyWindow;
	public UITownBuildingMenu buildingMenu;
	public UITownSquareWindow townSquareWindow;
	public UITownAchievementsButton achievementButton;
	public UITownAchievementMessage achievementMessage;
	public UITownAchievementsWindow achievementsWindow;
	public UIPanel resourcesPanel;
	public ExperienceStructure experience;
	public CrystalsStructure crystals;
	public ShieldStructure shieldStructure;
	public ResourceStructure gold;
	public ResourceStructure iron;
	public ResourceStructure wood;
	public ResourceStructure stone;	
	public UITownMapBuildingStructureResource goldToCollect;
	public UITownMapBuildingStructureResource ironToCollect;
	public UITownMapBuildingStructureResource woodToCollect;
	public UITownMapBuildingStructureResource stoneToCollect;	
	public UITownDefenseLogButton defenseLogButton;
	public UITownDefenseLogWindow defenseLogWindow;
	public UITownYouHaveBeenAttackedWindow youHaveBeenAttackedWindow;
	public CastleUpgradeFinishWindow castleUpgradeFinishWindow;
	public AvailableUpgradesWindow upgradesWindow;
	public AvailableUpgradeListWindow upgradeListWindow;
	public AvailableUpgradesButton availableUpgradesButton;
	public UITownSpellTowerWindow spellTowerWindow;
	public Window spellsWindow;
	public UITownGarrisonTowersWindow garrisonTowers;
	public GarrisonUnitsWindow garrisonUnits;
	public UITownSquadUpgradeWindow squadUpgrade;
	public UITownUnitSquareMenu unitSquareMenu;
	public Window mapChooserWindow;
	public UITownYesNoWindow yesNoWindow;
	public UITownConvertWindow convertWindow;
	public UITownShopWindow shopWindow;
	public LevelUpWindow levelUpWindow;
	public LevelUpChecker levelUpChecker;
	public UITownTermsAndPrivacyWindow termsAndPrivacyWindow;
	public Leaderboards_Window topPlayers;
	public ReleaseNoteWindow releaseNoteWindow;
	public UITownUnitSlots unitSlots;
	public UITownProfileWindow profileWindow;
	public TownSquare townSquare;
	public UITownBuildingInfoWindow buildingInfo;
	public UITownUnitInfoWindow unitInfo;
	public UITownSpellInfoWindow spellInfo;
	public UITownBuildingOfUnitsWindow unitsBuilding;
	public UITownGiftWindow giftWindow;
	public UITownNewPVPSeasonWindow newPVPSeasonWindow;
	public Window attackWindow;
	public NameChooseWindow nameChooseWindow;
	public ProgressRestoreWindow progressRestoreWindow;
	public TutorialRestoreAccountButton restoreAccountButton;
	public UITownCampaignButton campaignButton;
	public UITownSiegeButton siegeButton;

	/// <summary>
	/// Holds two entries; nothing in this class reads or writes them beyond creating the array.
	/// </summary>
	[System.NonSerialized]
	public int[] selectedSpells = new int[2];
	
	/// <summary>
	/// Local hire-queue edits not yet confirmed by the server. An action of 1 adds one unit and any
	/// other value removes one. Queue counts add these to the server's unitTrainQueue.
	/// </summary>
	[System.NonSerialized]
	public List<QueueAction> unit_queue_actions = new List<QueueAction>();

	[System.NonSerialized]
	public bool wasAnyGUIEvent = false;
	public Camera buildingInfoCamera;

	public UIPanel townMapPanel;
	public AudioClip buildingUpgradeFinishSound;
	
	/// <summary>
	/// Set in Awake. The queue helpers read unit_queue_actions through it rather than through this,
	/// so they assume a single live instance.
	/// </summary>
	public static PlayerTownStructure thisStatic = null;

	/// <summary>
	/// Ticked with unscaled milliseconds in Update. When 1000 ms have passed it triggers the
	/// per-second refresh.
	/// </summary>
	private battle.EntityEngine.Timer oneSecondTimer = new battle.EntityEngine.Timer( 1000 );
	/// <summary>
	/// Achievement ids already shown or suppressed as popups in this scene, so each one pops up at
	/// most once.
	/// </summary>
	private HashSet<int> showedAchievements = new HashSet<int>();
	/// <summary>
	/// Buffered actions included in a request that has not answered yet. They cannot be cancelled
	/// or sent again until the request succeeds or fails.
	/// </summary>
	private HashSet<QueueAction> pending_sent = new HashSet<QueueAction>();

	public static bool IsResourcesTutorial=false;
	/// <summary>
	/// Counts as tutorial when there is no user or progress yet. A campaign id above 4 always ends
	/// it. Otherwise the tutorial lasts while metric 4 is zero or the player has no name.
	/// </summary>
	public static bool IsTutorial
	{
		get
		{
			var u = UserModel.Instance;
			if (u == null || u.progress == null)
				return true;
			
			if (u.progress.nextCampaignId > 4)
				return false;
			
			return ProjectSettingsDbAchievements.GetMetric( 4 ) == 0 || string.IsNullOrEmpty( u.name );
		}
	}

	public static bool IsOldPlayerTutorial
	{
		get
		{
			// True for users whose version is below 300, unless OfflineTutorial is enabled.
			return !OfflineTutorial.enabled && UserModel.Instance.version < 300;
		}
	}

	[System.NonSerialized]
	public bool wasUnitCountWarningShown = false;

	[System.NonSerialized]
	public TownQuests quests;

	public static bool wasReplenishArmyWarningShown = false;

	/// <summary>
	/// Guards UpdateUnitTrainQueue so that only one UnitTrainCheckCommand runs at a time. It is
	/// cleared by the command's callbacks or when the app resumes.
	/// </summary>
	private bool waitingForQueueCheckCommand;
	
	/// <summary>
	/// Set once a league shift has been detected or has not been seen yet. After that, CheckLeague
	/// stops comparing for the rest of this instance's life.
	/// </summary>
	[System.NonSerialized] public bool      league_change = false;
	
	private bool      _started = false;
	public bool Started
	{
		get { return this._started; }
	}
	/// <summary>
	/// Requires Start to have finished, plus the attack-log, available-upgrades and inbox checks.
	/// LateUpdate only runs GUI events once all four are true.
	/// </summary>
	public bool Loaded
	{
		get
		{
			if (!Started)
				return false;
			if (!AttackLogChecker.thisStatic.logsChecked)
				return false;
			if (!AvailableUpgradesChecker.thisStatic.upgradesChecked)
				return false;
			if (!ProjectSettingsUser.inboxChecked)
				return false;
			return true;
		}
	}
	
	private WindowsPanel windowsPanel;
	private HashSet<GUIEvent> GUIEventList = new HashSet<GUIEvent>();
	private bool GUIEventConsumeInProgress = false;
	/// <summary>
	/// False while any windows panel, guide, tooltip, scene-loading bar or daily-quest message is
	/// visible. Queued GUI events wait until none is shown.
	/// </summary>
	public bool IsGUIEmpty
	{
		get
		{
			if( windowsPanel.IsOpenForTooltips ) return false;
			if( showMeHow.gameObject.activeSelf ) return false;
			if( TooltipSystem.thisStatic.tooltip.gameObject.activeSelf ) return false;
			if( ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy ) return false;
			if( quests.pve.condition_message.gameObject.activeSelf ) return false;
			if( quests.pve.collect_message.gameObject.activeSelf ) return false;
			if( quests.pvp.condition_message.gameObject.activeSelf ) return false;
			if( quests.pvp.collect_message.gameObject.activeSelf ) return false;
			return true;
		}
	}

	public bool IsAnyInnerUpgradeActive
	{
		get { return this.UpgradingUnitIDs.Length > 0 || this.UpgradingTowerIDs.Length > 0; }
	}
	
	/// <summary>
	/// Scans building ids 1 to 14 in order and returns the lowest one that is upgrading, or 0 if
	/// none is.
	/// </summary>
	public int UpgradingBuildingID
	{
		get
		{
			int id = 0;

			var u = UserModel.Instance;
			for (int i = 0; i < 14; ++i)
			{
				int buildingID = i + 1;
				
				var bSlot = u.GetBuildingWithId(buildingID);

				if (bSlot.IsBuildingUpgrading)
				{
					id = buildingID;
					break;
				}
			}

			return id;
		}
	}

	/// <summary>
	/// Units held by building 10 are left out here and reported by UpgradingTowerIDs instead.
	/// Together the two properties split every unit with a StatUpgradeEndTime between them.
	/// </summary>
	public int[] UpgradingUnitIDs
	{
		get
		{
			List<int> ids = new List<int>();

			var u = UserModel.Instance;
			var trainingSlot = u.GetBuildingWithId(10);
			var trainingUnitIds = trainingSlot.GetAllUnits();

			foreach (var unit in u.units)
			{
				if (System.Array.IndexOf(trainingUnitIds, unit.id) >= 0)
					continue;

				if (unit.StatUpgradeEndTime.HasValue)
				{
					ids.Add(unit.id);
				}
			}

			return ids.ToArray();
		}
	}

	public int[] UpgradingTowerIDs
	{
		get
		{
			List<int> ids = new List<int>();
			
			var u = UserModel.Instance;
			var trainingSlot = u.GetBuildingWithId(10);
			var trainingUnitIds = trainingSlot.GetAllUnits();
			
			foreach (var unitId in trainingUnitIds)
			{
				var unit = u.GetUnitById(unitId);
				
				if (unit.StatUpgradeEndTime.HasValue)
				{
					ids.Add(unit.id);
				}
			}

			return ids.ToArray();
		}
	}

	/// <summary>
	/// Returns -1 when no building is upgrading. Otherwise it interpolates linearly between
	/// adjacent (upgradeTime, upgradePrice) points, which needs at least four entries. Example with
	/// times 60,240,1440,4320 and prices 10,30,100,300, and 600 minutes left: the i=1 segment gives
	/// floor(70/1200*360)+30 = 51. From i=2 onward the last segment is extrapolated. At or below
	/// upgradeTime[0] the price stays 0 and is raised to 1.
	/// </summary>
	public int RequiredCrystalForBuildingUpgradeFinish
	{
		get
		{
			int upgradingId = this.UpgradingBuildingID;
			if (upgradingId == 0)
				return -1;

			var build = TownModel.Instance;

			int needCrystalFromUpgradePrice = 0;

			int remainSeconds = UserModel.Instance.GetBuildingWithId(upgradingId).UpgradeRemainedSeconds;
			// Whole minutes, rounded down. For example, 119 seconds left gives 1 minute.
			int remainMinutes = remainSeconds / 60;
			if (remainMinutes >= build.upgradeTime[0])
			{
				for (int i = 0; i < 3; i++)
				{
					if (remainMinutes > build.upgradeTime[i])
					{
						if (i == 2 || remainMinutes <= build.upgradeTime[i + 1])
						{
							needCrystalFromUpgradePrice =
								(int)
								Mathf.Floor((float)(build.upgradePrice[i + 1] - build.upgradePrice[i]) /
								            (float)(build.upgradeTime[i + 1] - build.upgradeTime[i]) *
								            (float)(remainMinutes - (float)build.upgradeTime[i]) + (float)build.upgradePrice[i]);
							break;
						}
					}
				}
			}

			// Any upgrade still running costs at least one crystal, including the cases that fall
			// through the loop without a match.
			if (needCrystalFromUpgradePrice < 1)
				needCrystalFromUpgradePrice = 1;

			return needCrystalFromUpgradePrice;
		}
	}

	/// <summary>
	/// Uses the same piecewise-linear table as RequiredCrystalForBuildingUpgradeFinish, but for a
	/// given building's inner upgrade. It returns -1 for ids below 1 or when that building has no
	/// inner upgrade running.
	/// </summary>
	public int RequiredCrystalForInnerUpgradeFinish( int buildingID )
	{
		if( buildingID < 1 ) return -1;

		var build = TownModel.Instance;

		var bSlot = models.user.UserModel.Instance.GetBuildingWithId( buildingID );
		if (!bSlot.IsInnerUpgrading)
			return -1;
		int needCrystalFromUpgradePrice = 0;
		
		// End time and Server.Now are in milliseconds, so the difference is divided by 1000 to get
		// seconds.
		int remainSeconds = (int)((bSlot.innerUpgradeEndTime ?? 0) - Server.Now) / 1000; 
		int remainMinutes = remainSeconds / 60;

		if( remainMinutes >= build.upgradeTime[0] )
		{
			for( int i = 0; i < ( 4 - 1 ); ++i )
			{
				if( remainMinutes > build.upgradeTime[i] )
				{
					if( i == ( 4 - 2 ) || remainMinutes <= build.upgradeTime[i + 1] )
					{
						needCrystalFromUpgradePrice = ( int )Mathf.Floor( ( float )( build.upgradePrice[i + 1] - build.upgradePrice[i] ) /
						                                                ( float )( build.upgradeTime[i + 1] - build.upgradeTime[i] ) *
						                                                ( float )( remainMinutes - ( float )build.upgradeTime[i] ) + ( float )build.upgradePrice[i] );
						break;
					}
				}
			}
		}

		if( needCrystalFromUpgradePrice < 1 ) needCrystalFromUpgradePrice = 1;

		return needCrystalFromUpgradePrice;
	}

	/// <summary>
	/// Levels are 1-based: level n reads HirePrices[n-1]. A negative forGrade means the player's
	/// current level for the unit, so an explicit forGrade must be at least 1. A null
	/// battleFoodPrice adds nothing; for example, level 2 with no extra costs HirePrices[1].
	/// </summary>
	public static int GetUnitCostFood(int unitID, int forGrade = -1)
	{
		int currentLevel = 0;

		if (forGrade < 0)
		{
			currentLevel = UserModel.Instance.GetUnitById(unitID).CurrentLevel;
		}
		else
		{
			currentLevel = forGrade;
		}
		
		var unit = UnitModel.GetById(unitID);
		
		int extra = unit.battleFoodPrice ?? 0;
		int price = unit.HirePrices[currentLevel - 1];
		
		return extra + price;
	}

	/// <summary>
	/// Same lookup as GetUnitCostFood, with battleGoldPrice as the extra amount.
	/// </summary>
	public static int GetUnitCostGold(int unitID, int forGrade = -1)
	{
		int currentLevel = 0;
		
		if (forGrade < 0)
		{
			currentLevel = UserModel.Instance.GetUnitById(unitID).CurrentLevel;
		}
		else
		{
			currentLevel = forGrade;
		}
		
		var unit = UnitModel.GetById(unitID);
		
		int extra = unit.battleGoldPrice ?? 0;
		int price = unit.HirePrices[currentLevel - 1];
		
		return extra + price;
	}

	/// <summary>
	/// Towers are looked up as units by id. Same level rule as the unit cost helpers, with
	/// battleStonePrice as the extra amount.
	/// </summary>
	public static int GetTowerCostStone(int towerID, int forGrade = -1)
	{
		int currentLevel = 0;
		
		if (forGrade < 0)
		{
			currentLevel = UserModel.Instance.GetUnitById(towerID).CurrentLevel;
		}
		else
		{
			currentLevel = forGrade;
		}

		var unit = UnitModel.GetById(towerID);
		
		int extra = unit.battleStonePrice ?? 0;
		int price = unit.HirePrices[currentLevel - 1];

		return extra + price;
	}

	/// <summary>
	/// Same lookup as GetTowerCostStone, with battleWoodPrice as the extra amount.
	/// </summary>
	public static int GetTowerCostWood(int towerID, int forGrade = -1)
	{
		int currentLevel = 0;
		
		if (forGrade < 0)
		{
			currentLevel = UserModel.Instance.GetUnitById(towerID).CurrentLevel;
		}
		else
		{
			currentLevel = forGrade;
		}

		var unit = UnitModel.GetById(towerID);
		
		int extra = unit.battleWoodPrice ?? 0;
		int price = unit.HirePrices[currentLevel - 1];

		return extra + price;
	}

	public void PlayBuildingUpgradeFinishSound()
	{
		if( buildingUpgradeFinishSound != null && !ProjectSettingsUser.soundOff ){
			NGUITools.PlaySound(buildingUpgradeFinishSound, 0.4f);
		}
	}

	/// <summary>
	/// The iron counter is fed from the wallet's food values, here and in ResourceCountUpdate.
	/// </summary>
	public void CollectCountUpdate(WalletModel wallet)
	{
		goldToCollect.SetToTime(wallet.goldTime);
		ironToCollect.SetToTime(wallet.foodTime);
		woodToCollect.SetToTime(wallet.woodTime);
		stoneToCollect.SetToTime(wallet.stoneTime);
	}
	
	/// <summary>
	/// Each counter is optional; a missing one is skipped.
	/// </summary>
	public void ResourceCountUpdate(WalletModel wallet)
	{
		if (null != gold)
			gold.CurrentValue = wallet.gold;
		if (null != iron)
			iron.CurrentValue = wallet.food;
		if (null != wood)
			wood.CurrentValue = wallet.wood;

		if (null != stone)
			stone.CurrentValue = wallet.stone;

		if (null != crystals)
			crystals.CurrentValue = wallet.crystal;
	}

	/// <summary>
	/// GUIEventList is a set, so adding an event that is already pending has no further effect.
	/// Events wait until LateUpdate's conditions allow ConsumeGUIQueue to run.
	/// </summary>
	public void AddGUIEvent( GUIEvent e )
	{
		this.GUIEventList.Add( e );
		wasAnyGUIEvent = true;
	}

	public void UpdateResources()
	{
		UserModel u = UserModel.Instance;
		BuildingSlot storeSlot = u.GetBuildingWithId (1);
		// The limit of building 1 becomes the maximum of all four wallet counters.
		int limit = storeSlot.GetLimit();
		gold.MaximumValue = limit;
		iron.MaximumValue = limit;
		wood.MaximumValue = limit;
		stone.MaximumValue = limit;

		ResourceCountUpdate(u.wallet);

		// Only the four resource types that have a collect counter are handled. Producers with
		// grade below 1 are skipped, so their counters keep their old values.
		foreach(ResourceType rtype in System.Enum.GetValues(typeof(ResourceType)))
		{
			int id = BuildingModel.GetResourceBuildingId(rtype);

			BuildingSlot slot = u.GetBuildingWithId(id);
			
			if (slot.grade < 1) continue;
			UITownMapBuildingStructureResource town;
			switch(rtype)
			{
			case ResourceType.Gold:
				town = goldToCollect;
				break;
			case ResourceType.Food:
				town = ironToCollect;
				break;
			case ResourceType.Wood:
				town = woodToCollect;
				break;
			case ResourceType.Stone:
				town = stoneToCollect;
				break;
			default:
				continue;
			}


			int oncePer = slot.GetResource();
			int lim = slot.GetLimit();
			town.oncePer = oncePer;
			town.MaximumValue = lim;
		}



		CollectCountUpdate(u.wallet);
	}

	/// <summary>
	/// Returns every unit id that is hired, in the server queue, or named by any buffered action,
	/// removal actions included. AddBattleUnit uses the size of this set to cap the number of unit
	/// types at three.
	/// </summary>
	public HashSet<int> GetHiredAndQueuedUnits()
	{
		var unitSet = UserModel.Instance.GetHiredUnits();

		foreach (var e in UserModel.Instance.unitTrainQueue)
		{
			unitSet.Add(e.id);
		}

		foreach (var a in thisStatic.unit_queue_actions)
		{
			unitSet.Add(a.id);
		}

		return unitSet;
	}
	
	/// <summary>
	/// A unit goes to battle once it is hired or queued for hiring.
	/// </summary>
	public bool IsUnitSelectedForBattle(int unitID)
	{
		return UserModel.Instance.GetUnitById(unitID).count > 0 || GetQueueSizeForId(unitID) > 0;
	}

	/// <summary>
	/// Queues one unit for hiring under the same rules as the town square: an unlocked unit, at
	/// most three unit types, room in the castle's unit limit, and its food (missing food is
	/// offered for crystals, and the unit is then queued from that offer).
	/// </summary>
	public bool AddBattleUnit(int unitID)
	{
		if (!UserModel.Instance.GetUnlockedUnits().Contains(unitID))
			return false;

		var hiredAndQueued = GetHiredAndQueuedUnits();
		// A type already in the set can always get more units. A fourth new type is refused.
		if (!hiredAndQueued.Contains(unitID) && hiredAndQueued.Count >= 3)
			return false;

		// Castle grades are 1-based, so grade g reads grades[g-1]. A null unitQueueTotalUnits
		// means no cap.
		var castle = BuildingModel.GetById(1).grades[UserModel.Instance.GetBuildingWithId(1).grade - 1];
		if (castle.unitQueueTotalUnits != null && UserModel.Instance.GetHiredUnitsCount() + GetQueueSize() >= castle.unitQueueTotalUnits.Value)
			return false;

		int foodCost = GetUnitCostFood(unitID);
		int lackFood = foodCost - iron.CurrentValue;
		if (lackFood > 0)
		{
			// The callback runs only if the player accepts the crystal offer, so this call returns
			// false even when the unit is queued later.
			showMeHow.SetBuyResources(0, lackFood, 0, 0, () => {
				int remainedCrystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(0, lackFood, 0, 0);
				if (remainedCrystals >= 0)
				{
					// The counter first gains the bought food and then loses the full cost. For
					// example, cost 50 with 30 in stock gives lackFood 20 and a change of -30,
					// which leaves the counter at 0.
					iron.AnimateByValue(lackFood - foodCost, 1.5f);
					QueueBattleUnit(unitID);
				}
				else
				{
					showMeHow.SetBuyCrystals(-remainedCrystals);
				}
			});
			return false;
		}

		iron.AnimateByValue(-foodCost, 1.5f);
		QueueBattleUnit(unitID);
		return true;
	}

	private void QueueBattleUnit(int unitID)
	{
		// When the queue now holds only this unit, the edit is sent at once. Otherwise it waits
		// for the 2-second delay in Update.
		AddUnitQueueAction(new QueueAction(unitID, 1));
		if (GetQueueSize() == 1)
			SendUnitQueueActionBuffer();
	}

	/// <summary>
	/// Takes one queued unit of this type off the hiring queue; hired units stay in the hand.
	/// </summary>
	public bool RemoveBattleUnit(int unitID)
	{
		// Checks the combined server and buffered count, so only units still waiting in the queue
		// can be removed.
		if (GetQueueSizeForId(unitID) < 1)
			return false;

		AddUnitQueueAction(new QueueAction(unitID, 0));
		return true;
	}
	
	/// <summary>
	/// Looks in the server queue first; that lookup returns a negative value when the index is past
	/// the server's entries. The buffer is then walked for add actions with ids not seen yet, so
	/// index counts distinct unit types. For example, with a server queue of 3,3 and buffered adds
	/// of 3 and then 7, index 1 gives 7.
	/// </summary>
	public int GetQueueIdByIndex(int index)
	{
		int id = UserModel.GetQueueIdByIndex( UserModel.Instance.unitTrainQueue, index);
				
		if (id < 0)
		{
			var existingUnitIds = new HashSet<int>();
			
			foreach (var e in UserModel.Instance.unitTrainQueue)
			{
				existingUnitIds.Add(e.id);
			}
			
			foreach (var a in unit_queue_actions)
			{
				if (a.action == 0)
					continue;
				
				if (existingUnitIds.Contains(a.id))
					continue;
				
				if (existingUnitIds.Count == index)
				{
					id = a.id;
					break;
				}
				
				existingUnitIds.Add(a.id);
			}
		}

		return id;
	}
	
	/// <summary>
	/// Sums production times of the server queue, plus one production time for each buffered add
	/// and minus one for each buffered removal. The total never goes below 0.
	/// </summary>
	public int GetQueueTime()
	{
		int time = 0;
		
		foreach (var e in UserModel.Instance.unitTrainQueue)
		{
			var unit = UnitModel.GetById(e.id);
			time += (unit.productionTime.Value);
		}
		
		foreach (var a in thisStatic.unit_queue_actions)
		{
			var unit = UnitModel.GetById(a.id);
			
			time += (a.action == 1 ? unit.productionTime.Value : -unit.productionTime.Value);
		}
		
		return Mathf.Max(0, time);
	}

	/// <summary>
	/// Server queue length plus the net of buffered adds and removals, with a floor of 0.
	/// </summary>
	public int GetQueueSize()
	{
		int size = 0;
		
		size += UserModel.Instance.unitTrainQueue.Count;
		
		foreach (var a in thisStatic.unit_queue_actions)
		{
			size += (a.action == 1 ? 1 : -1);
		}
		
		return Mathf.Max(0, size);
	}
	
	/// <summary>
	/// Ids below 1 always count 0. Otherwise this is the server entries for the id plus the
	/// buffered adds for it minus the buffered removals, with a floor of 0.
	/// </summary>
	public int GetQueueSizeForId(int id)
	{
		if (id < 1)
		{
			return 0;
		}
		
		int queueForId = 0;
		
		foreach (var e in UserModel.Instance.unitTrainQueue)
		{
			if (id == e.id)
			{
				++queueForId;
			}
		}
		
		foreach (var a in thisStatic.unit_queue_actions)
		{
			if (id == a.id)
			{
				queueForId += (a.action == 1 ? 1 : -1);
			}
		}
		
		return Mathf.Max(0, queueForId);
	}

	/// <summary>
	/// An opposite action for the same unit cancels the earliest buffered one not yet sent instead
	/// of being appended. Adding and then removing one unit before the add is sent leaves nothing
	/// to send. Every edit restarts the 2-second send delay in Update.
	/// </summary>
	public void AddUnitQueueAction(QueueAction action)
	{
		// Resetting the timer means rapid taps are batched into a single request sent 2 seconds
		// after the last one.
		elapsed_SendUnitQueueActionBuffer = 0.0f;

		bool removeItem = false;

		for (int i = 0; i < unit_queue_actions.Count; ++i)
		{
			QueueAction item = unit_queue_actions[i];

			// Actions already in flight are never cancelled, so an opposite action for them is
			// appended and sent in a later batch.
			if (item.id == action.id && item.action != action.action && !pending_sent.Contains(item))
			{
				removeItem = true;
				unit_queue_actions.RemoveAt(i);
				break;
			}
		}

		if (!removeItem)
		{
			unit_queue_actions.Add(action);
		}
	}
	
	/// <summary>
	/// Sends every buffered action that is not already in flight, or does nothing if there are
	/// none. Success removes the sent actions from the buffer after refreshing the square and the
	/// wallet counters. Failure only clears their in-flight mark, so Update's timer sends them
	/// again.
	/// </summary>
	public void SendUnitQueueActionBuffer()
	{
		var toSend = new List<QueueAction>();

		foreach (var a in unit_queue_actions)
		{
			if (!pending_sent.Contains(a))
			{
				toSend.Add(a);
			}
		}

		if (toSend.Count == 0)
			return;

		// Marking the actions before Run stops Update, OnApplicationPause or QueueBattleUnit from
		// sending the same actions twice while this request is open.
		pending_sent.UnionWith(toSend);

		var command = new UnitTrainEditCommand(toSend.ToArray());
		command.Run(() => {
			return true;
		}, 
		(EntityProductionEditResult result) => {
			thisStatic.townSquare.Refresh();
			thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
			foreach (var a in toSend)
			{
				pending_sent.Remove(a);
			}
			foreach (var a in toSend)
			{
				unit_queue_actions.Remove(a);
			}
		}, 
		(RestError error) => {
			foreach (var a in toSend)
			{
				pending_sent.Remove(a);
			}
		}
		);
	}

	/// <summary>
	/// Starts a server check as soon as any queue entry's production end time has passed. It sends
	/// one command per pass; the guard flag and the early break stop overlapping checks.
	/// </summary>
	public void UpdateUnitTrainQueue()
	{
		if (UserModel.Instance.unitTrainQueue.Count == 0)
			return;

		if (this.waitingForQueueCheckCommand)
			return;

		long now = Server.Now;
		
		foreach (var e in UserModel.Instance.unitTrainQueue)
		{
			if (e.productionEndTime < now)
			{
				this.waitingForQueueCheckCommand = true;

				var command = new UnitTrainCheckCommand();
				command.Run(() => {
					return true;
				}, 
				(EntityProductionCheckResult result) => {
					thisStatic.townSquare.Refresh();
					thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
					this.waitingForQueueCheckCommand = false;
				}, 
				(RestError error) => {
					this.waitingForQueueCheckCommand = false;
				}
				);

				break;
			}
		}
	}

	void Awake()
	{
		// -1 is the default when nothing has been stored. Start checks this value against 1 and 0
		// to choose an after-battle prompt.
		lastWinnerTeam = PlayerPrefs.GetInt( "Last winner team", -1 );

		ProjectSettingsLibraryAtlases.UnloadLoadingAssets ();
		CommandManager.Reset();
		quests = UnityEngine.Object.FindObjectOfType<TownQuests>();
		TimeManager.Reset( );

		GameObject debug_menu = GameObject.Find("Cheat menu panel");
		if (debug_menu != null)
		{
			UIPanel debug_panel = debug_menu.GetComponent<UIPanel>();
			debug_panel.depth = 10000;
		}

		// Set before anything else runs, so other components and the static queue helpers can
		// reach this instance from their Start.
		thisStatic = this;	
		_started = false;

		PlayGamesPlatform.DebugLogEnabled = true;
		// On successful Play Games sign-in, every claimed achievement that has a googleId is
		// reported as 100% done, along with a score of five per claimed achievement. Ids must be
		// unique in AchievementModel.GetAll and every claimed id must be in it, or Add or the
		// indexer throws.
		PlayGamesPlatform.Instance.Authenticate( (bool success) => {
			Debug.Log("PLAYER TOWN PlayGamesPlatform.Instance.Authenticate " + (success ? "success" : "fail"));
			if (!success)
				return;

			ICollection<AchievementModel> allAchievements = AchievementModel.GetAll();
			var achievementsById = new Dictionary<int, AchievementModel>();
			foreach (AchievementModel achievement in allAchievements)
			{
				achievementsById.Add(achievement.achievementId, achievement);
			}

			var claimed = UserModel.Instance.progress.claimedAchievements;
			foreach (int claimedId in claimed)
			{
				string googleId = achievementsById[claimedId].googleId;
				if (!string.IsNullOrEmpty(googleId))
				{
					PlayGamesPlatform.Instance.ReportScore(claimed.Count * 5, "YOUR_LEADERBOARD_ID", (bool reported) => { });
					PlayGamesPlatform.Instance.ReportProgress(googleId, 100d, (bool reported) => { });
				}
			}
		}, true );
	}

	/// <summary>
	/// Picks the pending event with the highest enum value; ties keep the first one found. It
	/// starts that event and removes it, then blocks further events for 2 seconds. An empty set
	/// exits before the flag is set, so LateUpdate can try again on the next frame.
	/// </summary>
	private System.Collections.IEnumerator ConsumeGUIQueue()
	{
		if( GUIEventList.Count < 1 )
		{
			yield break;
		}
		
		GUIEventConsumeInProgress = true;
		
		GUIEvent nextEvent = GUIEventList.ToArray()[0];
		int topPriority = ( int )nextEvent;
		foreach( GUIEvent e in GUIEventList )
		{
			int eventPriority = ( int )e;
			if( eventPriority > topPriority ) 
			{
				topPriority = eventPriority;
				nextEvent = e;
			}
		}
	
	ProjectSettingsDbGUIEvents.StartEvent( nextEvent );
	GUIEventList.Remove( nextEvent );

		yield return new WaitForSeconds(2.0f);

		GUIEventConsumeInProgress = false;
	}
	
	/// <summary>
	/// Checked every frame. The in-progress flag is set before the coroutine's first yield, so a
	/// second consumer cannot start in the same frame.
	/// </summary>
	void LateUpdate()
	{
		if (
		!IsTutorial && 
		!IsOldPlayerTutorial && 
		Loaded && IsGUIEmpty && 
		!GUIEventConsumeInProgress
		)
			CoroutineHandler.StartCoroutine_Static(ConsumeGUIQueue());
	}

	/// <summary>
	/// Pausing flushes the buffered queue edits. Resuming clears both guard flags, so the GUI queue
	/// and the queue check can run again even if the callback that clears them never arrived.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			SendUnitQueueActionBuffer();
		}
		else
		{
			GUIEventConsumeInProgress = false;
			waitingForQueueCheckCommand = false;
		}
	}

	void Start()
	{
		UnityEngine.Debug.Log("in town level is: " + UserModel.Instance.progress.level);

		AudioSingleton.instance.earsTransform = UITownCamera.thisStatic.transform;

		windowsPanel = GameObject.FindObjectOfType<WindowsPanel>( );

		// These setup calls come before _started is set, so Loaded, and with it any GUI event they
		// queue, stays false until they are done.
		UpdateResources();
		UpdateBuildings();
		UpdateAchievementBadge();
		CheckReleaseNotes();
		CheckQuests();
		UpdateUnitTrainQueue();

		var top_players_button = GameObject.FindObjectOfType<UITownTopPlayersButton>();
		if (top_players_button != null)
		{
			top_players_button.badgeSprite.cachedGameObject.SetActive(false);
		}
		
		// The league badge is turned on either for a fresh league change or when the player has
		// not yet seen the last recorded shift, and never during the tutorial.
		CheckLeague( );
		
		if( league_change == false )
		{
			int haveSeenLeagueShift = PlayerPrefs.GetInt( "have_seen_league_shift", -1 );
			if( haveSeenLeagueShift != 1 )
			{
				league_change = true;
				if( top_players_button != null ) top_players_button.badgeSprite.cachedGameObject.SetActive( !IsTutorial );
			}
		}
		
		_started = true;
		
		NotificationSystem.instance.Refresh();
		townSquare.Refresh();
		
		// Tutorial players skip all the prompts below. Each prompt branch returns early, so at
		// most one coroutine prompt starts per scene start.
		if (IsTutorial || IsOldPlayerTutorial)
			return;

		InsightCenter.Daltaria.SetPushesAllowed(true);
		InsightCenter.Daltaria.SetNotificationsAllowed(true);
		
		var spellTower = UserModel.Instance.GetBuildingWithId(6);

		UnityEngine.Debug.Log("Player Town Structure check UserModel.Instance.questSpellTower " + UserModel.Instance.questSpellTower);
		
		// An unfinished spell-tower quest with the tower already built takes priority over every
		// other prompt.
		if( false == UserModel.Instance.questSpellTower && spellTower.grade > 0 )
		{
			CoroutineHandler.StartCoroutine_Static( DbShowMeHow.FinishSpellTowerQuest() );
			return;
		}
		
		int spellTowerCheckedLevel = PlayerPrefs.GetInt( "Spelltower last checked level" , 0 );
		if( spellTower.grade > 1 && spellTower.grade > spellTowerCheckedLevel )
		{
			CoroutineHandler.StartCoroutine_Static( DbShowMeHow.GotSpellsForSpelltowerUpgrade( ) );
			return;
		}

		// A stored winner team of 1 shows the after-defeat guide once, then resets the stored
		// value to -1.
		if (lastWinnerTeam == 1)
		{
			CoroutineHandler.StartCoroutine_Static( DbShowMeHow.ToOvercomeLoose( ) );
			PlayerPrefs.SetInt( "Last winner team", -1 );
			PlayerPrefs.Save( );
			return;
		}
		
		string facebook_likeTimeAsString = PlayerPrefs.GetString( "Facebook like time" , null );
		// A stored like time, whatever its value, creates a waiter object with likeTime 0 and
		// blocks the like prompt below.
		bool facebook_likeNotScheduled = !string.IsNullOrEmpty( facebook_likeTimeAsString );
		if( facebook_likeNotScheduled )
		{
			GameObject stubFacebookSpotWaiterSupplier = new GameObject( "Facebook like waiter" );
			ShowMeHow_SocialLikeWaiter socialLikeWaiter = stubFacebookSpotWaiterSupplier.AddComponent<ShowMeHow_SocialLikeWaiter>( );
			socialLikeWaiter.likeTime = new System.Nullable<System.Int64>( 0L );
		}
		
		int facebook_likeComplete = PlayerPrefs.GetInt("Facebook like complete", -1);
		bool facebook_InviteNotSent = !facebook_likeNotScheduled && DbShowMeHow.social_like_show;
		// After a winner team of 0, a signed-in social user who has not liked yet gets the like
		// prompt. Otherwise a hand that is not full queues the replenish-army event, and failing
		// that an expired defense date can start the PvP guide.
		if( lastWinnerTeam == 0 && facebook_InviteNotSent && (UserModel.Instance.fbUserId != null && !(1 == facebook_likeComplete) ) )
		{
			showMeHow.SetSocialLike( 50 );
		}
		else
		{
			if( lastWinnerTeam == 0 && !UserModel.Instance.IsPlayerHandFull && !wasReplenishArmyWarningShown )
			{
				thisStatic.AddGUIEvent( GUIEvent.ReplenishYourArmy );
			}
			else
			if( DbShowMeHow.go_to_pvp_to_show && UserModel.Instance.defenseDate < Server.Now )
			{
				CoroutineHandler.StartCoroutine_Static( DbShowMeHow.GoToPvp( ) );
			}
		}

	}

	private void CheckQuests()
	{
		var userModel = UserModel.Instance;
		long today = Server.Today;
		// The PvE reward can be collected when it has not been claimed today and the daily PvE was
		// done today.
		if(userModel.dailyPveReward < today && userModel.dailyPve >= today)
			AddGUIEvent(GUIEvent.PveQuestCollect);
		if(userModel.dailyPvpReward < today)
		{
			bool complete = true;
			// Every PvP date must be today or later. An empty list counts as complete.
			foreach(long date in userModel.dailyPvp)
				complete = complete && date >= today;
			if(complete)
				AddGUIEvent(GUIEvent.PvpQuestCollect);
		}
	}

	private void CheckReleaseNotes()
	{
		int lastGameVersion = PlayerPrefs.GetInt("lastGameVersion", 0);
		// During the tutorial the new version is recorded right away, without notes. Otherwise the
		// ReleaseNotes event is queued and this method does not store the version.
		if(lastGameVersion < CurrentBundleVersion.bundleVersionCode)
		{
			if (IsTutorial)
			{
				PlayerPrefs.SetInt("lastGameVersion", CurrentBundleVersion.bundleVersionCode);
				PlayerPrefs.Save();
			}
			else
			{
				AddGUIEvent( GUIEvent.ReleaseNotes );
			}
		}
	}

	private void UpdateAchievementBadge()
	{
		var achievements = ProjectSettingsDbAchievements.GetListToClaim();

		if (!IsTutorial)
		{
			// While the achievements window is open, all claimable achievements are marked as
			// shown, so none of them pops up later.
			if(UITownAchievementsWindow.thisStatic != null && UITownAchievementsWindow.thisStatic.gameObject.activeSelf)
			{
				foreach(var achievement in achievements)
				{
					if (showedAchievements.Contains(achievement.achievementId))
						continue;
					
					showedAchievements.Add( achievement.achievementId );
				}
			}
			
			if( false == achievementMessage.gameObject.activeSelf )
			{
				// Shows only the first unseen claimable achievement. It slides 199 units over 5
				// seconds with a curve that rises, holds, and returns to 0, then hides itself when
				// the tween finishes. Later achievements wait for later ticks.
				foreach(AchievementModel achievement in achievements)
				{
					if (showedAchievements.Contains(achievement.achievementId))
						continue;
					
					achievementMessage.id = achievement.achievementId;
					achievementMessage.OnLocalize();
					for(int i=0;i<achievementMessage.stars.Length;i++)
						achievementMessage.stars[i].SetActive(i+1<=achievement.levelId);
					achievementMessage.gameObject.SetActive(true);
					achievementMessage.transform.localPosition = new Vector3(0f, 0f, -5f);
					var comp = TweenPosition.Begin(achievementMessage.gameObject, 5f, new Vector3(199f, 0, -5f));
					comp.ignoreTimeScale = true;
					comp.style = UITweener.Style.Once;
					comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f), new Keyframe(0.8f, 1f), new Keyframe(1, 0f));
					EventDelegate.Add
					(
					comp.onFinished, 
					() => 
					{ 
						achievementMessage.gameObject.SetActive(false); 
					}
					);
					showedAchievements.Add( achievement.achievementId );
					break;
				}
			}
		}
		
		UserModel user = UserModel.Instance;

		// The badge count stays at 0 until nextCampaignId reaches 4.
		if (user.progress.nextCampaignId >= 4)
			achievementButton.SetBadgeValue(achievements.Count);
		else
			achievementButton.SetBadgeValue(0);
		
	}
	
	/// <summary>
	/// Seconds since the last buffer edit or send. It only advances while nothing is in flight.
	/// </summary>
	float      elapsed_SendUnitQueueActionBuffer = 0.0f;
	int        lastWinnerTeam = -1;
	
	void Update()
	{
		// Runs every frame, so the collect counters follow the wallet's time values smoothly.
		CollectCountUpdate(UserModel.Instance.wallet);

		oneSecondTimer.Tick((int)( Time.unscaledDeltaTime * 1000.0f ));
		
		if (oneSecondTimer.GetElapsed())
		{
			oneSecondTimer.Reset();	
			UpdateBuildings();
			UpdateAchievementBadge();
			CheckLeague();
			UpdateUnitTrainQueue();
		}

		// Only one batch is open at a time from this path, because the delay only counts while
		// pending_sent is empty.
		if (pending_sent.Count == 0 && unit_queue_actions.Count > 0)
		{
			elapsed_SendUnitQueueActionBuffer += Time.unscaledDeltaTime;

			if (elapsed_SendUnitQueueActionBuffer >= 2.0f)
			{
				elapsed_SendUnitQueueActionBuffer = 0.0f;

				SendUnitQueueActionBuffer();
			}
		}
	}

	/// <summary>
	/// Runs until the first change is found. A stored target of -1 on first use counts as a change,
	/// and the old target is saved as source_league for display.
	/// </summary>
	private void CheckLeague()
	{
		if (this.league_change)
			return;
			
		int current_league = UserModel.Instance.League;
		int target_league = PlayerPrefs.GetInt( "target_league", -1 );
		if( target_league != current_league )
		{
			this.league_change = true;
			PlayerPrefs.SetInt( "source_league", target_league );
			PlayerPrefs.SetInt( "target_league", current_league );
			PlayerPrefs.SetInt( "have_seen_league_shift", 0 );
			PlayerPrefs.Save();

			var top_players_button = GameObject.FindObjectOfType< UITownTopPlayersButton >();
			if (null != top_players_button)
				top_players_button.badgeSprite.cachedGameObject.SetActive( !IsTutorial );
		}
	}

	/// <summary>
	/// Called once from Start and then every second to advance each building's upgrade progress.
	/// </summary>
	void UpdateBuildings()
	{
		foreach (var slot in UserModel.Instance.buildings)
		{
			slot.UpdateUpgradeProgress();
		}
	}
}
