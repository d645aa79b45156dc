/*
 * Runs one battle scene. Static setters choose the mode (campaign, PvP choice, visit, replay or
 * defense try) and the BattleModel before the scene runs. Awake and Init then build a
 * BattleEngine, wire its HUD and prespawn unit prefabs. Update turns frame time into fixed
 * 30-per-second ticks; depending on the mode it counts toward a time limit, replays recorded
 * actions, or steps the engine and sends live player actions to the server in batches. The engine
 * reports deaths and loot through the static DeathCallback and ResourcesCallback. Most state is
 * static and reached through thisStatic, and Deinit resets it when the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using battle;
using battle.Common;
using battle.Systems;
using battle.Utilities;
using models.content;
using models.content.building;
using models.content.level;
using models.user;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.spell;
using Pf;
using Rendering.Components;
using Rendering.Utilities;
using UnityEngine;

namespace Rendering
{
	public sealed class CuteTowers : MonoBehaviour
    {
        /// <summary>
        /// Set true only through SetPvP(true); SetCampaign, SetVisit and SetReplay clear it, and
        /// SetDefenseTry leaves it unchanged.
        /// </summary>
        public static bool isRevenge = false;
		/// <summary>
		/// Tick count after which visit mode deactivates the object and choose mode hands off to
		/// StartBattlePVP. At the 30 ticks per second used in Update, this is 30 seconds.
		/// </summary>
		public const int timeLimit = 900;
		/// <summary>
		/// Replay look-ahead in ticks: at tick t, the unit slot recorded for t+1 is pressed on
		/// screen one tick before that unit is spawned.
		/// </summary>
		const int unitTickClick = 1;
		/// <summary>
		/// Serves as the tick rate in Update (1/30 s per tick) and as the replay look-ahead. A
		/// spell recorded for tick t+30 starts its 30-frame drag animation at tick t.
		/// </summary>
		const int spellTickCast = 30;
		/// <summary>
		/// Set by Awake and again by Init; every static member reaches the scene through it, so
		/// they need a live battle object.
		/// </summary>
		public static CuteTowers thisStatic;
		public static UnitTypeHelperVisual unitTypeHelper;
		/// <summary>
		/// When true, Start positions the camera and runs Init itself; otherwise Init has to be
		/// called from elsewhere.
		/// </summary>
		[NonSerialized] public bool auto_start = true;

		[NonSerialized] public UIBattlePlayer uiBattlePlayer;
		/// <summary>
		/// World-space GUI panel for floating labels, created in Awake and recreated in OnEnable
		/// after Deinit destroys it.
		/// </summary>
		[NonSerialized] public UIPanel threeDimensionalGuiPanel;

		/// <summary>
		/// The battle's own flag wins. Otherwise PvP battles are never tutorials, and campaign
		/// battles fall back to the level's tutorial flag.
		/// </summary>
		public static bool IsTutorial
		{
			get
			{
				if (battle.isTutorial) return true;
				if (isPvP) return false;
				return level.tutorial;
			}
		}

		public static int MissionNumber
		{
			// With no campaign set, the fallback 2 gives 1; campaign 5 gives 4.
			get { return (campaignId ?? 2) - 1; }
		}

		public static string PVPEnemyName
		{
			get { return isPvP ? battle.enemyName : string.Empty; }
		}

		/// <summary>
		/// Built by each InitBattle and nulled by Deinit; systemPlayer is taken from it after it
		/// starts.
		/// </summary>
		[NonSerialized] public BattleEngine battleEngine;
		[NonSerialized] public SystemPlayer systemPlayer;
		/// <summary>
		/// Init sets initialized and clears stopped; Deinit does the reverse. Update does nothing
		/// until initialized is true and stopped is false.
		/// </summary>
		[NonSerialized] public bool initialized;
		[NonSerialized] public bool stopped;

		/// <summary>
		/// World position of the search grid's logic origin.
		/// </summary>
		public Vector3 searchGridZeroPoint { get { return battleEngine.searchGrid.GetByLogic(new Vector2i(0, 0)).world_position.ToVector3(); } }

		/* reward display */

		[NonSerialized] public SystemModificatorHealth2Target.Resources collected;

		/// <summary>
		/// Loaded in Awake from Resources; floating loot labels are skipped while it is null.
		/// </summary>
		GameObject resourcePrefab;

		/// <summary>
		/// Choose mode (SetPvP) and visit mode (SetVisit) leave the engine unstepped, and Update
		/// only counts ticks toward timeLimit. Neither flag is set for campaign, replay or
		/// defense-try battles.
		/// </summary>
		public static bool IsEnemyChooseMode = false;
		public static bool IsEnemyVisitMode = false;
		
		// PvP load from server
		public static bool isPvP = false;
        /// <summary>
        /// Picks a fixed nexus health of 200 in Init and keeps the battle from reporting actions to
        /// the server.
        /// </summary>
        public static bool isTutorialPVP = false;
        public static bool isReplay = false;
		public static bool isReplayDefense;
        /// <summary>
        /// Unit id to count taken into the battle, rebuilt by every SetBattle call.
        /// </summary>
        public static Dictionary<int, int> playerUnits;
        /// <summary>
        /// Log being watched: InitBattle passes it to WatchEndedDelegate, and OnEnable reads its
        /// enemy name for defense replays.
        /// </summary>
        public static UITownDefenseLogWindow.DefenseLogEntry replayDefenceLog;
        public static models.user.DefenseLogModel[] replayArray = new DefenseLogModel[0];
        /// <summary>
        /// Snapshots taken in OnEnable before the battle changes the user model; Deinit sets both
        /// to -1.
        /// </summary>
        public static int nextCampaignIDCache = 0;
        public static int ratingCache = 0;

        /// <summary>
        /// Clears every mode flag for a campaign battle. isReplayDefense is left alone, since it is
        /// read only together with isReplay.
        /// </summary>
        public static void SetCampaign(int campaignId)
        {

            CuteTowers.campaignId = campaignId;
			isPvP = false;
			isReplay = false;
			isRevenge = false;
			IsEnemyChooseMode = false;
			IsEnemyVisitMode = false;
            isTutorialPVP = false;
			DefenseSceneReferences.is_battle = true;
			DefenseSceneReferences.is_test_battle = false;
		}

        /// <summary>
        /// SetPvP clears isTutorialPVP, so the flag is set after it.
        /// </summary>
        public static void SetTutorialPVP()
        {
            SetPvP();
            isTutorialPVP = true;
        }

		/// <summary>
		/// A defense try is PvP with no choose, visit or replay mode. Init takes its last PvP
		/// branch, and Update steps the engine and sends live actions.
		/// </summary>
		public static void SetDefenseTry()
		{
			isPvP = true;
			isReplay = false;
			IsEnemyChooseMode = false;
			IsEnemyVisitMode = false;
			isTutorialPVP = false;
			DefenseSceneReferences.is_battle = true;
			DefenseSceneReferences.is_test_battle = false;
		}

		/// <summary>
		/// Choose mode builds the engine without StartBattle, and Update counts ticks until the
		/// choice ends.
		/// </summary>
		public static void SetPvP(bool revenge = false)
		{
			isPvP = true;
			isReplay = false;
            isRevenge = revenge;
			IsEnemyChooseMode = true;
			IsEnemyVisitMode = false;
            isTutorialPVP = false;
			DefenseSceneReferences.is_battle = true;
			DefenseSceneReferences.is_test_battle = false;
		}

		public static void SetVisit()
		{
			isPvP = true;
			isReplay = false;
            isRevenge = false;
			IsEnemyChooseMode = false;
			IsEnemyVisitMode = true;
			isTutorialPVP = false;
			DefenseSceneReferences.is_battle = true;
			DefenseSceneReferences.is_test_battle = false;
		}

		/// <summary>
		/// defense marks a replay of a defense log, which makes OnEnable show the log's enemy name
		/// as the player name.
		/// </summary>
		public static void SetReplay(bool defense)
		{
			isPvP = true;
			isReplay = true;
			isReplayDefense = defense;
            isRevenge = false;
			IsEnemyChooseMode = false;
			IsEnemyVisitMode = false;
            isTutorialPVP = false;
			DefenseSceneReferences.is_battle = true;
			DefenseSceneReferences.is_test_battle = false;
		}



		/// <summary>
		/// Fixes the unit roster before the scene runs. A non-empty units map rebuilds
		/// battle.playerUnits from the user's units, where a count of zero or less means the user's
		/// whole count. For example, {7: 0, 9: 3} with 12 units of id 7 owned gives 7→12 and 9→3.
		/// Otherwise each existing entry is replaced by its Clone(), and its count is mirrored into
		/// playerUnits.
		/// </summary>
		public static void SetBattle(BattleModel battle, Dictionary<int, int> units = null)
		{
			if (OfflineTutorial.enabled)
				OfflineTutorial.battle = battle;
			playerUnits = new Dictionary<int, int>();
			if (units != null && units.Count > 0)
			{
				// The map alone decides which units enter; GetUnitById has to find every id in it,
				// since its count and Clone are read.
				battle.playerUnits.Clear();
				foreach (var u in units)
				{
					var id = u.Key;
					int CountUnits = u.Value;
					if (CountUnits <= 0)
					{
						var UnitsById = UserModel.Instance.GetUnitById(id);
						CountUnits = UnitsById.count;
					}
					playerUnits.Add(id, CountUnits);

                    battle.playerUnits.Add(models.user.UserModel.Instance.GetUnitById(id).Clone());
					battle.playerUnits.Last().count = CountUnits;
				}
			}
			else
			{
				for (var i = 0; i < battle.playerUnits.Count; i++)
				{
					battle.playerUnits[i] = battle.playerUnits[i].Clone();
					playerUnits.Add(battle.playerUnits[i].id, battle.playerUnits[i].count);
				}
			}

			CuteTowers.battle = battle;

			// A null levelId leaves level null. Code that later reads level first checks isPvP or
			// levelId.
			level = CuteTowers.battle.levelId == null ? null : LevelModel.GetById(CuteTowers.battle.levelId.Value);
		}

		/// <summary>
		/// Passes the id to TutorialActions before handing the request to the player system.
		/// </summary>
		public static void RequestSpawnUnit(int id)
		{
			// hack for tutorial and replay
			if (!thisStatic.initialized && !thisStatic.stopped)
			{
				thisStatic.StartBattle();
			}

			TutorialActions.requestedUnitId = id;
			thisStatic.systemPlayer.RequestSpawnUnit(id);
		}

		public static void RequestCastSpell(int id, Vector2i gridPosition)
		{
			thisStatic.systemPlayer.RequestCastSpell(id, gridPosition);
		}

		/// <summary>
		/// Holds the entity from the last DeathCallback until ResourcesCallback clears it;
		/// ShowFloatingResources reads it to place labels.
		/// </summary>
		global::battle.EntityEngine.Entity dead_entity;
		/// <summary>
		/// Set by SetBattle before the scene runs; OnEnable deactivates the object when it is null.
		/// </summary>
		public static BattleModel battle;

		public static LevelModel level;
		/// <summary>
		/// Null outside campaign battles. HoldSimulation compares it with special campaign ids, and
		/// ShowTooltips needs its value for non-PvP battles.
		/// </summary>
		static int? campaignId;

		public static void DeathCallback(global::battle.EntityEngine.Entity entity)
		{
			thisStatic.dead_entity = entity;
		}
		
		
		
		
		
		/// <summary>
		/// Places the label just above the entity's tallest renderer. Over 3 seconds, matching the
		/// Destroy delay in InstantiateResource, it moves the label up by 2 plus initial_shift,
		/// fades it and scales it to 40%.
		/// </summary>
		private static void AnimateResource(GameObject resource_go, Transform entity_transform, Vector3 initial_shift)
		{
			float duration = 3.0f;

			float height = 0.0f;
			// Keeps the highest world-space top among all child renderers; with no renderers,
			// height stays 0.
			foreach (var renderer in entity_transform.GetComponentsInChildren<Renderer>())
			{
				if (height < renderer.bounds.max.y)
					height = renderer.bounds.max.y;
			}

			// With the entity at y=1 and the tallest top at 3.5, the label y is 1 + (3.5 - 1 +
			// 0.3) = 3.8, so it sits 0.3 above the top.
			resource_go.transform.position = entity_transform.position + initial_shift + new Vector3(0.0f, height - entity_transform.position.y + 0.3f, 0.0f);

			var height_shift = new Vector3(0.0f, 2.0f, 0.0f) + initial_shift;

			var tweenPosition = TweenPosition.Begin(resource_go, duration, resource_go.transform.position + height_shift);
			// This curve front-loads the rise: 60% of the distance is covered in the first 30% of
			// the time.
			tweenPosition.animationCurve = new AnimationCurve(
				new Keyframe(0.0f, 0.0f),
				new Keyframe(0.3f, 0.6f),
				new Keyframe(1.0f, 1.0f));
			tweenPosition.method = UITweener.Method.EaseOut;
			var tweenAlpha = TweenAlpha.Begin(resource_go, duration, 0.0f);
			// The tween factor stays at 0 for the first tenth of the time, so opacity starts
			// unchanged, then reaches the 0 alpha target by 80%.
			tweenAlpha.animationCurve = new AnimationCurve(
				new Keyframe(0.0f, 0.0f),
				new Keyframe(0.1f, 0.0f),
				new Keyframe(0.8f, 1.0f),
				new Keyframe(1.0f, 1.0f));
			tweenAlpha.method = UITweener.Method.EaseIn;
			var tweenScale = TweenScale.Begin(resource_go, duration, resource_go.transform.localScale * 0.4f);
			tweenScale.method = UITweener.Method.EaseIn;
			var component = resource_go.AddComponent<SyncRotation>();
			component.target = Camera.main.transform;
		}

		/// <summary>
		/// Parents the copy under the 3D GUI panel, copies the panel's layer onto the whole
		/// hierarchy, and fills in the sprite, number and colour. The copy is destroyed 3 seconds
		/// later.
		/// </summary>
		private static GameObject InstantiateResource(GameObject prefab, string spriteName, int value, Color colour, Transform entity_transform)
		{
			var resource_go = Instantiate(thisStatic.resourcePrefab) as GameObject;
		    if (resource_go != null)
		    {
                Destroy(resource_go, 3.0f);
		        resource_go.transform.parent = thisStatic.threeDimensionalGuiPanel.cachedTransform;
		        resource_go.transform.SetLayerRecursively(thisStatic.threeDimensionalGuiPanel.cachedGameObject.layer);
		        resource_go.transform.position = entity_transform.position;
		        var spriteComponent = resource_go.GetComponentInChildren<UISprite>();
		        var labelComponent = resource_go.GetComponentInChildren<UILabel>();
		        spriteComponent.spriteName = spriteName;
		        labelComponent.text = value.ToString();
		        labelComponent.color = colour;
		    }
		    return resource_go;
		}
		/// <summary>
		/// Skipped on level 1 and when there is no prefab, dead entity or game object component.
		/// Each positive resource gets its own label, and each next label is shifted 2 units
		/// higher. For example, gold and stone give gold at shift 0 and stone at shift 2. Since
		/// AnimateResource also adds the shift to the rise, stone travels 2 units further.
		/// </summary>
		private static void ShowFloatingResources(SystemModificatorHealth2Target.Resources resources)
		{
            if (battle.levelId == 1)
                return;
			if (null == thisStatic.resourcePrefab) return;
			if (thisStatic.dead_entity == null) return;
			var component = thisStatic.dead_entity.GetComponent<ComponentUnityGameObject>();
			if (component == null) return;

			var height_shift = Vector3.zero;

		    if (resources.gold > 0)
		    {
		        var go = InstantiateResource(thisStatic.resourcePrefab, "gold", resources.gold, new Color32(255, 230, 099, 255), component.instanceTransform);
		        AnimateResource(go, component.instanceTransform, height_shift);
		        height_shift.y += 2.0f;
		    }
		    if (resources.wood > 0)
		    {
		        var go = InstantiateResource(thisStatic.resourcePrefab, "wood", resources.wood, new Color32(220, 223, 064, 255), component.instanceTransform);
		        AnimateResource(go, component.instanceTransform, height_shift);
		        height_shift.y += 2.0f;
		    }
		    if (resources.stone > 0)
		    {
		        var go = InstantiateResource(thisStatic.resourcePrefab, "stone", resources.stone, new Color32(244, 147, 69, 255), component.instanceTransform);
		        AnimateResource(go, component.instanceTransform, height_shift);
		        height_shift.y += 2.0f;
		    }
		}

		/// <summary>
		/// Null means the report carried no loot, so only dead_entity is reset. Otherwise every
		/// field is added to collected, PvP loot labels animate by the increment, and star progress
		/// is refreshed from the engine's damage percent.
		/// </summary>
		public static void ResourcesCallback(SystemModificatorHealth2Target.Resources resources)
		{
			if (resources == null)
			{
				thisStatic.dead_entity = null;
				return;
			}

			thisStatic.collected.gold += resources.gold;
			thisStatic.collected.wood += resources.wood;
			thisStatic.collected.stone += resources.stone;
			thisStatic.collected.experience += resources.experience;
			thisStatic.collected.star += resources.star;
			thisStatic.collected.killed += resources.killed;
        
			// starsCount takes the running total, not this report's increment.
			thisStatic.battleEngine.systemPlayer.starsCount = thisStatic.collected.star;

			if (isPvP)
			{
				thisStatic.uiBattlePlayer.uiBattleAvailableLoot.goldLabel.GetComponent<ResourceStructure>().AnimateByValue(resources.gold, 1.5f);
				thisStatic.uiBattlePlayer.uiBattleAvailableLoot.woodLabel.GetComponent<ResourceStructure>().AnimateByValue(resources.wood, 1.5f);
				thisStatic.uiBattlePlayer.uiBattleAvailableLoot.stoneLabel.GetComponent<ResourceStructure>().AnimateByValue(resources.stone, 1.5f);
			}
        
			thisStatic.uiBattlePlayer.uiBattleStarsProgress.SetProgress(thisStatic.battleEngine.systemModificatorHealth2Target.damage_percent);
			if (resources.star > 0)
			{
				// Animates toward the new total; for example, 1 star shown plus 1 earned plays
				// toward 2.
				thisStatic.uiBattlePlayer.uiBattleStarsProgress.PlayStarAnimation(thisStatic.uiBattlePlayer.uiBattleStarsProgress.starCount + resources.star);
			}

			thisStatic.dead_entity = null;
		}

		public static void RequestCastFreeSpell(Vector2i gridPosition)
		{
			thisStatic.systemPlayer.RequestCastFreeSpell(gridPosition);
		}

		public static void BuySpell(int spellID, int count)
		{
			thisStatic.systemPlayer.BuySpell(spellID, count);
		}
        
		/// <summary>
		/// Closes the WindowsPanel it finds, enables the pause and speed buttons, and starts the
		/// engine's visuals and player nexus. It does not set initialized, so Update still waits
		/// for Init.
		/// </summary>
		public void StartBattle()
		{
			var win = FindObjectOfType<WindowsPanel>();
			win.Close(null);
			uiBattlePlayer.pauseButton.isEnabled = true;
			uiBattlePlayer.timeScaleButton.isEnabled = true;
			battleEngine.StartVisual();
			battleEngine.AttachPlayerNexus();
		}

		/// <summary>
		/// Creates and starts the BattleEngine, then wires the HUD to it. Replays use the battle's
		/// recorded spells and a WatchEndedDelegate; other battles use the user's spells and a
		/// GameEndedDelegate. systemPlayer is read from the engine only after Start.
		/// </summary>
		void InitBattle(BattleModel battle)
		{
			List<SpellSlotModel> spells;
			IGameEndedDelegate endCallback;

			if (isReplay)
			{
				spells = battle.playerSpells;
				endCallback = new WatchEndedDelegate(replayDefenceLog);
			}
			else
			{
				spells = UserModel.Instance.spells;
				endCallback = new GameEndedDelegate(battle, level);
			}

			var typeHelper = ProjectSettingsSceneLoader.unitTypeHelper;

			var spellModels = new List<SpellModel>();
			// Spell models 1 to 5 are always passed, whatever spells the player holds.
			foreach (var buffId in new[] { 1, 2, 3, 4, 5})
			{
				var spell = SpellModel.GetById(buffId);
				spellModels.Add(spell);
			}

			battleEngine = new BattleEngine(battle, level, EconomicsModel.Instance, models.content.town.TownModel.Instance, endCallback, typeHelper, spells, spellModels, DeathCallback, ResourcesCallback);
			battleEngine.Initialize();


			var environmentSettings = FindObjectOfType<EnvironmentSettings>();
			var gates = environmentSettings.enemyGates;
			var gatesDisable = environmentSettings.enemyGatesDisable;
			// The engine gets its own copy of the gates explosion, placed under the same parent
			// with the same local transform as the scene's object.
			var explosion = Instantiate(environmentSettings.enemyGatesExplosion) as GameObject;
			explosion.transform.parent = environmentSettings.enemyGatesExplosion.transform.parent;
			explosion.transform.localPosition = environmentSettings.enemyGatesExplosion.transform.localPosition;
			explosion.transform.localRotation = environmentSettings.enemyGatesExplosion.transform.localRotation;
			explosion.transform.localScale = environmentSettings.enemyGatesExplosion.transform.localScale;

			battleEngine.InitializeVisual(
				uiBattlePlayer.minimapNode,
				uiBattlePlayer.spells, uiBattlePlayer.freeSpell,
				gates,
				gatesDisable,
				explosion, 
				uiBattlePlayer.playerNexusHpSlider, uiBattlePlayer.playerNexusHpLabel,
				uiBattlePlayer.enemyNexusHpSlider, uiBattlePlayer.enemyNexusHpLabel,
				threeDimensionalGuiPanel);

			battleEngine.Start();

			this.systemPlayer = battleEngine.systemPlayer;
        
        
			// All slots are first reset to id 0, then filled in roster order. Slots are indexed by
			// position, so there must be at least as many slots as player units.
			foreach (var slot in uiBattlePlayer.battleUnits)
			{
				slot.SetId(0);
			}
			for (int i = 0; i < battle.playerUnits.Count; i++)
			{
				var slot = uiBattlePlayer.battleUnits[i];
				slot.SetId(battle.playerUnits[i].id);
			}

			uiBattlePlayer.InitiateValues();

			// Level id int.MaxValue takes the enemy name from the battle, as PvP does. A null
			// level id uses the localized tutorial PvP name, and other ids look up the campaign
			// enemy.
			if (isPvP || battle.levelId == int.MaxValue)
			{
				uiBattlePlayer.enemyNameLabel.text = battle.enemyName;
			}
			else
			{
			    uiBattlePlayer.enemyNameLabel.text = battle.levelId == null ? 
                    Localization.Get("TUTORIAL_PVP_ENEMY_NAME") : 
                    ProjectSettingsDbScenes.GetEnemyNameByCampaign(battle.levelId.Value);
			}

			if (isPvP && CuteTowers.battle.enemyRating != null)
			{
				uiBattlePlayer.enemyRatingLabel.text = CuteTowers.battle.enemyRating.Value.ToString();
			}
			else
			{
                uiBattlePlayer.enemyRatingLabel.gameObject.SetActive(false);
			}

			// PvP shows the battle's player rating when present, else the user's current rating.
			// Outside PvP, both rating labels are hidden.
			if (isPvP && CuteTowers.battle.playerRating != null)
			{
				uiBattlePlayer.playerRatingLabel.text = CuteTowers.battle.playerRating.Value.ToString();
			}
			else if (isPvP)
			{
				uiBattlePlayer.playerRatingLabel.text = UserModel.Instance.rating.ToString();
			}
			else
			{
                uiBattlePlayer.playerRatingLabel.gameObject.SetActive(false);
			}

			uiBattlePlayer.economics.SetActive(true);
		}

		/// <summary>
		/// Destroys root-level objects carrying UnitSettingsEffects and the engine's obstacle
		/// objects. Units parented under the prespawn root are not root-level and are not matched.
		/// </summary>
		public void ClearBattleField()
		{
			var entities = FindObjectsOfType<UnitSettingsEffects>().Where(x => x.gameObject.transform.parent == null);
			foreach (var entity in entities)
			{
				Destroy(entity.gameObject);
			}

			foreach (var go in thisStatic.battleEngine.obstacles_game_objects)
				Destroy(go);
		}

		/// <summary>
		/// Null prefabs are ignored. The copy is reset under parent, its UtilityDestroyDelayed
		/// component is removed, and every AudioSource in it is disabled.
		/// </summary>
		void PrespawnPrefab(GameObject prefab, Transform parent)
		{
			if (null == prefab) return;

			var go = Instantiate(prefab) as GameObject;
			go.transform.parent = parent;
			go.ResetLocalTransform();

			var destroyer = go.GetComponent<UtilityDestroyDelayed>();
			if (null != destroyer)
				Destroy(destroyer);

			var sources = go.GetComponentsInChildren<AudioSource>();
			foreach (var source in sources)
				source.enabled = false;
		}

		GameObject prespawn;

		/// <summary>
		/// Collects each distinct unit id that can appear: player and enemy units, Unit-type
		/// defense objects and defense wave entries, and for level battles the level's towers and
		/// four sequence slots. After dropping id 0, it instantiates one unit per id, with its
		/// effect and projectile prefabs, under a new Prespawn root 10000 units below the origin.
		/// An earlier root is destroyed first, so repeated calls do not pile up copies.
		/// </summary>
		void PrespawnUnits()
		{
			if (null != prespawn)
				Destroy(prespawn);
			prespawn = new GameObject("Prespawn");
			prespawn.transform.position = Vector3.down * 10000.0f;

			var ids = new HashSet<int>();

			if (battle.playerUnits != null)
			foreach (var unit in battle.playerUnits)
				ids.Add(unit.id);

			if (battle.enemyUnits != null)
			foreach (var unit in battle.enemyUnits)
				ids.Add(unit.id);

			if (battle.enemyDefense != null)
			{
				if (battle.enemyDefense.objects != null)
				{
					foreach (var obj in battle.enemyDefense.objects)
					{
						if (obj == null)
							continue;
                        if (obj.object_type != (int)ProjectSettings.EntityType.Unit)
							continue;
						ids.Add(obj.object_id);
					}
				}

				if (battle.enemyDefense.waves != null)
				{
					foreach (var wave in battle.enemyDefense.waves)
					{
						if (wave == null) continue;
						foreach (var wave_entry in wave.units)
							ids.Add(wave_entry);
					}
				}
			}
			
			// A non-null levelId means SetBattle loaded level from that id.
			if (battle.levelId != null)
			{
				if (level.towers != null)
				foreach (var tower in level.towers)
					ids.Add(tower.id);
				if (level.sequence != null)
				foreach (var wave in level.sequence)
				{
					if (wave.unit1 != null) ids.Add(wave.unit1.Value);
					if (wave.unit2 != null) ids.Add(wave.unit2.Value);
					if (wave.unit3 != null) ids.Add(wave.unit3.Value);
					if (wave.unit4 != null) ids.Add(wave.unit4.Value);
				}
			}

            ids.Remove(0);
			var prespawn_transform = prespawn.transform;
			foreach (var id in ids)
			{
				var unit = UnitSpawner.InstantiateUnit(id, 0);
				var unit_transform = unit.transform;
				unit_transform.parent = prespawn_transform;
				unit_transform.ResetLocalTransform();

				// шмапнуть частицы внутрь юнита
				var stats = unit.GetComponent<UnitSettingsEffects>();
				if (null != stats)
				{
					PrespawnPrefab(stats.areaEffect, unit_transform);
					PrespawnPrefab(stats.deathEffect, unit_transform);
					PrespawnPrefab(stats.takeDamageEffect, unit_transform);
					PrespawnPrefab(stats.targetEffect, unit_transform);
				}
				var projs = unit.GetComponent<UnitSettingsRangeAction>();
				if (null != projs)
				{
					PrespawnPrefab(projs.castEffect, unit_transform);
					PrespawnPrefab(projs.launchEffect, unit_transform);
					PrespawnPrefab(projs.projectilePrefab, unit_transform);
				}
			}
		}
		/// <summary>
		/// Registers this instance and lifts an optional cheat panel to depth 10000. It also
		/// creates the 3D GUI panel on layer cam2, sets the time-scale steps for the mode and loads
		/// the floating resource prefab. Init sets the same time-scale arrays again.
		/// </summary>
		void Awake()
		{
			ProjectSettingsLibraryAtlases.UnloadLoadingAssets();

			CuteTowers.thisStatic = this;

			uiBattlePlayer = FindObjectOfType<UIBattlePlayer>();
			
			var cheatPanel = GameObject.Find("Cheat menu panel");
            if (cheatPanel != null)
			    cheatPanel.GetComponent<UIPanel>().depth = 10000;

			var go = new GameObject("_ dynamic instance: 3d gui");
			go.layer = LayerMask.NameToLayer("cam2");
			threeDimensionalGuiPanel = go.GetOrAddComponent<UIPanel>();
			threeDimensionalGuiPanel.transform.position = Vector3.zero;

			uiBattleStartTimer = FindObjectOfType<UIBattleStartTimer>();
			if (isReplay)
			{
				// Replays get a third step, 3x. TimeManager.states and
				// UIBattleTimeScaleSwitch.visual_states are kept the same length.
				TimeManager.states = new float[] {1.5f, 2f, 3f};
				UIBattleTimeScaleSwitch.visual_states = new int[] {1, 2, 3};
			}
			else
			{
				TimeManager.states = new float[] {1.5f, 2f};
				UIBattleTimeScaleSwitch.visual_states = new int[] {1, 2};
			}

			resourcePrefab = Resources.Load<GameObject>("Sprites/Resource");
		}

		/// <summary>
		/// Makes the battle camera the audio listening point. With auto_start it moves the camera
		/// to a fixed start target, clamps it and snaps to it before Init.
		/// </summary>
		void Start()
		{
			AudioSingleton.instance.earsTransform = UIBattleCamera.thisStatic.cachedTransform;

			if (auto_start)
			{
                UIBattleCamera cam = FindObjectOfType<UIBattleCamera>();
                cam.target_position = new Vector3(42.65936f, 30, -8);
                cam.ClampTarget();
                cam.SetToDesired();

                Init();

                // PVPEnemyWidget PvE support

                if (PVPEnemy.thisStatic != null)
                {
                    PVPEnemy.thisStatic.Init();
                }
			}

		}

		void OnDestroy()
		{
			Deinit();
		}

		/// <summary>
		/// Without a BattleModel it shows an alert and deactivates itself. Otherwise it caches
		/// progress and rating, and for campaign 1 outside PvP hides the free spell and corner
		/// decor. It then makes sure the 3D GUI panel exists, enables replay blocker colliders only
		/// in replays, and sets the player name.
		/// </summary>
		void OnEnable()
		{
			if (battle == null)
			{
                PopupAlertSystem.thisStatic.ShowAlert("Empty enemy in " + (isPvP ? "PvP" : "PvE"));
                gameObject.SetActive(false);
				return;
			}
			nextCampaignIDCache = models.user.UserModel.Instance.progress.nextCampaignId;
			ratingCache = models.user.UserModel.Instance.rating;

            if (!isPvP && campaignId == 1)
            {
                uiBattlePlayer.freeSpell.SetActive(false);
                uiBattlePlayer.bottomRightCornerDecor.SetActive(false);
            }

		    // Deinit destroys the panel, so a re-enabled object builds a new one.
		    if (null == threeDimensionalGuiPanel)
            {
                var go = new GameObject("_ dynamic instance: 3d gui");
                go.layer = LayerMask.NameToLayer("cam2");
                threeDimensionalGuiPanel = go.GetOrAddComponent<UIPanel>();
                threeDimensionalGuiPanel.transform.position = Vector3.zero;
            }
            threeDimensionalGuiPanel.cachedGameObject.SetActive(true);

			var replayBlockers = FindObjectsOfType<ReplayBlocker>();
			foreach (var blocker in replayBlockers)
			{
				blocker.boxCollider.enabled = isReplay;
			}

			uiBattlePlayer.playerNameLabel.text = (isReplay && isReplayDefense) ? replayDefenceLog.log.enemyName : UserModel.Instance.name;
		}

		/// <summary>
		/// Hides the 3D GUI panel while the battle object is inactive, for example while
		/// HoldSimulation holds it.
		/// </summary>
		void OnDisable()
		{
			if (null != threeDimensionalGuiPanel && null != threeDimensionalGuiPanel.cachedGameObject)
				threeDimensionalGuiPanel.cachedGameObject.SetActive(false);
		}

		/// <summary>
		/// Order matters. collected and lostTroops are reset before InitBattle builds the engine
		/// whose callbacks fill them, and StartBattle runs only outside choose and visit modes.
		/// HoldSimulation then deactivates this object, so Update stays idle until it is
		/// reactivated, while the rest of Init still runs. initialized is set last.
		/// </summary>
		public void Init()
		{
			CuteTowers.thisStatic = this;



			collected = new SystemModificatorHealth2Target.Resources();
			lostTroops.Clear();

			if (isReplay)
			{
				TimeManager.states = new float[] { 1.5f, 2f, 3f };
				UIBattleTimeScaleSwitch.visual_states = new int[] { 1, 2, 3 };
			}
			else
			{
				TimeManager.states = new float[] { 1.5f, 2f };
				UIBattleTimeScaleSwitch.visual_states = new int[] { 1, 2 };
			}

			if (isPvP)
				UIBattleCamera.thisStatic.topPosition.x = 155f;
			InitBattle(battle);
            var is_test_battle = IsEnemyVisitMode || IsEnemyChooseMode;
			if (!is_test_battle)
			{
				StartBattle();
			}
			PrespawnUnits();
			HoldSimulation();
		
			if (null != BattleWaves.instance)
			{
				// Wave markers are always unloaded, then reloaded from the enemy defense waves
				// only for PvP or test battles.
				BattleWaves.instance.Unload();
				if (isPvP || DefenseSceneReferences.is_test_battle)
				{
					if (battle.enemyDefense != null)
						BattleWaves.instance.LoadFromWaves(battle.enemyDefense.waves);
				}
			}

			// Reset so the ten-second warning can fire once for this battle.
			secondsLeft = false;
			uiBattleStartTimer.enabled = true;
			uiBattleStartTimer.Init();

			// Removing before adding keeps a single subscription if Init runs again on the same
			// engine.
			battleEngine.systemSpawner.OnPackSpawned -= SystemSpawner_OnPackSpawned;
			battleEngine.systemSpawner.OnPackSpawned += SystemSpawner_OnPackSpawned;
            
			battleEngine.systemSpawner.OnEnemyNextWaveUnitReport -= SystemSpawner_OnEnemyNextWaveUnitReport;
			battleEngine.systemSpawner.OnEnemyNextWaveUnitReport += SystemSpawner_OnEnemyNextWaveUnitReport;

			if (isPvP)
			{
				if (IsEnemyChooseMode)
				{
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.gameObject.SetActive(false);
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.gameObject.SetActive(true);
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.SetReward();
				    // Tutorial PvP uses 200. Otherwise the user's Nexus grade indexes the grade
				    // list from 1, so grade 3 reads grades[2]. The label shows the value as both
				    // current and maximum.
				    int nexusHealth = 200;
				    if (!isTutorialPVP)
				    {
                        nexusHealth = BuildingModel.GetById((int)ProjectSettings.BuildingType.Nexus).grades[UserModel.Instance.buildings.Where(x => x.id == (int)ProjectSettings.BuildingType.Nexus).FirstOrDefault().grade - 1].nexusHealth.Value;
				    }
					thisStatic.uiBattlePlayer.playerNexusHpLabel.text = string.Format("{0}/{0}", UnityExtensions.FormatNumber(nexusHealth, false));
				}
				else if (IsEnemyVisitMode)
				{
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.gameObject.SetActive(false);

					thisStatic.uiBattlePlayer.uiBattleStarsProgress.gameObject.SetActive(false);
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.Clear();
				}
				else if (isReplay)
				{
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.gameObject.SetActive(true);
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.ClearReward();

					thisStatic.uiBattlePlayer.uiBattleStarsProgress.gameObject.SetActive(true);
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.Clear();
				}
				else
				{
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.gameObject.SetActive(true);
					thisStatic.uiBattlePlayer.uiBattleAvailableLoot.ClearReward();

					thisStatic.uiBattlePlayer.uiBattleStarsProgress.gameObject.SetActive(true);
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.Clear();
				}
			}
			else
			{
				// Campaign battles hide the loot panel; level 1 also hides star progress.
				thisStatic.uiBattlePlayer.uiBattleAvailableLoot.gameObject.SetActive(false);
				if (battle.levelId == 1)
				{
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.gameObject.SetActive(false);
				}
				else
				{
					thisStatic.uiBattlePlayer.uiBattleStarsProgress.Clear();
				}
			}

			// tick_buffer starts at 0 so time from before Init does not turn into ticks.
			initialized = true;
			stopped = false;
			tick_buffer = 0f;
		}

		/// <summary>
		/// Shows the next wave's unit on the PvP enemy widget and advances the wave markers;
		/// PVPEnemy.thisStatic has to exist when the spawner reports.
		/// </summary>
		void SystemSpawner_OnEnemyNextWaveUnitReport(int nextUnit)
		{
			PVPEnemy.thisStatic.SetEnemyNextWaveUnit(nextUnit);
			if (null != BattleWaves.instance)
				BattleWaves.instance.AdvanceWaves();
		}

        /// <summary>
        /// Hides that widget and reports the wave to the start timer in PvP outside visit mode. One
        /// second later, the marker for this wave is hidden.
        /// </summary>
        private void SystemSpawner_OnPackSpawned(int waveIndex, bool last)
        {
            PVPEnemy.thisStatic.HideEnemyNextWaveUnit();
            if (isPvP && !IsEnemyVisitMode)
			{
				uiBattleStartTimer.ReportWave(waveIndex, last);
			}
			
			CoroutineHandler.StartCoroutine_Static(UpdateWaves(waveIndex));
        }

		/// <summary>
		/// waveIndex counts from 1: wave 1 hides nodes[0], and indexes past the node count are
		/// ignored.
		/// </summary>
		IEnumerator UpdateWaves(int waveIndex)
		{
			yield return new WaitForSeconds(1.0f);
			if (null != BattleWaves.instance && BattleWaves.instance.nodes != null && waveIndex <= BattleWaves.instance.nodes.Length)
			{
				BattleWaves.instance.nodes[waveIndex - 1].gameObject.SetActive(false);
			}
		}
        
		/// <summary>
		/// The value 6 is passed as is to the timer.
		/// </summary>
		public void ReportShield4Enemy()
		{
			uiBattleStartTimer.ReportShield4Enemy(6);
		}

		/// <summary>
		/// Returns the static battle state to idle values and destroys the attack indicator circle,
		/// the 3D GUI panel, the engine visuals and the prespawn root. The next battle therefore
		/// needs SetBattle and a Set* call. Mode flags other than isPvP and isReplay stay as they
		/// were until the next Set* call.
		/// </summary>
		public void Deinit()
		{
			initialized = false;
			stopped = true;
			TimeManager.Reset();

			battle = null;
			level = null;
			campaignId = null;
			systemPlayer = null;
			isPvP = false;
			isReplay = false;
			DefenseSceneReferences.is_battle = false;
			replayDefenceLog.isWin = false;
			replayDefenceLog.log = null;
			nextCampaignIDCache = -1;
			ratingCache = -1;

			if (null != TowerAttackIndicatorOnTouch.circle)
				Destroy(TowerAttackIndicatorOnTouch.circle.gameObject);
			if (null != threeDimensionalGuiPanel)
			{
				Destroy(threeDimensionalGuiPanel.cachedGameObject);
				threeDimensionalGuiPanel = null;
			}
			if (battleEngine != null)
			{
				battleEngine.DeinitVisuals();
				battleEngine = null;
			}
			if (null != prespawn)
				Destroy(prespawn);
		}

		/// <summary>
		/// Turns off Update and deactivates the battle object, hides the battle timer label, then
		/// decides the pre-battle camera. Without a MockFlyingCamera it calls ShowTooltips at once.
		/// Campaigns 1, 48 and 49 skip the flight and disable the start timer. Campaign
		/// int.MaxValue, replays, choose mode and visit mode skip only the flight, and tutorial PvP
		/// choose mode starts ChooseEnemy. Every other battle plays the flight animation.
		/// </summary>
		void HoldSimulation()
		{
			enabled = false;
			gameObject.SetActive(false);

			var timer = FindObjectOfType<UIBattleTimer>();
			timer.timeLabel.gameObject.SetActive(false);

			var panCamera = FindObjectOfType<MockFlyingCamera>();
			if (null == panCamera && null != DefenseSceneReferences.thisStatic)
			{
				panCamera = DefenseSceneReferences.thisStatic.mockFlyingCamera;
			}

			if (panCamera == null)
			{
				ShowTooltips();
				return;
			}
			
            if ((campaignId == 1) || (campaignId == 48) || (campaignId == 49))
			{
				panCamera.enabled = false;
				panCamera.gameObject.SetActive(false);
				panCamera.InterruptAnimation();

				uiBattleStartTimer.enabled = false;
				uiBattleStartTimer.timeLabel.enabled = false;
			}
			else if (int.MaxValue == campaignId || isReplay)
			{
				panCamera.enabled = false;
				panCamera.gameObject.SetActive(false);
				panCamera.InterruptAnimation();
			}
			else if (IsEnemyChooseMode)
			{
				panCamera.enabled = false;
				panCamera.gameObject.SetActive(false);
				panCamera.InterruptAnimation();
                if (isTutorialPVP)
                {
                    CoroutineHandler.StartCoroutine_Static(TutorialEvents.ChooseEnemy());
                }
			}
			else if (IsEnemyVisitMode)
			{
				panCamera.enabled = false;
				panCamera.gameObject.SetActive(false);
				panCamera.InterruptAnimation();
			}
			else
			{
				panCamera.enabled = true;
				panCamera.gameObject.SetActive(true);
				panCamera.PlayFlightAnimation();
			}
		}

		/// <summary>
		/// PvP battles outside choose mode report a start with -1 and send a tried event with the
		/// stored pvpMissionId (default 1), then store it plus one. The first run sends 1 and
		/// leaves 2. Campaign battles pass campaignId, which must have a value.
		/// </summary>
		public void ShowTooltips()
		{
			if (isPvP)
			{
				if (!IsEnemyChooseMode)
				{
					TutorialEvents.BattleStarted(-1);
                    ProjectSettingsDbAnalytics.NewEvent_Pvp("tried", PlayerPrefs.GetInt("pvpMissionId", 1));
					PlayerPrefs.SetInt("pvpMissionId", PlayerPrefs.GetInt("pvpMissionId", 1) + 1);
					PlayerPrefs.Save();
				}
			}
			else
				TutorialEvents.BattleStarted(campaignId.Value);
		}

		bool IsChoosingEnded { get { return choosingEnded; } }

		/// <summary>
		/// Counts one lost troop per frame that spawned a unit, and skips frames holding only a
		/// spell. Frames with units 4, 4 and 6 add 2 to id 4 and 1 to id 6.
		/// </summary>
		public void ConsumeUnits(PlayerActions playerActions)
		{
			foreach (var frame in playerActions.frames.Values)
			{
				if (frame.unit == null)
					continue;
				var id = frame.unit.Value;
				if (!lostTroops.ContainsKey(id))
				{
					lostTroops.Add(id, 1);
				}
				else
				{
					lostTroops[id] += 1;
				}
			}
		}

		/// <summary>
		/// Seconds left when the start timer gets its one-time warning; Update compares against 10
		/// × 30 = 300 remaining ticks.
		/// </summary>
		const int lastSeconds = 10;
		public Dictionary<int, int> lostTroops = new Dictionary<int, int>();


		/// <summary>
		/// Seconds of real time between batches of player actions sent to the server.
		/// </summary>
		float updateInterval = 5f;
		private float accumulatedTime;
        public int ticks;
        private bool choosingEnded;

		/// <summary>
		/// Frame time not yet turned into 1/30 s ticks.
		/// </summary>
		float tick_buffer;
		bool secondsLeft;
        private bool enemyNextWaveUnitShown = false;
		UIBattleStartTimer uiBattleStartTimer;
		/// <summary>
		/// Turns frame time into fixed steps, each loop pass taking one 1/30 s tick. With 0.05 s
		/// frames, the first frame gives one tick and keeps about 0.0167 s, and the next gives two.
		/// Visit and choose modes only count ticks. Other modes handle player input, step the
		/// engine and refresh star progress before the ten-second check.
		/// </summary>
		void Update()
		{
			if (battleEngine.systemCheckWinner.IsGameEnded)
				return;

			if (!initialized || stopped)
				return;

			tick_buffer += Time.deltaTime;

			// tick_buffer * 30 >= 1 is the same test as tick_buffer >= 1/30.
			while (tick_buffer * spellTickCast >= unitTickClick)
			{
				if (IsEnemyVisitMode)
				{
					// Deactivating the object past 900 ticks stops further Update calls.
					if (ticks > timeLimit)
					{
						gameObject.SetActive(false);
					}
					ticks++;
				}
				else if (IsEnemyChooseMode)
				{
					// After choosing ends, and on the tick that hands off to StartBattlePVP(null),
					// the method returns and leaves the buffer as it is.
					if (choosingEnded) return;
					if (ticks > timeLimit)
					{
						choosingEnded = true;
                        PVPEnemy.thisStatic.StartBattlePVP(null);
						return;
					}
					ticks++;
				}
				else
				{

					if (isReplay && battle.playerActions != null)
					{
						ReplayTick();
					}
					else
					{
                        // Only campaign levels that are not tutorials, and PvP battles outside
                        // tutorial PvP, report to the server, and neither may be a test battle.
                        // Tutorial and test battles count spent units locally at once.
                        if ((battle.levelId == null || !level.tutorial) && !isTutorialPVP && !DefenseSceneReferences.is_test_battle)
                        {
                            // Each tick adds the frame's real delta. Once the sum passes 5 s,
                            // pending actions are taken and, if any spells were bought or frames
                            // recorded, sent as one command.
                            accumulatedTime += RealTime.deltaTime;
                            if (accumulatedTime > updateInterval)
                            {
                                accumulatedTime = 0;
                                PlayerActions playerActions = systemPlayer.GetAndClearPlayerActions();
                                if (playerActions.boughtSpells.Count > 0 || playerActions.frames.Count > 0)
                                {
                                    BattleActionsCommand command = new BattleActionsCommand(battle._id, playerActions);
                                    command.Run(null, delegate(BattleActionsResult result) {
                                        // A failed response marks the player as retreated; only a
                                        // successful one counts the batch's units as lost.
                                        if (!result.status)
                                        {
                                            battleEngine.playerRetreated = true;
                                            return;
                                        }
                                        ConsumeUnits(playerActions);
                                    }, null);
                                }
                            }
                        }
                        else
                        {
                            ConsumeUnits(systemPlayer.GetAndClearPlayerActions());
                        }
				    }
				
					battleEngine.Update();
					uiBattlePlayer.uiBattleStarsProgress.SetProgress(battleEngine.systemModificatorHealth2Target.damage_percent);
				}
				// Remaining engine ticks, floored at 0. At 300 or fewer (10 s at 30 ticks per
				// second), the warning fires once.
				var seconds = Mathf.Max(0, battleEngine.systemCheckWinner.timeLimit - battleEngine.systemCheckWinner.ticks);
				if (seconds <= lastSeconds * spellTickCast && !secondsLeft)
				{
					secondsLeft = true;
					uiBattleStartTimer.ReportSecondsLeft(lastSeconds);
				}
				// Removes exactly one tick's worth and keeps the remainder for later frames.
				tick_buffer -= 0.033333335f;
			}
		}

		/// <summary>
		/// Recorded actions are keyed by the tick number as a string. At tick t it applies
		/// purchases and frames recorded for t, spawning and casting through the same static
		/// requests as live play. It also looks ahead: the slot for a unit recorded at t+1 gets a
		/// press, release and click now, and a spell recorded at t+30 starts its drag animation
		/// now.
		/// </summary>
		void ReplayTick()
		{
			var tick = battleEngine.systemPlayer.tick;

			var key = tick.ToString();
			var unitClickKey = (tick + unitTickClick).ToString();
			var spellCastKey = (tick + spellTickCast).ToString();

			int id;
			if (battle.playerActions.boughtSpells != null && battle.playerActions.boughtSpells.TryGetValue(key, out id))
			{
				BuySpell(id, 1);
			}

			if (battle.playerActions.frames != null)
			{
				PlayerActionsFrame frame;
				if (battle.playerActions.frames.TryGetValue(key, out frame))
				{
					if (frame.spell != null)
					{
						var spell = frame.spell.Value;
						// spellX and spellY must hold values whenever spell does.
						var position = new Vector2i(frame.spellX.Value, frame.spellY.Value);

						// The free spell has its own request; other spells pass their id.
						if (spell == (int)ProjectSettings.SpellType.FreeSpell)
						{
							RequestCastFreeSpell(position);
						}
						else
						{
							RequestCastSpell(spell, position);
						}
					}

					if (frame.unit != null)
					{
						var unit = frame.unit.Value;

						if (!lostTroops.ContainsKey(unit))
						{
							lostTroops.Add(unit, 1);
						}
						else
						{
							lostTroops[unit] += 1;
						}

						// The unit is counted in lostTroops before spawning, as ConsumeUnits does
						// in live play.
						RequestSpawnUnit(frame.unit.Value);
					}
				}
				if (battle.playerActions.frames.TryGetValue(unitClickKey, out frame))
				{
					if (frame.unit != null)
					{
						var clickedUnit = frame.unit.Value;

						// Only the first slot showing that unit id is clicked.
						foreach (var slot in uiBattlePlayer.battleUnits)
						{
							if (slot.GetId() == clickedUnit)
							{
								// have to use string name here because HoldButton/UIButton is still not defined here
								slot.gameObject.SendMessage("OnPress", true);
								slot.gameObject.SendMessage("OnPress", false);
								slot.gameObject.SendMessage("OnClick");
								break;
							}
						}
					}
				}
				if (battle.playerActions.frames.TryGetValue(spellCastKey, out frame))
				{
					if (frame.spell != null)
					{
						var spell_30 = frame.spell.Value;
						if (spell_30 == (int)ProjectSettings.SpellType.FreeSpell)
						{
							var spell_component = uiBattlePlayer.freeSpell.GetComponent<UIBattleFreeSpell>();
							CoroutineHandler.StartCoroutine_Static(MoveFreeSpell(spell_component, frame.spellX.Value, frame.spellY.Value));
						}
						else
						{
							// Every spell button whose id matches gets its own drag animation.
							foreach (var spell_go in uiBattlePlayer.spells)
							{
								var spell_component = spell_go.GetComponent<UIBattleSpell>();
								if (spell_30 != spell_component.id) continue;

								CoroutineHandler.StartCoroutine_Static(MoveSpell(spell_component, frame.spellX.Value, frame.spellY.Value));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replays a drag of a spell button. It sends Started at the button's screen point (from
		/// the UI camera), then one Updated position per frame for 30 frames, then Ended. Each
		/// position is lerped toward the target node's screen point (from the battle camera). The
		/// last Updated lies 29/30 of the way, and Ended reuses it. Camera input is off and the
		/// toggle and marker are shown for the whole drag.
		/// </summary>
		IEnumerator MoveSpell(UIBattleSpell spell, int x, int y)
		{
			var end_grid_node = battleEngine.searchGrid.GetByLogic(new Vector2i(x, y));
			UIBattleCamera playerCamera = FindObjectOfType<UIBattleCamera>();
			UICamera uiCamera = FindObjectOfType<UICamera>();
			Vector2 start_position = uiCamera.cachedCamera.WorldToScreenPoint(spell.transform.position), position = start_position;

			spell.spellMarkerTransform.gameObject.SetActive(true);
			UIBattleCamera.thisStatic.inputEnabled = false;
			spell.toggle.value = true;
			spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Started, position);
			for (var i = 0; i < spellTickCast; i++)
			{
				// The target is projected again each frame, so the drag follows camera movement.
				var end_position = (Vector2)playerCamera.cachedCamera.WorldToScreenPoint(end_grid_node.world_position.ToVector3());
				position = Vector2.Lerp(start_position, end_position, i / (float)spellTickCast);
				spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Updated, position);

				yield return new WaitForEndOfFrame();
			}
			spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Ended, position);

			spell.spellMarkerTransform.gameObject.SetActive(false);
			UIBattleCamera.thisStatic.inputEnabled = true;
			spell.toggle.value = false;
		}

		/// <summary>
		/// Runs the same drag sequence as MoveSpell, for the free spell button.
		/// </summary>
		IEnumerator MoveFreeSpell(UIBattleFreeSpell spell, int x, int y)
		{
			var end_grid_node = battleEngine.searchGrid.GetByLogic(new Vector2i(x, y));
			UIBattleCamera playerCamera = FindObjectOfType<UIBattleCamera>();
			UICamera uiCamera = FindObjectOfType<UICamera>();
			Vector2 start_position = uiCamera.cachedCamera.WorldToScreenPoint(spell.transform.position), position = start_position;

			spell.spellMarkerTransform.gameObject.SetActive(true);
			UIBattleCamera.thisStatic.inputEnabled = false;
			spell.toggle.value = true;
			spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Started, position);
			for (var i = 0; i < spellTickCast; i++)
			{
				var end_position = (Vector2)playerCamera.cachedCamera.WorldToScreenPoint(end_grid_node.world_position.ToVector3());
				position = Vector2.Lerp(start_position, end_position, i / (float)spellTickCast);
				spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Updated, position);

				yield return new WaitForEndOfFrame();
			}
			spell.DragWithSelectedSpell_Public(ContinuousGesturePhase.Ended, position);
			

			spell.spellMarkerTransform.gameObject.SetActive(false);
			UIBattleCamera.thisStatic.inputEnabled = true;
			spell.toggle.value = false;
		}
	}
}
