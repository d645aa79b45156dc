/*
 * Drives the game's guided tutorials as Unity coroutines: scripted battle sequences, town building
 * and hiring walkthroughs, intro videos and the defense-editor lesson. Most steps show a forced
 * tooltip through TooltipSystem, then poll once per frame with WaitForEndOfFrame until a scene
 * object, the user model or the battle engine reaches the wanted state. Town tracks reuse the
 * shared BuildBuildings and HireUnits coroutines through CoroutineHandler.StartCoroutine_Static,
 * and analytics steps go out through DbConversion as stages begin or end. Static fields at the end
 * of the class carry state between coroutines that run side by side, and between them and UI code
 * outside the class, such as the spell target cell, the marked defense cell or wave and the
 * requested unit id. Most methods read scene singletons such as CuteTowers.thisStatic or
 * PlayerTownStructure.thisStatic directly, so they assume the matching scene is loaded unless they
 * first wait for it.
 */
using DevToDev;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using entity_components = battle.Components;
using entity_systems = battle.Systems;
using battle;
using defense_models = models.user.defense;
using content = models.content;
using models.user;
using models.user.building;
using models.content.building;


/// <summary>
/// Holds only static members, so its fields keep their values for the life of the app domain; a
/// flag left set by one tutorial run is still set when the next coroutine reads it.
/// </summary>
static public class TutorialActions
{
	// GENERIC

	static public void RemoveClickProxies()
	{
		// FindObjectsOfType returns only active, loaded objects, so proxies on inactive objects
		// survive this call. Each match loses its whole GameObject, not just the component, which
		// also takes any children with it.
		var target_proxies = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
		if (target_proxies != null)
		foreach (var proxy in target_proxies)
		{
			GameObject.Destroy(proxy.gameObject);
		}
	}

	/// <summary>
	/// Only one camera is switched per call: the battle camera wins whenever its singleton exists,
	/// and the town camera is reached only when no battle camera is alive. With neither present the
	/// call does nothing.
	/// </summary>
	static public void SetCamerasInputMode(bool value)
	{
		// set battle camera input
		if (null != UIBattleCamera.thisStatic)
		{
			UIBattleCamera.thisStatic.inputEnabled = value;
		}
		else
		// set town camera input
		if (null != UITownCamera.thisStatic)
		{
			UITownCamera.thisStatic.inputEnabled = value;
		}
	}

	/// <summary>
	/// Collects entities that carry both a tower marker and a team component with a matching
	/// number. Elsewhere in this class team 0 is treated as the player's side and team 1 as the
	/// opponent's.
	/// </summary>
	static public List<battle.EntityEngine.Entity> GetTowersOfTeam(int team_number)
	{
		var towers = new List<battle.EntityEngine.Entity>();
		// The null checks down the chain make a call made before the battle engine exists return
		// an empty list instead of throwing, so callers can poll it every frame.
		if (null != CuteTowers.thisStatic && CuteTowers.thisStatic.battleEngine != null && CuteTowers.thisStatic.battleEngine.engine != null && null != CuteTowers.thisStatic.battleEngine.engine.entities)
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			// skip nexus or gates
			var component_tower_marker = entity.GetComponent<entity_components.ComponentTowerMarker>();
			if (null == component_tower_marker) continue;
			// filter by team number
			var component_team = entity.GetComponent<entity_components.ComponentTeam>();
			if (null == component_team) continue;
			// Entities without a team component are dropped as well, so a tower marker alone is
			// not enough to be listed.
			if (team_number != component_team.number) continue;
			// it is a tower of our team
			towers.Add(entity);
		}
		return towers;
	}

	/// <summary>
	/// A unit here is any entity with a matching team that carries neither a tower nor a nexus
	/// marker; health is not checked, so units already at zero health can still be returned.
	/// </summary>
	static public List<battle.EntityEngine.Entity> GetUnitsOfTeam(int team_number)
	{
		var entities = new List<battle.EntityEngine.Entity>();
		if (null != CuteTowers.thisStatic && CuteTowers.thisStatic.battleEngine != null && CuteTowers.thisStatic.battleEngine.engine != null && null != CuteTowers.thisStatic.battleEngine.engine.entities)
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			// skip towers
			var tower_marker = entity.GetComponent<entity_components.ComponentTowerMarker>();
			if (null != tower_marker) continue;
			// skip nexus
			var nexus_marker = entity.GetComponent<entity_components.ComponentNexusMarker>();
			if (null != nexus_marker) continue;
			// filter by team number
			var component_team = entity.GetComponent<entity_components.ComponentTeam>();
			if (null == component_team) continue;
			if (team_number != component_team.number) continue;
			// it is a unit of our team
			entities.Add(entity);
		}
		return entities;
	}

	static public IEnumerator TrackAnyUnitIsAlive(List<battle.EntityEngine.Entity> entities)
	{
		// Health components are gathered once, so units spawned after the call are never watched;
		// the list is a snapshot of the entities passed in.
		var entities_health = new List<battle.Components.ComponentHealth>();
		for (int i = 0; i < entities.Count; i++)
		{
			var entity_health = entities[i].GetComponent<battle.Components.ComponentHealth>();
			entities_health.Add(entity_health);
		}

		bool alive = true;
		while (alive)
		{
			// alive is rebuilt each frame as an OR over all snapshots: with healths {30, 0} it
			// stays true, with {0, 0} it turns false and the coroutine ends after that frame's
			// yield. An empty list ends it after a single frame.
			alive = false;
			foreach (var health in entities_health)
			{
				alive = alive || 0 < health.Current;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Ends as soon as any one of the watched units reaches zero health, which the battle scripts
	/// use to wait for the first loss on a side.
	/// </summary>
	static public IEnumerator TrackAllUnitsAreAlive(List<battle.EntityEngine.Entity> entities)
	{
		var entities_health = new List<battle.Components.ComponentHealth>();
		for (int i = 0; i < entities.Count; i++)
		{
			var entity_health = entities[i].GetComponent<battle.Components.ComponentHealth>();
			entities_health.Add(entity_health);
		}

		bool alive = true;
		while (alive)
		{
			foreach (var health in entities_health)
			{
				// alive is never set back to true, so one unit at or below zero is enough: with
				// healths {30, 0} the AND gives false and the loop exits after the current yield
				// even though the other unit is still fighting.
				alive = alive && 0 < health.Current;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Offers several tooltip targets at once and finishes when the player completes any one of
	/// them, keeping game time paused for the whole wait.
	/// </summary>
	static public IEnumerator WaitClickOneTarget(Tutorial.TooltipType[] types)
	{
		TimeManager.Pause();
		var tooltip = TooltipSystem.thisStatic.tooltip;
		// Every type is shown first and only then passed to RemoveTooltip, so all targets are on
		// screen together before the poll below starts asking WasTooltipShown about each of them.
		foreach (var type in types)
		{
			tooltip.ShowForced(type, ignore_finish: true);
		}
		foreach (var type in types)
		{
			TooltipSystem.RemoveTooltip(type);
		}

		bool clicked = false;
		while (!clicked)
		{
			foreach (var type in types)
			{
				if (TooltipSystem.WasTooltipShown(type))
				{
					// The first type reported ends the wait; RemoveClickProxies then tears down
					// the proxies of the choices not taken so they stop catching input.
					clicked = true;
					TutorialActions.RemoveClickProxies();
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		// Time is unpaused only once the tooltip window itself has closed, not at the moment the
		// choice was registered.
		while (tooltip.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}
		TimeManager.Unpause();
	}

	/// <summary>
	/// Walks the player through the town square's hire window until the three unit ids reach the
	/// amounts in counts or the castle's unit limit is hit, then waits for the training queue to
	/// empty. ids, counts and targets are read at indexes 0 to 2, so each needs at least three
	/// entries. A conversion step of 0 is treated as none and not sent.
	/// </summary>
	static public IEnumerator HireUnits(
		Tutorial.TooltipType square,
		int[] ids,
		int[] counts,
		Tutorial.TooltipType[] targets,
		DbConversionStep square_conversion_step,
		DbConversionStep[] conversion_steps,
		DbConversionStep finish_conversion_step
	)
	{
		// Example: counts {5, 5, 0} give requested_count 10.
		int requested_count = 0;
		foreach (var count in counts) requested_count += count;

		var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
		var castleBuildingModel = content.building.BuildingModel.GetById(1);
		// Building grades are 1-based while the grades list is 0-based, so a castle at grade 2
		// reads grades[1]; that grade's total unit allowance caps how many units the tutorial asks
		// for.
		var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
		int castle_units_limit = castleBuildingGrade.unitQueueTotalUnits.Value;

		int hired_size = UserModel.Instance.GetHiredUnitsCount();
		// Nothing to teach when the player already has at least the requested number hired, or the
		// castle is already full; the window is then never opened.
		if (requested_count <= hired_size || castle_units_limit <= hired_size) yield break;

		var player_town = PlayerTownStructure.thisStatic;

		// An empty queue gets a tooltip pointing at the square so the player opens it; with units
		// already queued the window is opened directly.
		if (0 == player_town.GetQueueSize())
			TooltipSystem.thisStatic.tooltip.ShowForced(square, ignore_finish: true);
		else player_town.townSquareWindow.Show();

		while (!player_town.townSquareWindow.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}
		// The square step goes out only after the window is really active.
		if (0 != square_conversion_step) DbConversion.Send(square_conversion_step);

		var warriorsBuildingModel = BuildingModel.GetById(7);
		var archersBuildingModel = BuildingModel.GetById(8);
		var magesBuildingModel = BuildingModel.GetById(9);

		// Unlocked units are taken from buildings 7, 8 and 9 up to each building's highest grade
		// and concatenated in that order.
		var warriors = warriorsBuildingModel.GetUnlockedUnitsUpToGrade(warriorsBuildingModel.grades.Count);
		var archers = archersBuildingModel.GetUnlockedUnitsUpToGrade(archersBuildingModel.grades.Count);
		var mages = magesBuildingModel.GetUnlockedUnitsUpToGrade(magesBuildingModel.grades.Count);

		var units = new int[warriors.Length + archers.Length + mages.Length];
		warriors.CopyTo(units, 0);
		archers.CopyTo(units, warriors.Length);
		mages.CopyTo(units, warriors.Length + archers.Length);
		// OrderBy is stable, so units of equal tier keep their building order. Each requested
		// unit's index in this sorted list becomes part of its tooltip target below.
		units = units.OrderBy(x => content.UnitModel.GetById(x).Tier).ToArray();

		// An id that is not found leaves its entry at 0, so its formatted target uses index 00.
		var entries = new int[3];
		for (int i = 0; i < units.Length; i++) if (units[i] == ids[0])
		{
			entries[0] = i;
			break;
		}
		for (int i = 0; i < units.Length; i++) if (units[i] == ids[1])
		{
			entries[1] = i;
			break;
		}
		for (int i = 0; i < units.Length; i++) if (units[i] == ids[2])
		{
			entries[2] = i;
			break;
		}

		var warrior_tooltip = Tutorial.tooltipDict[targets[0]];
		// The index is written with two digits, so index 4 becomes "04", and together with the
		// unit id it fills the tooltip's pointObjectFormat to form the name of the object the
		// tooltip points at.
		warrior_tooltip.pointObject = string.Format(warrior_tooltip.pointObjectFormat, entries[0].ToString("d2"), ids[0]);
		var archer_tooltip = Tutorial.tooltipDict[targets[1]];
		archer_tooltip.pointObject = string.Format(archer_tooltip.pointObjectFormat, entries[1].ToString("d2"), ids[1]);
		var mage_tooltip = Tutorial.tooltipDict[targets[2]];
		mage_tooltip.pointObject = string.Format(mage_tooltip.pointObjectFormat, entries[2].ToString("d2"), ids[2]);

		// Maps unit id to the hidden click proxy created for it; each pass makes only the proxy of
		// the highest-tier unfinished unit visible.
		var unitProxies = new Dictionary<int, TargetProxy>();
		while (true)
		{
			// Each pass starts from a fresh snapshot of hired plus queued amounts per id; the same
			// snapshot arrays are what the wait at the bottom compares against.
			int total_count = 0;
			var current_hired_counts = new int[ids.Length];
			var current_queue_counts = new int[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				var slot = UserModel.Instance.GetUnitById(ids[i]);
				current_hired_counts[i] = slot.count;
				current_queue_counts[i] = player_town.GetQueueSizeForId(ids[i]);
				total_count += current_hired_counts[i];
				total_count += current_queue_counts[i];
			}
			bool finishedHire = true;
			// Example: with requested_count 10, castle_units_limit 8 and 8 units hired or queued,
			// the else branch runs and the hire counts as finished even if one id is short of its
			// own target.
			if (total_count < requested_count && total_count < castle_units_limit)
			{
				for (int i = 0; i < ids.Length; i++)
				{
					// An id still below its own target keeps the hire going and gets a proxy; an
					// id that met its target has its pressed state cleared and its proxy
					// destroyed.
					if (current_queue_counts[i] + current_hired_counts[i] < counts[i])
					{
						// Не закончили найм этого юнита
						finishedHire = false;
						if (false == unitProxies.ContainsKey(ids[i]))
						{
							var proxy = TooltipSystem.thisStatic.tooltip.ShowForced(targets[i], ignore_finish: true).proxy;
							// New proxies start at zero scale so they stay invisible until picked
							// as the current target below.
							proxy.gameObject.transform.localScale = Vector3.zero;
							unitProxies.Add(ids[i], proxy);
						}
					}
					else
					{
						player_town.townSquareWindow.ClearPressed(ids[i]);
						if (unitProxies.ContainsKey(ids[i]))
						{
							GameObject.Destroy(unitProxies[ids[i]].gameObject);
							unitProxies.Remove(ids[i]);
						}
					}
				}
				if (0 < unitProxies.Count)
				{
					// Picks the proxied unit with the highest tier, keeping the first one met on
					// ties because the comparison is strict. Example: tiers {1, 3, 3} select the
					// first unit of tier 3.
					int topID = 0;
					int topTier = 0;
					foreach (var item in unitProxies)
					{
						int tier = content.UnitModel.GetById(item.Key).Tier;
						if (topTier < tier)
						{
							topTier = tier;
							topID = item.Key;
						}
					}
					// Only the chosen proxy is scaled back to full size, and the window scrolls to
					// that unit so its button is in view.
					unitProxies[topID].gameObject.transform.localScale = Vector3.one;
					player_town.townSquareWindow.CenterScrollOnUnit(topID);
				}
			}
			else
			{
				// The total reached the request or the castle limit: every pressed state and proxy
				// is cleared and finishedHire stays true.
				for (int i = 0; i < ids.Length; i++)
				{
					player_town.townSquareWindow.ClearPressed(ids[i]);
					if (unitProxies.ContainsKey(ids[i]))
					{
						GameObject.Destroy(unitProxies[ids[i]].gameObject);
						unitProxies.Remove(ids[i]);
					}
				}
			}

			// finishedHire is true either from the else branch above or because every id met its
			// own count.
			if (finishedHire)
			{
				// With units still queued, the player must press the finish button; its tooltip is
				// shown only once the window reports the button, and the step ends when the queue
				// is empty.
				if (0 < player_town.GetQueueSize())
				{
					RemoveClickProxies();
					unitProxies.Clear();
					while (!player_town.townSquareWindow.IsFinishButtonShown)
					{
						yield return new WaitForEndOfFrame();
					}
					TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_wait_click_finish_hire, ignore_finish: true);
					while (0 < player_town.GetQueueSize())
					{
						yield return new WaitForEndOfFrame();
					}
					TooltipSystem.SaveTooltip(Tutorial.TooltipType.town_wait_click_finish_hire);
				}
				break;
			}

			// Waits for a frame in which some id's hired plus queued total rises above the
			// snapshot. A unit moving from the queue to hired leaves that sum unchanged, so
			// training progress alone does not restart the pass; only a new hire does.
			bool queueChange = false;
			while (!queueChange)
			{
				yield return new WaitForEndOfFrame();

				for (int i = 0; i < ids.Length; i++)
				{
					var slot = UserModel.Instance.GetUnitById(ids[i]);
					int current_queue_count = player_town.GetQueueSizeForId(ids[i]);
					if (current_queue_counts[i] + current_hired_counts[i] < current_queue_count + slot.count)
					{
						queueChange = true;
						break;
					}
				}
			}
		}

		// Sent after the loop, including when the hire ended because the castle limit was reached.
		if (0 != finish_conversion_step) DbConversion.Send(finish_conversion_step);

		// Old-player runs also run UnitTrainFinishCommand; its callback refreshes the square and
		// the resource display once the command reports back.
		if (PlayerTownStructure.IsOldPlayerTutorial)
		{
			var finishCommand = new UnitTrainFinishCommand();
			finishCommand.Run(null, result =>
			{
				PlayerTownStructure.thisStatic.townSquare.Refresh();
				PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
			});
		}

		// Cleanup happens before the windows panel closes, and the coroutine returns only after
		// the square window is inactive, so callers can show their next tooltip on a clear screen.
		TooltipSystem.thisStatic.tooltip.Finish();
		RemoveClickProxies();
		unitProxies.Clear();
		var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (player_town.townSquareWindow.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Guides the player through selecting, upgrading and finishing each building in ids until it
	/// passes the matching entry of grades. conversion_types must hold four rows, one per stage
	/// (select, open menu, build, finish), each at least as long as ids; only the other arrays are
	/// length-checked.
	/// </summary>
	static public IEnumerator BuildBuildings(
		int[] ids,
		int[] grades,
		Tutorial.TooltipType[] select_types,
		Tutorial.TooltipType[] build_menu_types,
		Tutorial.TooltipType[] build_types,
		Tutorial.TooltipType[] finish_types,
		DbConversionStep[][] conversion_types
	)
	{
		// A length mismatch logs an error and ends the coroutine before any tooltip is shown.
		if (ids.Length != grades.Length)
		{
			Debug.LogError("wrong length of arrays");
			yield break;
		}
		if (ids.Length != select_types.Length)
		{
			Debug.LogError("wrong length of arrays");
			yield break;
		}
		if (ids.Length != build_menu_types.Length)
		{
			Debug.LogError("wrong length of arrays");
			yield break;
		}
		if (ids.Length != build_types.Length)
		{
			Debug.LogError("wrong length of arrays");
			yield break;
		}
		if (ids.Length != finish_types.Length)
		{
			Debug.LogError("wrong length of arrays");
			yield break;
		}

		for (int i = 0; i < ids.Length; i++)
		{
			int id = ids[i];
			UITownMapBuildingStructure building = UITownMapBuildingStructure.buildings[id];
			// The camera moves to the position stored for the target grade at far zoom before the
			// grade check, so even a building that is skipped gets a camera move.
			UITownCamera.thisStatic.Focus(0.3f, building.gradeCameraPositions[grades[i]], UITownCamera.thisStatic.CalculateFarZoom());
			var slot = UserModel.Instance.GetBuildingWithId(id);

			// Example: grades {0, 0} build a building still at grade 0, while one already at grade
			// 1 or higher is skipped.
			if (slot.grade > grades[i]) continue;

			DbConversion.Send(conversion_types[0][i]);
			RemoveClickProxies();
			TooltipSystem.thisStatic.tooltip.ShowForced(select_types[i], ignore_finish: true);
			// Waits until the building menu's button grid is active, which is how this step
			// detects the player tapping the building.
			while (!PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf)
			{
				yield return new WaitForEndOfFrame();
			}
			// The grade is read again after the tap in case it changed while waiting; a passed
			// target closes the menu through UnselectBuilding plus an OnClick message and moves
			// on.
			if (slot.grade > grades[i])
			{
				RemoveClickProxies();
				PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
				building.SendMessage("OnClick");
				continue;
			}

			// The three stages below are each skipped once the slot reports an upgrade already
			// running, so a building the player started earlier jumps straight to the finish
			// stage.
			if (!slot.IsAnyUpgradeActive)
			{
				DbConversion.Send(conversion_types[1][i]);
				RemoveClickProxies();
				// The upgrade button is forced active so the tooltip has a visible target.
				PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.SetActive(true);
				TooltipSystem.thisStatic.tooltip.ShowForced(build_menu_types[i], ignore_finish: true);
				while (!PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			if (!slot.IsAnyUpgradeActive)
			{
				DbConversion.Send(conversion_types[2][i]);
				RemoveClickProxies();
				TooltipSystem.thisStatic.tooltip.ShowForced(build_types[i], ignore_finish: true);
				// Ends once the slot shows an active upgrade, that is, once the player confirmed
				// the build.
				while (!slot.IsAnyUpgradeActive)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			// This stage switches camera input off, and nothing in this method switches it back
			// on.
			if (slot.IsAnyUpgradeActive)
			{
				DbConversion.Send(conversion_types[3][i]);
				RemoveClickProxies();
				PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.SetActive(true);
				TooltipSystem.thisStatic.tooltip.ShowForced(finish_types[i], ignore_finish: true);
				SetCamerasInputMode(false);
				// Waits until the slot no longer reports an active upgrade, which the finish
				// tooltip asks the player to bring about.
				while (slot.IsAnyUpgradeActive)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			// The building is left deselected and sent OnClick before the next id is handled.
			RemoveClickProxies();
			PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
			building.SendMessage("OnClick");
		}
		// Returns only once the button grid is hidden again.
		while (PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Finds the nexus of team 1 and sends one analytics event the first frame its health is below
	/// max; with no such nexus it ends at once.
	/// </summary>
	static public IEnumerator Track_EnemyNexusIsAttacked()
	{
		battle.EntityEngine.Entity nexus = null;
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			var nexusMarker = entity.GetComponent<battle.Components.ComponentNexusMarker>();
			if (null == nexusMarker) continue;
			var team = entity.GetComponent<battle.Components.ComponentTeam>();
			if (null == team || 1 != team.number) continue;
			nexus = entity;
			break;
		}
		if (null == nexus) yield break;

		var health = nexus.GetComponent<battle.Components.ComponentHealth>();
		while (health.max == health.Current)
		{
			yield return new WaitForEndOfFrame();
		}
		DbConversion.Send_Gates_Hit();
	}

	/// <summary>
	/// Runs for the whole battle: whenever the team 0 nexus loses health and enough energy is
	/// banked, it pauses the game and points arrows at the unit slots that counter the front-most
	/// enemy, then waits for a unit request.
	/// </summary>
	static public IEnumerator Track_PlayerNexusIsAttacked()
	{
		battle.EntityEngine.Entity nexus = null;
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			var nexusMarker = entity.GetComponent<battle.Components.ComponentNexusMarker>();
			if (null == nexusMarker) continue;
			var team = entity.GetComponent<battle.Components.ComponentTeam>();
			if (null == team || 0 != team.number) continue;
			nexus = entity;
			break;
		}
		if (null == nexus) yield break;

		var health = nexus.GetComponent<battle.Components.ComponentHealth>();
		// previous_health moves only when a drop is seen, so each new hit is measured against the
		// health after the last one reacted to.
		int previous_health = health.Current;
		var player = CuteTowers.thisStatic.systemPlayer;
		var tooltip = TooltipSystem.thisStatic.tooltip;

		var unit_slots = new UIBattleUnit[3];
		// The three slot objects are located by name and must exist when the coroutine starts.
		unit_slots[0] = GameObject.Find("Unit slot 1").GetComponent<UIBattleUnit>();
		unit_slots[1] = GameObject.Find("Unit slot 2").GetComponent<UIBattleUnit>();
		unit_slots[2] = GameObject.Find("Unit slot 3").GetComponent<UIBattleUnit>();

		while (null != health)
		{
			// While another coroutine has cleared can_show_spawn_tips, damage is neither checked
			// nor recorded.
			if (!can_show_spawn_tips)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}
			if (health.Current < previous_health)
			{
				previous_health = health.Current;
				// The same 5-energy threshold gates the scripted spawn rounds elsewhere in this
				// class.
				if (5 <= player.energy_int)
				{
					// Setting nexus_is_attacked_tip makes Track_EnoughMoraleForSpawn stand down
					// while this prompt is active.
					can_show_spawn_tips = false;
					nexus_is_attacked_tip = true;

					if (tooltip.gameObject.activeSelf)
					{
						yield return new WaitForEndOfFrame();
						continue;
					}

					// The front-most enemy is the one with the smallest x, searched from the far
					// corner of the grid; an enemy at exactly that far x is never picked because
					// the comparison is strict.
					var enemy_units = TutorialActions.GetUnitsOfTeam(1);
					var search_grid = CuteTowers.thisStatic.battleEngine.searchGrid;
					var front = new battle.Common.Vector2i(search_grid.size.x - 1, search_grid.size.y - 1);
					entity_components.ComponentAiModel ai_model = null;
					foreach (var enemy in enemy_units)
					{
						var transform = enemy.GetComponent<entity_components.ComponentTransform>();
						if (front.x > transform.Position.x)
						{
							front = transform.Position;
							ai_model = enemy.GetComponent<entity_components.ComponentAiModel>();
						}
					}
					// No enemy units means no matchup to suggest; the loop goes straight back to
					// checking health.
					if (null == ai_model) continue;
					var ai_type = content.UnitModel.idToType[ai_model.stats.unitId];

					DbShowMeHow.RemoveArrows();
					UISprite arrow1 = null;
					UISprite arrow2 = null;
					UISprite arrow3 = null;

					// Slot 1 is suggested against warriors and archers, slot 2 against mages and
					// archers, slot 3 against warriors and mages, and each only when the slot
					// holds a positive id with at least one unit left.
					if (0 < unit_slots[0].GetId())
						if (ai_type == content.UnitType.Warrior || ai_type == content.UnitType.Archer)
							if (0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[0].GetId()].count)
								arrow1 = DbShowMeHow.PointAt(unit_slots[0].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);

					if (0 < unit_slots[1].GetId())
						if (ai_type == content.UnitType.Mage || ai_type == content.UnitType.Archer)
							if (0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[1].GetId()].count)
								arrow2 = DbShowMeHow.PointAt(unit_slots[1].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);

					if (0 < unit_slots[2].GetId())
						if (ai_type == content.UnitType.Warrior || ai_type == content.UnitType.Mage)
							if (0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[2].GetId()].count)
								arrow3 = DbShowMeHow.PointAt(unit_slots[2].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);

					// Nothing to point at: wait a frame and retry without pausing.
					if (null == arrow1 && null == arrow2 && null == arrow3)
					{
						yield return new WaitForEndOfFrame();
						continue;
					}

					// Game time, battle camera input and the top buttons are frozen together here
					// and released together below.
					TimeManager.Pause();
					UIBattleCamera.thisStatic.inputEnabled = false;
					CuteTowers.thisStatic.uiBattlePlayer.LockTopButtons();

					MoveCamera_OurBase();
					// The loop ends once requestedUnitId becomes zero or more; this class only
					// ever resets it to -1.
					requestedUnitId = -1;
					while (requestedUnitId < 0)
					{
						// Another tooltip taking the screen cancels the prompt: the arrows vanish
						// at once, time resumes, the spawn flags are restored, and this coroutine
						// then holds for 10 seconds.
						if (tooltip.gameObject.activeSelf)
						{
							if (null != arrow1)
							DbShowMeHow.TweenFade(arrow1.cachedGameObject, 0.0f, 0.0f);
							if (null != arrow2)
							DbShowMeHow.TweenFade(arrow2.cachedGameObject, 0.0f, 0.0f);
							if (null != arrow3)
							DbShowMeHow.TweenFade(arrow3.cachedGameObject, 0.0f, 0.0f);
							TimeManager.Unpause();
							can_show_spawn_tips = true;
							nexus_is_attacked_tip = false;
							yield return new WaitForSeconds(10.0f);
							break;
						}

						yield return new WaitForEndOfFrame();
					}
					// After a cancellation only the top buttons are unlocked here.
					if (tooltip.gameObject.activeSelf)
					{
						CuteTowers.thisStatic.uiBattlePlayer.UnlockTopButtons();
						continue;
					}
					// A unit was requested: the arrows fade over 0.5, everything frozen above is
					// released, and a 10-second cool-down follows.
					if (null != arrow1)
					DbShowMeHow.TweenFade(arrow1.cachedGameObject, 0.5f, 0.0f);
					if (null != arrow2)
					DbShowMeHow.TweenFade(arrow2.cachedGameObject, 0.5f, 0.0f);
					if (null != arrow3)
					DbShowMeHow.TweenFade(arrow3.cachedGameObject, 0.5f, 0.0f);
					TimeManager.Unpause();
					UIBattleCamera.thisStatic.inputEnabled = true;
					CuteTowers.thisStatic.uiBattlePlayer.UnlockTopButtons();
					can_show_spawn_tips = true;
					nexus_is_attacked_tip = false;
					yield return new WaitForSeconds(10.0f);
				}
				else
				{
					// Not enough energy yet: sleeps for the share of the timer needed to reach 5.
					// Example: energyTimerDuration 60 and energy 2 give 60 * 3 / 30 = 6 seconds.
					yield return new WaitForSeconds(player.energyTimerDuration * (5 - player.energy_int) / 30.0f);
				}
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Points at every stocked unit slot whenever the player holds at least 10 energy and no other
	/// tooltip or nexus prompt is active, then waits for a unit request.
	/// </summary>
	static public IEnumerator Track_EnoughMoraleForSpawn()
	{
		var tooltip = TooltipSystem.thisStatic.tooltip;

		var unit_slots = new UIBattleUnit[3];
		unit_slots[0] = GameObject.Find("Unit slot 1").GetComponent<UIBattleUnit>();
		unit_slots[1] = GameObject.Find("Unit slot 2").GetComponent<UIBattleUnit>();
		unit_slots[2] = GameObject.Find("Unit slot 3").GetComponent<UIBattleUnit>();

		var player = CuteTowers.thisStatic.systemPlayer;

		while (null != player)
		{
			// Yields to Track_PlayerNexusIsAttacked, which sets nexus_is_attacked_tip while its
			// own prompt is up.
			if (!can_show_spawn_tips || nexus_is_attacked_tip)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}
			if (10 <= player.energy_int)
			{
				if (tooltip.gameObject.activeSelf)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				DbShowMeHow.RemoveArrows();
				UISprite arrow1 = null;
				UISprite arrow2 = null;
				UISprite arrow3 = null;

				if (0 < unit_slots[0].GetId() && 0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[0].GetId()].count)
				arrow1 = DbShowMeHow.PointAt(unit_slots[0].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);
				if (0 < unit_slots[1].GetId() && 0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[1].GetId()].count)
				arrow2 = DbShowMeHow.PointAt(unit_slots[1].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);
				if (0 < unit_slots[2].GetId() && 0 < CuteTowers.thisStatic.systemPlayer.unitSlots[unit_slots[2].GetId()].count)
				arrow3 = DbShowMeHow.PointAt(unit_slots[2].gameObject, Tutorial.TooltipArrowDirection.down, autoDestroy: false);
				// When no slot has units left the coroutine ends for good rather than retrying.
				if (null == arrow1 && null == arrow2 && null == arrow3) yield break;

				// Same wait as the nexus prompt: it ends when requestedUnitId is no longer
				// negative.
				requestedUnitId = -1;
				while (requestedUnitId < 0)
				{
					// A tooltip or a nexus prompt appearing hides the arrows at once and holds 10
					// seconds before leaving the wait loop.
					if (tooltip.gameObject.activeSelf || nexus_is_attacked_tip)
					{
						if (null != arrow1)
						DbShowMeHow.TweenFade(arrow1.cachedGameObject, 0.0f, 0.0f);
						if (null != arrow2)
						DbShowMeHow.TweenFade(arrow2.cachedGameObject, 0.0f, 0.0f);
						if (null != arrow3)
						DbShowMeHow.TweenFade(arrow3.cachedGameObject, 0.0f, 0.0f);
						yield return new WaitForSeconds(10.0f);
						break;
					}

					yield return new WaitForEndOfFrame();
				}

				// If a tooltip is still up, the next pass starts without fading the arrows, which
				// were already hidden.
				if (tooltip.gameObject.activeSelf)
				{
					continue;
				}
				if (null != arrow1)
				DbShowMeHow.TweenFade(arrow1.cachedGameObject, 0.5f, 0.0f);
				if (null != arrow2)
				DbShowMeHow.TweenFade(arrow2.cachedGameObject, 0.5f, 0.0f);
				if (null != arrow3)
				DbShowMeHow.TweenFade(arrow3.cachedGameObject, 0.5f, 0.0f);
				// After a request the arrows fade over 0.5 and the prompt stays quiet for 10
				// seconds.
				yield return new WaitForSeconds(10.0f);
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Keeps the spawn-more-troops hint and the unit slot animations running while energy is high;
	/// it starts only once the battle singleton and its player system exist.
	/// </summary>
	static public IEnumerator Track_EnoughMorale()
	{
		while (null == CuteTowers.thisStatic || CuteTowers.thisStatic.systemPlayer == null)
		{
			yield return new WaitForEndOfFrame();
		}

		// The hint's alpha loops between 0.65 and 1 over 1.4; the 0 to 1 to 0 curve makes each
		// loop rise and fall back so it pulses rather than snapping. Time scale is honoured, so a
		// pause freezes it.
		var tween_alpha = TweenAlpha.Begin(CuteTowers.thisStatic.uiBattlePlayer.spawnMoreTroops.cachedGameObject, 1.4f, 1.0f);
		tween_alpha.from = 0.65f;
		tween_alpha.ignoreTimeScale = false;
		tween_alpha.style = UITweener.Style.Loop;
		tween_alpha.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.5f, 1.0f),
			new Keyframe(1.0f, 0.0f)
		);

		var cutetowers = CuteTowers.thisStatic;
		var player = cutetowers.systemPlayer;
		while (cutetowers != null && player != null)
		{
			// Integer arithmetic: an energyCap of 20 gives 20 * 3 / 4 = 15, and a cap of 10 gives
			// 7.
			if (player.energy_int >= player.energyCap * 3 / 4)
			{
				bool atLeastOneUnit = false;
				foreach (var unit in UIBattlePlayer.thisStatic.battleUnits)
				{
					// Slots flagged StopAnimation neither animate nor count toward showing the
					// hint.
					if (unit.StopAnimation) continue;
					atLeastOneUnit = true;
					foreach (var unit_animation in unit.animations)
					{
						// Only disabled animations are restarted, so ones already playing are not
						// snapped back to their first frame.
						if (!unit_animation.enabled)
						{
							unit_animation.ResetToBeginning();
							unit_animation.enabled = true;
						}
					}
				}
				if (atLeastOneUnit)
					cutetowers.uiBattlePlayer.spawnMoreTroops.cachedGameObject.SetActive(true);
				else
					cutetowers.uiBattlePlayer.spawnMoreTroops.cachedGameObject.SetActive(false);

				// Re-checks every 4 seconds while energy stays high, and leaves the loop if the
				// battle object is gone or inactive.
				yield return new WaitForSeconds(4.0f);
				if (null == cutetowers || !cutetowers.gameObject.activeInHierarchy) break;
			}
			else
			{
				// Below the threshold the hint is hidden every frame.
				cutetowers.uiBattlePlayer.spawnMoreTroops.cachedGameObject.SetActive(false);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	// Camera control

	static public Pf.Node MoveCamera_To(battle.Common.Vector2i front)
	{
		// Only the camera target's x follows the grid node; y and z keep their current values and
		// ClampTarget keeps the result inside the camera's bounds. The node is returned so callers
		// can use its position.
		var searchGrid = CuteTowers.thisStatic.battleEngine.searchGrid;
		var targetNode = searchGrid.GetByLogic(front);
		UIBattleCamera.thisStatic.target_position.x = targetNode.world_position.x;
		UIBattleCamera.thisStatic.ClampTarget();
		return targetNode;
	}

	/// <summary>
	/// Moves the camera to the rear-most entity of a team, skipping only nexus entities, so towers
	/// count too. Team 0's rear is its smallest x, any other team's is its largest x; with no
	/// matching entity the start value is used, the grid's far corner for team 0 and cell (0, 0)
	/// otherwise.
	/// </summary>
	static public Pf.Node MoveCamera_RearguardOfTeam(int team_numer)
	{
		battle.Common.Vector2i front;
		if (0 == team_numer)
		{
			var searchGrid = CuteTowers.thisStatic.battleEngine.searchGrid;
			front = new battle.Common.Vector2i(searchGrid.size.x - 1, searchGrid.size.y - 1);
			foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
			{
				// skip nexus
				var nexus_marker = entity.GetComponent<entity_components.ComponentNexusMarker>();
				if (null != nexus_marker) continue;
				// filter by team number
				var component_team = entity.GetComponent<entity_components.ComponentTeam>();
				if (null == component_team) continue;
				if (team_numer != component_team.number) continue;
				var transform = entity.GetComponent<entity_components.ComponentTransform>();
				if (front.x > transform.Position.x) front = transform.Position;
			}
		}
		else
		{
			front = new battle.Common.Vector2i(0, 0);
			foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
			{
				// skip nexus
				var nexus_marker = entity.GetComponent<entity_components.ComponentNexusMarker>();
				if (null != nexus_marker) continue;
				// filter by team number
				var component_team = entity.GetComponent<entity_components.ComponentTeam>();
				if (null == component_team) continue;
				if (team_numer != component_team.number) continue;
				var transform = entity.GetComponent<entity_components.ComponentTransform>();
				if (front.x < transform.Position.x) front = transform.Position;
			}
		}
		return MoveCamera_To(front);
	}

	/// <summary>
	/// Mirror of MoveCamera_RearguardOfTeam: team 0's vanguard is its largest x, any other team's
	/// is its smallest x, again skipping only nexus entities.
	/// </summary>
	static public Pf.Node MoveCamera_VanguardOfTeam(int team_numer)
	{
		battle.Common.Vector2i front;
		if (0 == team_numer)
		{
			front = new battle.Common.Vector2i(0, 0);
			foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
			{
				// skip nexus
				var nexus_marker = entity.GetComponent<entity_components.ComponentNexusMarker>();
				if (null != nexus_marker) continue;
				// filter by team number
				var component_team = entity.GetComponent<entity_components.ComponentTeam>();
				if (null == component_team) continue;
				if (team_numer != component_team.number) continue;
				var transform = entity.GetComponent<entity_components.ComponentTransform>();
				if (front.x < transform.Position.x) front = transform.Position;
			}
		}
		else
		{
			var searchGrid = CuteTowers.thisStatic.battleEngine.searchGrid;
			front = new battle.Common.Vector2i(searchGrid.size.x - 1, searchGrid.size.y - 1);
			foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
			{
				// skip nexus
				var nexus_marker = entity.GetComponent<entity_components.ComponentNexusMarker>();
				if (null != nexus_marker) continue;
				// filter by team number
				var component_team = entity.GetComponent<entity_components.ComponentTeam>();
				if (null == component_team) continue;
				if (team_numer != component_team.number) continue;
				var transform = entity.GetComponent<entity_components.ComponentTransform>();
				if (front.x > transform.Position.x) front = transform.Position;
			}
		}
		return MoveCamera_To(front);
	}

	/// <summary>
	/// Sets a fixed close-up pose for position and both rotations, without clamping.
	/// </summary>
	static public void MoveCamera_OurBaseClose()
	{
		UIBattleCamera.thisStatic.target_position = new Vector3(15.0f, 13.0f, 1.0f);
		UIBattleCamera.thisStatic.target_rotation = Quaternion.Euler(60.0f, 0.0f, 0.0f);
		UIBattleCamera.thisStatic.target_rotation_y = Quaternion.Euler(0.0f, -60.0f, 0.0f);
	}

	static public void MoveCamera_EnemyBase()
	{
		// The ±1000 values lie beyond any map edge, so ClampTarget pulls them back to the nearest
		// bound; EnemyBase pushes toward +x and OurBase toward -x.
		UIBattleCamera.thisStatic.target_position.x = 1000.0f;
		UIBattleCamera.thisStatic.target_position.y = 1000.0f;
		UIBattleCamera.thisStatic.ClampTarget();
	}

	static public void MoveCamera_OurBase()
	{
		UIBattleCamera.thisStatic.target_position.x = -1000.0f;
		UIBattleCamera.thisStatic.target_position.y = 1000.0f;
		UIBattleCamera.thisStatic.ClampTarget();
	}

	// DECLARATIONS

	static public bool can_show_spawn_tips;
	/// <summary>
	/// can_show_spawn_tips and nexus_is_attacked_tip coordinate the spawn prompts: scripted battle
	/// tracks clear can_show_spawn_tips while running their own sequence, and the nexus prompt sets
	/// nexus_is_attacked_tip so the morale prompt keeps away.
	/// </summary>
	static public bool nexus_is_attacked_tip;
	/// <summary>
	/// Reset to -1 by the spawn prompts, which then wait for it to become zero or more.
	/// </summary>
	static public int requestedUnitId;

	/// <summary>
	/// Track_DefenseTutorial waits for this to turn true before its final tooltip; this class only
	/// reads it.
	/// </summary>
	static public bool defenseTested = false; 

	/// <summary>
	/// Grid cell a spell lesson asks the player to target; an x below 0 means no target, which also
	/// ends the drag-hand animation.
	/// </summary>
	static public battle.Common.Vector2i spellTargetGridPosition;

	/// <summary>
	/// When set while no spell is requested, Track_BattleTutorial_1_UseSpell leaves its loop; the
	/// coroutine clears it on entry and on exit.
	/// </summary>
	static public bool tutorialCast;
	/// <summary>
	/// When set, Track_Battle_Tutorial_2 skips its spell cannon tooltip.
	/// </summary>
	static public bool free_spell_is_used;
	/// <summary>
	/// True while a spell lesson waits for a correct cast; set false once a cast lands within the
	/// spell's radius.
	/// </summary>
	static public bool spell_tutorial;
	/// <summary>
	/// Holds the most recent 3D arrow placed by the defense lesson; the two clear methods destroy
	/// it and null the reference.
	/// </summary>
	static public UISprite arrow3D;
	/// <summary>
	/// Zero means no cell marked; DefenseTutorial_MarkCell sets it and
	/// DefenseTutorial_ClearMarkCell puts it back to zero, which releases the wait in
	/// Track_DefenseTutorial.
	/// </summary>
	static public Vector2 cellToSelect = Vector2.zero;
	/// <summary>
	/// -1 means no wave marked; DefenseTutorial_MarkWave and DefenseTutorial_ClearMarkWave follow
	/// the same pattern.
	/// </summary>
	static public int waveToSelect = -1;
	static public bool isCellBlock = true;
	static public bool isWaveBlock = true;
	/// <summary>
	/// Cells where the lesson asks for barriers, filled by GetCellsForBarrier and read in order by
	/// DefenseTutorial_MarkCell, which uses the current barrier count as the index.
	/// </summary>
	static public List<Vector2> tutorialBarrierList = new List<Vector2>();
	static public int versionBeforeTutorial = 200;

	// VIDEOS

	static public IEnumerator ShowGiVideo()
	{
		// When skipGIVideo is set the video is skipped only once, because the flag is cleared at
		// the end on both paths.
		if (!ProjectSettingsUser.skipGIVideo)
		{
			// отключить музыку для тутрориала (для новичков)
			ProjectSettingsUser.musicOff = true;
			// The music source is muted directly, not only flagged, so the soundtrack stops before
			// the movie starts.
			AudioSingleton.instance.music.mute = true;

			DevToDevSDK.Tutorial(DevToDevTutorialState.Start);

			// Each step is sent only if DbConversion.Decide returns true for it.
			if (DbConversion.Decide(DbConversionStep.Step_01_GiIntro_Start))
			{
				DbConversion.Send(DbConversionStep.Step_01_GiIntro_Start);
			}

			Handheld.PlayFullScreenMovie(string.Format("GI_log_270.mp4"), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);

			// ждать пока видео запустится на андройде
			for (int i = 0; i < 10; ++i)
			{
				yield return new WaitForEndOfFrame();
			}

			if (DbConversion.Decide(DbConversionStep.Step_01_GiIntro_End))
			{
				DbConversion.Send(DbConversionStep.Step_01_GiIntro_End);
			}
			// вернуть отсчет музыки с нуля
			AudioSingleton.instance.music.time = 0;

			// вернуть музыку из настроек
			ProjectSettingsUser.musicOff = (PlayerPrefs.GetInt("music", 1) == 0);
		}

		ProjectSettingsUser.skipGIVideo = false;

		yield break;
	}

	/// <summary>
	/// Plays the localized intro movie with a full-screen still picture behind it, then fades the
	/// picture away once the battle camera sits over the player's base.
	/// </summary>
	static public IEnumerator ShowIntroVideo()
	{
		// отключить музыку для тутрориала (для новичков)
		ProjectSettingsUser.musicOff = true;
		AudioSingleton.instance.music.mute = true;

		// обновить отключение музыки
		AudioSingleton.instance.music.mute = ProjectSettingsUser.musicOff;

		if (DbConversion.Decide(DbConversionStep.Step_02_GameIntro_Start))
		{
			DbConversion.Send(DbConversionStep.Step_02_GameIntro_Start);
		}

		// The battle camera object is found before it is deactivated, because FindObjectOfType
		// does not return inactive objects.
		var uiBattleCamera = GameObject.FindObjectOfType<UIBattleCamera>() as UIBattleCamera;

		// set intro camera once
		{
			var uiCamera = GameObject.FindObjectOfType<UICamera>() as UICamera;
			// The UI camera stops rendering while the movie plays and is re-enabled after it.
			uiCamera.cachedCamera.enabled = false;
		}
		uiBattleCamera.gameObject.SetActive(false);

		// add intro texture at main UI Camera
		var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>() as WindowsPanel;
		// The intro panel is attached under the UICamera that owns the windows panel, so it shares
		// the UI root.
		var root = NGUITools.FindInParents<UICamera>(windowsPanel.gameObject);
		var intro_panel_go = new GameObject("_dynamic instance: Intro panel");
		intro_panel_go.transform.parent = root.transform;
		intro_panel_go.transform.localPosition = Vector3.zero;
		intro_panel_go.transform.localRotation = Quaternion.identity;
		intro_panel_go.transform.localScale = Vector3.one;
		var intro_panel = intro_panel_go.AddComponent<UIPanel>() as UIPanel;
		// A very high panel depth puts the picture above every other NGUI panel.
		intro_panel.depth = 1000000;
		var intro_texture_go = new GameObject("_dynamic instance: Intro texture");
		intro_texture_go.transform.parent = intro_panel_go.transform;
		intro_texture_go.transform.localPosition = Vector3.zero;
		intro_texture_go.transform.localRotation = Quaternion.identity;
		intro_texture_go.transform.localScale = Vector3.one;
		// With autoResizeBoxCollider set below, the collider follows the stretched texture, so
		// touches land on the picture instead of the UI beneath it.
		intro_texture_go.AddComponent<BoxCollider>();
		var intro_texture = intro_texture_go.AddComponent<UITexture>() as UITexture;
		// Relative anchors of 0 and 1 on all four sides stretch the texture over the whole panel.
		intro_texture.leftAnchor.target = intro_panel_go.transform;
		intro_texture.leftAnchor.relative = 0.0f;
		intro_texture.rightAnchor.target = intro_panel_go.transform;
		intro_texture.rightAnchor.relative = 1.0f;
		intro_texture.bottomAnchor.target = intro_panel_go.transform;
		intro_texture.bottomAnchor.relative = 0.0f;
		intro_texture.topAnchor.target = intro_panel_go.transform;
		intro_texture.topAnchor.relative = 1.0f;
		intro_texture.ResetAnchors();
		intro_texture.autoResizeBoxCollider = true;
		// The panel and everything under it move to the NGUI layer so the UI camera renders them.
		intro_panel_go.transform.SetLayerRecursively(LayerMask.NameToLayer("NGUI"));

		var post_intro_texture = Resources.Load<Texture2D>("Intro");

		ProjectSettingsDbAnalytics.NewEvent_Pretutorial("video_intro_start");

		string introVideoLanguage;

		// Only English and Russian have their own movie; any other language falls back to the
		// English file, so German plays intro_English.mp4.
		if (SystemLanguage.English.ToString() == Localization.language)
		{
			introVideoLanguage = Localization.language;
		}
		else if (SystemLanguage.Russian.ToString() == Localization.language)
		{
			introVideoLanguage = Localization.language;
		}
		else
		{
			introVideoLanguage = SystemLanguage.English.ToString();
		}

		// The picture is assigned before the movie starts so it is already in place underneath
		// when playback returns.
		intro_texture.mainTexture = post_intro_texture;
		Handheld.PlayFullScreenMovie(string.Format("intro_{0}.mp4", introVideoLanguage), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		// ждать пока видео запустится на андройде
		for (int i = 0; i < 10; ++i)
		{
			yield return new WaitForEndOfFrame();
		}
		if (DbConversion.Decide(DbConversionStep.Step_02_GameIntro_End))
		{
			DbConversion.Send(DbConversionStep.Step_02_GameIntro_End);
		}
		if (DbConversion.Decide(DbConversionStep.Step_02_GameIntro_Picture_Start))
		{
			DbConversion.Send(DbConversionStep.Step_02_GameIntro_Picture_Start);
		}
		ProjectSettingsDbAnalytics.NewEvent_Pretutorial("video_intro_finish");

		{
			var uiCamera = GameObject.FindObjectOfType<UICamera>() as UICamera;
			uiCamera.cachedCamera.enabled = true;
		}
		uiBattleCamera.gameObject.SetActive(true);
		
		// The lightmap library and battle camera singletons may not exist yet when the movie
		// returns, so each is waited for before use.
		while (null == ProjectSettingsLibraryLightmaps.thisStatic)
		{
			yield return new WaitForEndOfFrame();
		}
		ProjectSettingsLibraryLightmaps.thisStatic.Set(2);

		while (null == UIBattleCamera.thisStatic)
		{
			yield return new WaitForEndOfFrame();
		}
		MoveCamera_OurBase();
		UIBattleCamera.thisStatic.SetToDesired();

		// вернуть музыку из настроек
		ProjectSettingsUser.musicOff = (PlayerPrefs.GetInt("music", 1) == 0);

		// при старте втутрениего видео нативный плеер незаметно ставит паузу
		TimeManager.Unpause();
		// ждать n-кадров для старта воспроизведения видео
		for (int i = 0; i < 25; ++i)
		{
			yield return new WaitForEndOfFrame();
		}
		// поставить паузу для гарантии на клиентах с медленной скоростью видеоплеера
		TimeManager.Pause();

		// The panel fades to transparent over 2 seconds; the last analytics step and the panel's
		// destruction wait for the fade's finish callback.
		var tween_alpha = TweenAlpha.Begin(intro_panel_go, 2.0f, 0.0f);
		EventDelegate.Add(tween_alpha.onFinished, () =>
		{
			if (DbConversion.Decide(DbConversionStep.Step_02_GameIntro_Picture_End))
			{
				DbConversion.Send(DbConversionStep.Step_02_GameIntro_Picture_End);
			}

			GameObject.Destroy(intro_panel_go);
		});
	}

	// IN BATTLE TUTORIAL

	static private UITexture InstantiateHandCursor(UIWidget.Pivot pivot, Transform parent, Vector3 localPosition, float size_scale)
	{
		// Builds a hand sprite from the hand_Cursor texture in Resources with the unlit
		// transparent shader at depth 20, parented under parent with the given pivot and local
		// position.
		var prefab_go = new GameObject("_ dynamic instance: Hand cursor");
		var hand = prefab_go.AddComponent<UITexture>();
		hand.pivot = pivot;
		hand.mainTexture = Resources.Load<Texture2D>("hand_Cursor");
		hand.shader = Shader.Find("Unlit/Transparent Colored");
		hand.depth = 20;
		var prefab_transform = prefab_go.transform;
		prefab_transform.parent = parent;
		prefab_transform.localPosition = localPosition;
		prefab_transform.localRotation = Quaternion.identity;
		prefab_transform.localScale = Vector3.one;
		// Size is the texture size times size_scale, rounded: a 128 by 96 texture at 0.5 becomes
		// 64 by 48.
		hand.SetDimensions(Mathf.RoundToInt(hand.mainTexture.width * size_scale), Mathf.RoundToInt(hand.mainTexture.height * size_scale));

		return hand;
	}

	/// <summary>
	/// Opens the first battle: hides the battle and HUD panels, plays the intro video while time is
	/// paused, then fades the panels back in and greets the player once team 1's entity count first
	/// drops.
	/// </summary>
	static public IEnumerator Track_BattleTutorial_0_Intro()
	{
		TutorialActions.SetCamerasInputMode(false);
		var battlePanel = GameObject.Find("Battle panel");
		var hudPanel = GameObject.Find("HUD panel");
		// Both panels are found while still active, because GameObject.Find does not return
		// inactive objects, and kept to be faded back in later.
		battlePanel.SetActive(false);
		hudPanel.SetActive(false);

		TimeManager.Pause();
		// Yielding on a started coroutine suspends this one until the intro video coroutine
		// completes.
		yield return CoroutineHandler.StartCoroutine_Static(ShowIntroVideo());

		ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_0";
		ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");

		var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>() as WindowsPanel;
		while (null == CuteTowers.thisStatic)
		{
			yield return new WaitForEndOfFrame();
		}
		// Time stays paused until no window that would cover tooltips is open.
		while (windowsPanel.IsOpenForTooltips)
		{
			yield return new WaitForEndOfFrame();
		}
		TimeManager.Unpause();

		// Waits for the first frame in which team 1 has fewer entities than in the frame before.
		// Trace: counts 3, 3, 2 leave previous 3 and new 2, so 3 <= 2 fails and the loop ends;
		// growth or no change keeps waiting.
		int new_count = 0;
		int previous_count = 0;
		while (previous_count <= new_count)
		{
			previous_count = new_count;
			new_count = 0;
			foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
			{
				var team = entity.GetComponent<battle.Components.ComponentTeam>();
				if (null == team || 1 != team.number) continue;
				++new_count;
			}
			yield return new WaitForEndOfFrame();
		}

		// Each panel fades from alpha 0 to 1 over 2 seconds; the HUD fade's one-shot finish
		// callback sends the matching end step.
		DbConversion.Send(DbConversionStep.Step_02_Hud_Start);
		float hud_tween_time = 2.0f;
		var tweenAlpha_battlePanel = TweenAlpha.Begin(battlePanel, hud_tween_time, 1.0f);
		tweenAlpha_battlePanel.from = 0.00f;
		battlePanel.SetActive(true);
		var tweenAlpha_hudPanel = TweenAlpha.Begin(hudPanel, hud_tween_time, 1.0f);
		EventDelegate.Add(tweenAlpha_hudPanel.onFinished, () => { DbConversion.Send(DbConversionStep.Step_02_Hud_End); }, true);
		tweenAlpha_hudPanel.from = 0.00f;
		hudPanel.SetActive(true);

		TutorialActions.SetCamerasInputMode(true);

		// The greeting is skipped if the battle already ended during the waits.
		if (!CuteTowers.thisStatic.battleEngine.systemCheckWinner.IsGameEnded)
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.battle_1_hello_mentor_battle, ignore_finish: true);
		}
	}

	/// <summary>
	/// Shows the morale tooltip the first frame the player reaches 5 energy, unless the battle has
	/// ended.
	/// </summary>
	static public IEnumerator Track_BattleTutorial_0_EnoughMorale()
	{
		while (CuteTowers.thisStatic.systemPlayer.energy_int < 5)
		{
			yield return new WaitForEndOfFrame();
		}

		if (!CuteTowers.thisStatic.battleEngine.systemCheckWinner.IsGameEnded)
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.battle_1_show_morale_elapsed, ignore_finish: true);
		}
	}

	/// <summary>
	/// Repeats a swipe-hand hint whenever a living non-nexus entity of team 0 stands beyond the
	/// screen's right edge, hinting that the view can be scrolled.
	/// </summary>
	static public IEnumerator Track_BattleTutorial_0_ScrollHand()
	{
		var hud_panel_transform = GameObject.Find("Battle panel").transform;

		var hand_parent = new GameObject("_ dynamic instance: hand parent");
		hand_parent.transform.parent = hud_panel_transform;
		hand_parent.transform.localPosition = Vector3.zero;
		var hand_parent_widget = hand_parent.AddComponent<UIWidget>();
		hand_parent_widget.leftAnchor.target = hud_panel_transform;
		hand_parent_widget.leftAnchor.relative = 0.0f;
		hand_parent_widget.rightAnchor.target = hud_panel_transform;
		hand_parent_widget.rightAnchor.relative = 1.0f;
		hand_parent_widget.bottomAnchor.target = hud_panel_transform;
		hand_parent_widget.bottomAnchor.relative = 0.0f;
		hand_parent_widget.topAnchor.target = hud_panel_transform;
		hand_parent_widget.topAnchor.relative = 1.0f;
		// The hand starts a quarter screen width right of centre and slides to a quarter width
		// left of it.
		var hand = InstantiateHandCursor(UIWidget.Pivot.Center, hand_parent_widget.cachedTransform, new Vector3(Screen.width / 4, 0.0f, 0.0f), 0.50f);
		hand_parent.transform.SetLayerRecursively(LayerMask.NameToLayer("NGUI"));
		Vector3 targetPosition = new Vector3(-Screen.width / 4, 0.0f, 0.0f);

		var tween_position = TweenPosition.Begin(hand.cachedGameObject, 2.0f, targetPosition);
		tween_position.tweenGroup = Mathf.Abs("Move camera hand cursor".GetHashCode());
		tween_position.ignoreTimeScale = true;
		tween_position.style = UITweener.Style.Once;
		// Unscaled time keeps the hint moving while the game is paused. The curve holds still for
		// the first 40 percent of the 2 seconds, moves between 40 and 60 percent, then rests.
		tween_position.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.4f, 0.0f),
			new Keyframe(0.6f, 1.0f),
			new Keyframe(1.0f, 1.0f)
		);

		var tween_alpha = TweenAlpha.Begin(hand.cachedGameObject, 2.0f, 1.0f);
		tween_alpha.from = 0.0f;
		tween_alpha.tweenGroup = tween_position.tweenGroup;
		tween_alpha.ignoreTimeScale = true;
		tween_alpha.style = UITweener.Style.Once;
		// Alpha fades in over the first 30 percent and out over the last 30 percent, so the hand
		// is fully visible around the move.
		tween_alpha.animationCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.3f, 1.0f),
			new Keyframe(0.7f, 1.0f),
			new Keyframe(1.0f, 0.0f)
		);

		var battleCamera = UIBattleCamera.thisStatic.cachedCamera;

		// НЕ ПЕРЕДЕЛЫВАТЬ НА ЛИСТЕНЕРЫ
		var transforms = new List<entity_components.ComponentTransform>();
		// transforms and healths are parallel lists: index i in both refers to the same entity, so
		// they are added and removed together.
		var healths = new List<entity_components.ComponentHealth>();
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			var team = entity.GetComponent<entity_components.ComponentTeam>();
			if (null == team || 0 != team.number) continue;
			// skip nexus
			if (null != entity.GetComponent<entity_components.ComponentNexusMarker>()) continue;
			var transform = entity.GetComponent<entity_components.ComponentTransform>();
			transforms.Add(transform);
			var health = entity.GetComponent<entity_components.ComponentHealth>();
			healths.Add(health);
		}

		// Hidden until the first time a unit is found off screen.
		hand.cachedGameObject.SetActive(false);

		while (null != CuteTowers.thisStatic)
		{
			// Once every tracked entity has been dropped the lists are rebuilt from the current
			// entities, which picks up newly spawned units.
			if (0 == transforms.Count)
			{
				foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
				{
					var team = entity.GetComponent<battle.Components.ComponentTeam>();
					if (null == team || 0 != team.number) continue;
					// skip nexus
					if (null != entity.GetComponent<entity_components.ComponentNexusMarker>()) continue;
					var transform = entity.GetComponent<entity_components.ComponentTransform>();
					transforms.Add(transform);
					var health = entity.GetComponent<battle.Components.ComponentHealth>();
					healths.Add(health);
				}
			}

			// The ray goes through the middle of the screen's right edge; when it hits no
			// collider, the point 20 units in front of the camera is used instead.
			var ray = battleCamera.ScreenPointToRay(new Vector2(Screen.width, Screen.height / 2));
			Vector3 right;
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit))
			{
				right = hit.point;
			}
			else
			{
				right = battleCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height / 2, 20.0f));
			}
			var search_grid = CuteTowers.thisStatic.battleEngine.searchGrid;
			// World x becomes a grid column by dividing by the cell radius: a hit at x 30 with
			// cell_radius 2 gives column 15.
			int cell_position_x = Mathf.RoundToInt(right.x / search_grid.cell_radius);

			bool someone_on_right = false;
			for (int i = 0; i < transforms.Count; ++i)
			{
				// Dead entries are dropped from both lists instead of being compared.
				if (0 < healths[i].Current)
				{
					if (transforms[i].Position.x > cell_position_x)
					{
						someone_on_right = true;
						break;
					}
				}
				else
				{
					transforms.RemoveAt(i);
					healths.RemoveAt(i);
				}
			}

			// Both tweens are rewound and replayed, and the hand stays visible for their full 2
			// seconds before hiding again.
			if (someone_on_right)
			{
				tween_position.tweenFactor = 0.0f;
				tween_alpha.tweenFactor = 0.0f;
				hand.cachedGameObject.SetActive(true);
				tween_position.PlayForward();
				tween_alpha.PlayForward();
				yield return new WaitForSeconds(2);
				hand.cachedGameObject.SetActive(false);
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Ends the frame after the team 1 nexus first drops below max health; with no such nexus it
	/// ends at once.
	/// </summary>
	static public IEnumerator Track_BattleTutorial_0_EnemyBaseDamaged()
	{
		battle.Components.ComponentHealth enemyNexusHealth = null;
		foreach (var entity in CuteTowers.thisStatic.battleEngine.engine.entities)
		{
			var nexusMarker = entity.GetComponent<entity_components.ComponentNexusMarker>();
			if (null == nexusMarker) continue;
			var team = entity.GetComponent<entity_components.ComponentTeam>();
			if (null == team || 1 != team.number) continue;
			enemyNexusHealth = entity.GetComponent<battle.Components.ComponentHealth>();
			break;
		}
		if (null == enemyNexusHealth) yield break;

		while (enemyNexusHealth.Current >= enemyNexusHealth.max)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Town session after the first battle: mentor greetings, building 3 and building 8 through
	/// BuildBuildings, a hire step, then a tooltip toward the campaign.
	/// </summary>
	static public IEnumerator Track_TownTutorial_1()
	{
		var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

		// Waits for the town singleton, then its start-up, then for any tooltip-blocking window to
		// close; the second check reads the singleton the first one waits for.
		while (null == PlayerTownStructure.thisStatic)
		{
			yield return new WaitForEndOfFrame();
		}

		while (!PlayerTownStructure.thisStatic.Started)
		{
			yield return new WaitForEndOfFrame();
		}

		while (windowsPanel.IsOpenForTooltips)
		{
			yield return new WaitForEndOfFrame();
		}

		TutorialActions.SetCamerasInputMode(false);

		DbConversion.Send(DbConversionStep.Step_03_bye_mentor_battle);
		// The wait is on WasTooltipShown, so a tooltip already recorded as shown lets this step
		// pass at once.
		UnityExtensions.ShowIfWasNot(Tutorial.TooltipType.town_0_bye_mentor_battle);
		while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.town_0_bye_mentor_battle))
		{
			yield return new WaitForEndOfFrame();
		}

		DbConversion.Send(DbConversionStep.Step_03_hello_mentor_town);
		UnityExtensions.ShowIfWasNot(Tutorial.TooltipType.town_0_hello_mentor_town);
		while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.town_0_hello_mentor_town))
		{
			yield return new WaitForEndOfFrame();
		}

		// Both buildings target grade 0, so either is skipped once it is past grade 0.
		var ids = new int[] {3, 8};
		var grades = new int[] {0, 0};
		var select_types = new Tutorial.TooltipType[] {
			Tutorial.TooltipType.town_0_wait_click_farm,
			Tutorial.TooltipType.town_0_wait_click_archers,
		};
		var build_menu_types = new Tutorial.TooltipType[] {
			Tutorial.TooltipType.town_0_wait_click_farm_menu_build,
			Tutorial.TooltipType.town_0_wait_click_archers_menu_build,
		};
		var build_types = new Tutorial.TooltipType[] {
			Tutorial.TooltipType.town_0_wait_click_farm_build,
			Tutorial.TooltipType.town_0_wait_click_archers_build,
		};
		var finish_types = new Tutorial.TooltipType[] {
			Tutorial.TooltipType.town_0_wait_click_farm_finish,
			Tutorial.TooltipType.town_0_wait_click_archers_finish,
		};
		// Rows follow BuildBuildings' stage order: select, open menu, build, finish, each indexed
		// like ids.
		var conversion_types = new DbConversionStep[][] {
			new DbConversionStep[] {
				DbConversionStep.Step_03_wait_click_farm,
				DbConversionStep.Step_03_wait_click_archers,
			},
			new DbConversionStep[] {
				DbConversionStep.Step_03_wait_click_farm_menu_build,
				DbConversionStep.Step_03_wait_click_archers_menu_build,
			},
			new DbConversionStep[] {
				DbConversionStep.Step_03_wait_click_farm_build,
				DbConversionStep.Step_03_wait_click_archers_build,
			},
			new DbConversionStep[] {
				DbConversionStep.Step_03_wait_click_farm_finish,
				DbConversionStep.Step_03_wait_click_archers_finish,
			},
		};
		yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_menu_types, build_types, finish_types, conversion_types));

		var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
		var castleBuildingModel = content.building.BuildingModel.GetById(1);
		var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
		int unitQueueTotalUnits = castleBuildingGrade.unitQueueTotalUnits.Value;

		// Half the castle allowance for each of the first two top units and none for the third: an
		// allowance of 7 asks 3, 3 and 0 by integer division.
		yield return CoroutineHandler.StartCoroutine_Static(HireUnits(
			Tutorial.TooltipType.town_0_wait_click_square,
			UserModel.Instance.GetTopUnits(),
			new int[] {unitQueueTotalUnits / 2, unitQueueTotalUnits / 2, 0},
			new Tutorial.TooltipType[] {
				Tutorial.TooltipType.town_wait_click_hire_warrior,
				Tutorial.TooltipType.town_wait_click_hire_archer,
				Tutorial.TooltipType.town_wait_click_hire_mage,
			},
			DbConversionStep.Step_03_wait_click_square,
			new DbConversionStep[] {},
			DbConversionStep.Step_03_wait_click_finish_hire
		));

		TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_0_wait_click_campaign, ignore_finish: true);
	}

	/// <summary>
	/// Second battle's script: warns of incoming enemies, runs two spawn rounds, mentions the spell
	/// cannon, and re-enables the automatic spawn tips at the end.
	/// </summary>
	static public IEnumerator Track_Battle_Tutorial_2()
	{
		// The battle timer label becoming active is taken as the signal that the battle is
		// running.
		var timer = GameObject.FindObjectOfType<UIBattleTimer>();
		while (!timer.timeLabel.cachedGameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}

		var tooltip = TooltipSystem.thisStatic.tooltip;
		// Cleared so the automatic spawn prompts stay out of the scripted sequence until it ends.
		can_show_spawn_tips = false;

		DbConversion.Send(DbConversionStep.Step_04_EnemiesComing_1);
		TutorialActions.MoveCamera_VanguardOfTeam(1);
		tooltip.ShowForced(Tutorial.TooltipType.battle_2_say_warriors_are_coming, ignore_finish: true);
		while (tooltip.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}

		// Two entries mean up to two spawn prompts; each uses the tooltip type's default value.
		var units = new Tutorial.TooltipType[] {
			default(Tutorial.TooltipType),
			default(Tutorial.TooltipType)
		};
		// Game time stays paused during the prompts; each round stops early on retreat, a cheat
		// win or under 5 energy, and each completed prompt is followed by one explicit
		// battleEngine.Update call while time is paused.
		TimeManager.Pause();
		foreach (var unit in units)
		{
			if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
			if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
			if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

			tooltip.ShowForced(unit, ignore_finish: true);
			while (tooltip.gameObject.activeSelf)
			{
				yield return new WaitForEndOfFrame();
			}
			CuteTowers.thisStatic.battleEngine.Update();
		}
		TimeManager.Unpause();
		DbConversion.Send(DbConversionStep.Step_04_Spawned_1);

		// A retreat or cheat win ends the script here, leaving can_show_spawn_tips cleared.
		if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
		if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

		// The spell cannon tooltip appears only if the free spell is unused and the battle is
		// still on.
		if (!free_spell_is_used && !CuteTowers.thisStatic.battleEngine.systemCheckWinner.IsGameEnded)
		{
			tooltip.ShowForced(Tutorial.TooltipType.battle_2_say_about_spell_cannon, ignore_finish: true);
			while (tooltip.gameObject.activeSelf)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// Snapshot of the player's current units; the script resumes only when all of them are
		// down, then waits one more second.
		var our_units_warriors = TutorialActions.GetUnitsOfTeam(0);
		yield return CoroutineHandler.StartCoroutine_Static(TrackAnyUnitIsAlive(our_units_warriors));

		yield return new WaitForSeconds(1.0f);

		DbConversion.Send(DbConversionStep.Step_04_EnemiesComing_2);
		// Camera input is off while the camera jumps to the enemy rear and the warning shows, and
		// back on afterwards.
		TutorialActions.SetCamerasInputMode(false);
		TutorialActions.MoveCamera_RearguardOfTeam(1);
		yield return new WaitForEndOfFrame();
		tooltip.ShowForced(Tutorial.TooltipType.battle_2_say_mages_are_coming, ignore_finish: true);
		while (tooltip.gameObject.activeSelf)
		{
			yield return new WaitForEndOfFrame();
		}
		TutorialActions.SetCamerasInputMode(true);

		// The second round asks for archers twice with the same tooltip type.
		units = new Tutorial.TooltipType[] {
			Tutorial.TooltipType.battle_wait_click_spawn_archer,
			Tutorial.TooltipType.battle_wait_click_spawn_archer
		};
		TimeManager.Pause();
		foreach (var unit in units)
		{
			if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
			if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
			if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

			tooltip.ShowForced(unit, ignore_finish: true);
			while (tooltip.gameObject.activeSelf)
			{
				yield return new WaitForEndOfFrame();
			}
			CuteTowers.thisStatic.battleEngine.Update();
		}
		TimeManager.Unpause();
		DbConversion.Send(DbConversionStep.Step_04_Spawned_2);

		if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
		if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

		// Only reached when the player neither retreated nor won by cheat.
		can_show_spawn_tips = true;
	}

    /// <summary>
    /// Runs one spell lesson: shows a 3D arrow on spellTargetGridPosition and accepts only a cast
    /// of spell id within that spell's radius of the cell, through the free-spell slot for
    /// second_chance and through the regular spell buttons for any other id.
    /// </summary>
    public static IEnumerator Track_BattleTutorial_1_UseSpell(int id, Tutorial.TooltipType tooltip)
    {
        // The arrow goes on the cam2 layer, apart from the UI layer.
        UISprite arrow3d = TooltipSystem.InstantiateArrow3d("_ dynamic instance: Cast spell arrow", Rendering.CuteTowers.thisStatic.battleEngine.searchGrid.GetByLogic(spellTargetGridPosition).world_position.ToVector3());
        arrow3d.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("cam2"));
        spell_tutorial = true;
        // Drag recognition is made non-exclusive for the lesson and restored to exclusive when it
        // ends.
        GesturesListeners.thisStatic.dragRecognizer.IsExclusive = false;

        // Any pending spell request is wiped so only casts made after this point are judged.
        Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
        Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = new battle.Common.Vector2i(-1, -1);
        Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
        Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = new battle.Common.Vector2i(-1, -1);

        tutorialCast = false;
        while (spell_tutorial)
        {
            if (Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpell)
            {
                // A free-spell cast while the lesson wants a regular spell is discarded outright
                // and the loop keeps waiting.
                if (id != (int)content.SpellId.second_chance)
                {
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = new battle.Common.Vector2i(-1, -1);
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = new battle.Common.Vector2i(-1, -1);
                    tutorialCast = false;
                    yield return new WaitForEndOfFrame();
                    continue;
                }
                // The free-spell toggle is switched off whether or not the cast hits.
                var toggle = Rendering.CuteTowers.thisStatic.uiBattlePlayer.freeSpell.GetComponent<UIToggle>();
                toggle.value = false;
                int dx = spellTargetGridPosition.x - Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition.x;
                int dy = spellTargetGridPosition.y - Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition.y;
                // Distance in cells, rounded up: dx 2 and dy 1 give sqrt(5), about 2.24, rounded
                // to 3, which passes a spell radius of 3 but not 2.
                int distance = (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy));
                var spell_model = content.SpellModel.GetById(id);
                // A hit ends the lesson; a miss only clears the free-spell request. Either way the
                // loop ends at the break below.
                if (distance <= spell_model.radius)
                {
                    spell_tutorial = false;
                }
                else
                {
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = new battle.Common.Vector2i(-1, -1);
                }
            }
            else if (Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellId > 0)
            {
                // Mirror of the check above: a regular cast while second_chance is being taught is
                // discarded.
                if (id == (int)content.SpellId.second_chance)
                {
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = new battle.Common.Vector2i(-1, -1);
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = new battle.Common.Vector2i(-1, -1);
                    tutorialCast = false;
                    yield return new WaitForEndOfFrame();
                    continue;
                }
                // Every spell button toggle is switched off before the cast is judged.
                var spells = Rendering.CuteTowers.thisStatic.uiBattlePlayer.spells;
                for (int i = 0; i < spells.Length; ++i)
                {
                    var spell = spells[i];
                    var toggle = spell.GetComponent<UIToggle>();
                    toggle.value = false;
                }
                int dx = TutorialActions.spellTargetGridPosition.x - Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition.x;
                int dy = TutorialActions.spellTargetGridPosition.y - Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition.y;
                int distance = (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy));
                var spell_model = content.SpellModel.GetById(id);
                if (distance <= spell_model.radius)
                {
                    spell_tutorial = false;
                }
                else
                {
                    // A miss clears only the regular request; the free-spell fields stay as they
                    // are.
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
                    Rendering.CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = new battle.Common.Vector2i(-1, -1);
                }
            }
            else
            {
                // With no request pending, tutorialCast set outside this loop also ends the wait.
                if (tutorialCast)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
                continue;
            }
            // Reached after any judged cast, hit or miss, so each judged cast leaves the loop.
            break;
        }
        tutorialCast = false;

        GesturesListeners.thisStatic.dragRecognizer.IsExclusive = true;
        GameObject.Destroy(arrow3d.cachedGameObject);
        // The TooltipFinisher is looked up before Finish runs and destroyed afterwards.
        var finisher = GameObject.FindObjectOfType<TooltipFinisher>();
        TooltipSystem.thisStatic.tooltip.Finish();
        GameObject.Destroy(finisher);
        // spell_tutorial still true means the cast missed or tutorialCast cut the wait short: the
        // given tooltip is shown again and nothing is unpaused.
        if (spell_tutorial)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(tooltip, ignore_finish: true);
        }
        else
        {
            DbConversion.Send(DbConversionStep.Step_04_Spell_End);
            // Resetting the target to -1 also ends Show_BattleTutorial_1_DragSpellHand, whose loop
            // runs only while x is zero or more.
            spellTargetGridPosition = new battle.Common.Vector2i(-1, -1);
            TimeManager.Unpause();
            SetCamerasInputMode(true);
        }
    }

    /// <summary>
    /// Animates a hand dragging from the named spell scroll to the spell target cell until the
    /// target is cleared; it first waits for a target to be set.
    /// </summary>
    static public IEnumerator Show_BattleTutorial_1_DragSpellHand(string spell_scroll_name)
    {
        var battle_panel_transform = GameObject.Find("Battle panel").transform;
        // Screen positions are multiplied by the root's pixel size adjustment and divided by this
        // panel's phone scale to turn screen pixels into the panel's local units.
        var sip = battle_panel_transform.GetComponent<ScaleIfPhone>();

        var hand_parent = new GameObject("_ dynamic instance: hand parent");
        hand_parent.transform.parent = battle_panel_transform;
        hand_parent.transform.localPosition = Vector3.zero;
        var hand_parent_widget = hand_parent.AddComponent<UIWidget>();
        hand_parent_widget.pivot = UIWidget.Pivot.BottomLeft;
        hand_parent_widget.leftAnchor.target = battle_panel_transform;
        hand_parent_widget.leftAnchor.relative = 0.0f;
        hand_parent_widget.rightAnchor.target = battle_panel_transform;
        hand_parent_widget.rightAnchor.relative = 1.0f;
        hand_parent_widget.bottomAnchor.target = battle_panel_transform;
        hand_parent_widget.bottomAnchor.relative = 0.0f;
        hand_parent_widget.topAnchor.target = battle_panel_transform;
        hand_parent_widget.topAnchor.relative = 1.0f;
        var spell_scroll = GameObject.Find(spell_scroll_name);
        var uiCamera = GameObject.FindObjectOfType<UICamera>() as UICamera;
        var root = GameObject.FindObjectOfType<UIRoot>() as UIRoot;
        // The hand starts at the scroll's screen position, taken through the UI camera since the
        // scroll is a UI object.
        UITexture hand = InstantiateHandCursor(UIWidget.Pivot.TopLeft, hand_parent_widget.cachedTransform, uiCamera.cachedCamera.WorldToScreenPoint(spell_scroll.transform.position) * root.pixelSizeAdjustment / sip.scaleAdjustment, 0.25f);


        // Waits until spellTargetGridPosition holds a real cell.
        while (spellTargetGridPosition.x < 0)
        {
            yield return new WaitForEndOfFrame();
        }

        Pf.Node gridNode = CuteTowers.thisStatic.battleEngine.searchGrid.GetByLogic(spellTargetGridPosition);

        Vector3 position_world = gridNode.world_position.ToVector3();
        Vector2 position_screen = UIBattleCamera.thisStatic.cachedCamera.WorldToScreenPoint(position_world);
        // The target cell goes from world to screen through the battle camera, then gets the same
        // scaling as the start point.
        position_screen = position_screen * root.pixelSizeAdjustment / sip.scaleAdjustment;

        var tween_position = TweenPosition.Begin(hand.cachedGameObject, 4.0f, position_screen);
        tween_position.tweenGroup = Mathf.Abs("Cast spell hand cursor".GetHashCode());
        tween_position.ignoreTimeScale = true;
        tween_position.style = UITweener.Style.Loop;
        // Unscaled time keeps the 4-second loop running while the game is paused; the hand waits
        // for 20 percent, moves until 80 percent, then rests, while alpha fades in and out at the
        // ends.
        tween_position.animationCurve = new AnimationCurve(
            new Keyframe(0.0f, 0.0f),
            new Keyframe(0.2f, 0.0f),
            new Keyframe(0.8f, 1.0f),
            new Keyframe(1.0f, 1.0f)
        );

        var tween_alpha = TweenAlpha.Begin(hand.cachedGameObject, 4.0f, 1.0f);
        tween_alpha.from = 0.0f;
        tween_alpha.tweenGroup = tween_position.tweenGroup;
        tween_alpha.ignoreTimeScale = true;
        tween_alpha.style = UITweener.Style.Loop;
        tween_alpha.animationCurve = new AnimationCurve(
            new Keyframe(0.0f, 0.0f),
            new Keyframe(0.05f, 1.0f),
            new Keyframe(0.95f, 1.0f),
            new Keyframe(1.0f, 0.0f)
        );
        // The end point is recomputed every frame from the battle camera, so the hand follows the
        // cell while the camera moves.
        while (spellTargetGridPosition.x >= 0)
        {
            tween_position.to = UIBattleCamera.thisStatic.cachedCamera.WorldToScreenPoint(position_world);
            tween_position.to = tween_position.to * root.pixelSizeAdjustment / sip.scaleAdjustment;
            yield return new WaitForEndOfFrame();
        }
        // Destroying the parent also removes the hand under it.
        GameObject.Destroy(hand_parent_widget.cachedGameObject);
    }

    /// <summary>
    /// Town session after the second battle: teaches collecting from four resource buildings,
    /// builds building 9, then runs a hire step with a third of the castle allowance for each top
    /// unit.
    /// </summary>
    static public IEnumerator Track_TownTutorial_2()
    {
        // IsResourcesTutorial stays true only through the collecting section and is cleared before
        // the build step.
        PlayerTownStructure.IsResourcesTutorial = true;

        var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

        while (null == PlayerTownStructure.thisStatic)
        {
            yield return new WaitForEndOfFrame();
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }

        while (windowsPanel.IsOpenForTooltips)
        {
            yield return new WaitForEndOfFrame();
        }

        TutorialActions.SetCamerasInputMode(false);

        
        // Resource values are refreshed before deciding which buildings are ready to collect.
        PlayerTownStructure.thisStatic.UpdateResources();

        {
            var ids = new int[] { 3, 4, 5, 2 };
            var types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_1_wait_click_collect_farm,
            Tutorial.TooltipType.town_1_wait_click_collect_sawmill,
            Tutorial.TooltipType.town_1_wait_click_collect_quarry,
            Tutorial.TooltipType.town_1_wait_click_collect_goldmine,
        };
            for (int i = 0; i < ids.Length; i++)
            {
                int id = ids[i];
                UITownMapBuildingStructure building = UITownMapBuildingStructure.buildings[id];
                var resource = building.GetComponent<UITownMapBuildingStructureResource>();
                // A building counts as ready when it can be collected and holds more than its
                // trigger value; the intro tooltip is shown once for the first ready one, and not
                // at all if none is ready.
                if (resource.CanBeCollected && resource.CurrentValue > resource.TriggerValue)
                {
                    TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_1_say_collect, ignore_finish: true);
                    while (TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    break;
                }
            }
            // The gleam prefab is loaded once, and the local reference is dropped before
            // Resources.UnloadUnusedAssets runs.
            var roundGleamForResourceIconPrefab = Resources.Load<GameObject>("Round gleam for resource icon");
            var gleams = new GameObject[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                int id = ids[i];
                UITownMapBuildingStructure building = UITownMapBuildingStructure.buildings[id];

                var resource = building.GetComponent<UITownMapBuildingStructureResource>();
                if (resource.CanBeCollected && resource.CurrentValue > resource.TriggerValue)
                {
                    // Each ready building waits for its collector icon to exist before a gleam is
                    // attached under it.
                    while (null == resource.iconCollector)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    var roundGleamForResourceIcon = GameObject.Instantiate(roundGleamForResourceIconPrefab) as GameObject;
                    roundGleamForResourceIcon.transform.parent = resource.iconCollector.transform;
                    roundGleamForResourceIcon.transform.localPosition = new Vector3(0.0f, -27.0f, 0.0f);
                    roundGleamForResourceIcon.transform.localRotation = Quaternion.identity;
                    roundGleamForResourceIcon.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);
                    gleams[i] = roundGleamForResourceIcon;

                    // These tooltips use ShowForced without ignore_finish, unlike most calls in
                    // this class.
                    TooltipSystem.thisStatic.tooltip.ShowForced(types[i]);
                }
            }
            roundGleamForResourceIconPrefab = null;
            Resources.UnloadUnusedAssets();

            // Every click proxy in the scene, including those from the tooltips just shown, gets
            // its arrow moved 15 units down once the arrow exists.
            var tooltips = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
            foreach (var tooltip in tooltips)
            {
                while (null == tooltip.arrow)
                {
                    yield return new WaitForEndOfFrame();
                }
                tooltip.arrow.cachedTransform.localPosition += Vector3.down * 15.0f;
            }

            // The loop ends when every gleam slot is null. A building never ready has no gleam and
            // counts as done from the start; a gleam is destroyed once its building stops being
            // ready, and Unity's null check reports it null after that frame.
            while (true)
            {
                bool collected = true;
                for (int i = 0; i < ids.Length; i++)
                {
                    int id = ids[i];
                    UITownMapBuildingStructure building = UITownMapBuildingStructure.buildings[id];

                    var resource = building.GetComponent<UITownMapBuildingStructureResource>();
                    collected = collected && null == gleams[i];
                    if (!resource.CanBeCollected || resource.CurrentValue <= resource.TriggerValue)
                    {
                        if (null != gleams[i]) GameObject.Destroy(gleams[i]);
                    }
                }
                if (collected) break;
                yield return new WaitForEndOfFrame();
            }
        }

        PlayerTownStructure.IsResourcesTutorial = false;

        {
            // A single building, 9, with a grade target of 0, through the same four-stage flow as
            // the first town session.
            var ids = new int[] { 9 };
            var grades = new int[] { 0 };
            var select_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_1_wait_click_mages,
        };
            var build_menu_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_1_wait_click_mages_menu_build,
        };
            var build_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_1_wait_click_mages_build,
        };
            var finish_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_1_wait_click_mages_finish,
        };
            var conversion_types = new DbConversionStep[][] {
            new DbConversionStep[] {
                DbConversionStep.Step_05_wait_click_mages,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_05_wait_click_mages_menu_build,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_05_wait_click_mages_build,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_05_wait_click_mages_finish,
            },
        };
            yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_menu_types, build_types, finish_types, conversion_types));
        }

        while (PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
        var castleBuildingModel = content.building.BuildingModel.GetById(1);
        var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
        int unitQueueTotalUnits = castleBuildingGrade.unitQueueTotalUnits.Value;

        // Thirds by integer division: an allowance of 10 asks 3, 3 and 3, so requested_count is 9.
        yield return CoroutineHandler.StartCoroutine_Static(HireUnits(
            Tutorial.TooltipType.town_1_wait_click_square,
            UserModel.Instance.GetTopUnits(),
            new int[] { unitQueueTotalUnits / 3, unitQueueTotalUnits / 3, unitQueueTotalUnits / 3 },
            new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_wait_click_hire_warrior,
            Tutorial.TooltipType.town_wait_click_hire_archer,
            Tutorial.TooltipType.town_wait_click_hire_mage,
        },
            DbConversionStep.Step_05_wait_click_square,
            new DbConversionStep[] { },
            DbConversionStep.Step_05_wait_click_finish_hire
        ));

        TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_1_wait_click_campaign, ignore_finish: true);
    }

    /// <summary>
    /// Third battle's script in three parts: mage spawns against the first wave, a second spawn
    /// round, then archers against the last wave, each round gated like the second battle's.
    /// </summary>
    static public IEnumerator Track_Battle_Tutorial_3()
    {
        var timer = GameObject.FindObjectOfType<UIBattleTimer>();
        while (!timer.timeLabel.cachedGameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        var tooltip = TooltipSystem.thisStatic.tooltip;
        can_show_spawn_tips = false;

        DbConversion.Send(DbConversionStep.Step_06_EnemiesComing_1);
        TutorialActions.MoveCamera_VanguardOfTeam(1);
        tooltip.ShowForced(Tutorial.TooltipType.battle_3_say_warriors_are_coming, ignore_finish: true);
        while (tooltip.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        var units = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.battle_wait_click_spawn_mage,
            Tutorial.TooltipType.battle_wait_click_spawn_mage
        };
        TimeManager.Pause();
        foreach (var unit in units)
        {
            if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
            if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
            if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

            tooltip.ShowForced(unit, ignore_finish: true);
            while (tooltip.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }
            CuteTowers.thisStatic.battleEngine.Update();
        }
        TimeManager.Unpause();
        DbConversion.Send(DbConversionStep.Step_06_Spawned_1);

        if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
        if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

        var our_units_mages = TutorialActions.GetUnitsOfTeam(0);
        // Waits for the first of the player's current units to fall before starting the second
        // part.
        yield return CoroutineHandler.StartCoroutine_Static(TrackAllUnitsAreAlive(our_units_mages));

        // second part

        DbConversion.Send(DbConversionStep.Step_06_EnemiesComing_2);
        TutorialActions.MoveCamera_VanguardOfTeam(1);
        tooltip.ShowForced(Tutorial.TooltipType.battle_3_say_archers_are_coming, ignore_finish: true);
        while (tooltip.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        units = new Tutorial.TooltipType[] {
            default(Tutorial.TooltipType),
            default(Tutorial.TooltipType)
        };
        TimeManager.Pause();
        foreach (var unit in units)
        {
            if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
            if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
            if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

            tooltip.ShowForced(unit, ignore_finish: true);
            while (tooltip.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }
            CuteTowers.thisStatic.battleEngine.Update();
        }
        TimeManager.Unpause();
        DbConversion.Send(DbConversionStep.Step_06_Spawned_2);

        if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
        if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

        // Waits until every enemy unit present at this point is down.
        var enemy_units_archers = TutorialActions.GetUnitsOfTeam(1);
        yield return CoroutineHandler.StartCoroutine_Static(TrackAnyUnitIsAlive(enemy_units_archers));

        // third part

        int enemy_units_count = 0;
        // Then waits for at least one new enemy unit to appear, plus 2 seconds, before the third
        // warning.
        while (enemy_units_count == 0)
        {
            yield return new WaitForEndOfFrame();

            enemy_units_count = TutorialActions.GetUnitsOfTeam(1).Count;
        }

        yield return new WaitForSeconds(2f);

        TutorialActions.SetCamerasInputMode(false);
        DbConversion.Send(DbConversionStep.Step_06_EnemiesComing_3);
        TutorialActions.MoveCamera_RearguardOfTeam(1);
        tooltip.ShowForced(Tutorial.TooltipType.battle_3_say_mages_are_coming, ignore_finish: true);
        while (tooltip.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        TutorialActions.SetCamerasInputMode(true);

        units = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.battle_wait_click_spawn_archer,
            Tutorial.TooltipType.battle_wait_click_spawn_archer
        };
        TimeManager.Pause();
        foreach (var unit in units)
        {
            if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
            if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
            if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

            tooltip.ShowForced(unit, ignore_finish: true);
            while (tooltip.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }
            CuteTowers.thisStatic.battleEngine.Update();
        }
        TimeManager.Unpause();
        DbConversion.Send(DbConversionStep.Step_06_Spawned_3);

        if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
        if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

        can_show_spawn_tips = true;
    }

    /// <summary>
    /// Runs only when PlayerTownStructure.IsTutorial is set; walks through claiming achievements 7
    /// and 52 if either is claimable, runs a hire step, then shows the siege tooltip.
    /// </summary>
    static public IEnumerator Track_TownTutorial_3()
    {
        if (!PlayerTownStructure.IsTutorial) yield break;

        var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

        while (null == PlayerTownStructure.thisStatic)
        {
            yield return new WaitForEndOfFrame();
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }

        while (windowsPanel.IsOpenForTooltips)
        {
            yield return new WaitForEndOfFrame();
        }

        TutorialActions.SetCamerasInputMode(false);

        var to_claim = ProjectSettingsDbAchievements.GetListToClaim();
        if (0 < to_claim.Count)
        {
            // Only these two achievement ids have tooltips; other claimable achievements are left
            // alone.
            var tooltips = new Dictionary<int, Tutorial.TooltipType>();
            tooltips.Add(7, Tutorial.TooltipType.town_2_wait_click_achievement_claim1);
            tooltips.Add(52, Tutorial.TooltipType.town_2_wait_click_achievement_claim2);
            // not_claimed turns true as soon as any claimable achievement has a tooltip here.
            bool not_claimed = false;
            for (int i = 0; i < to_claim.Count; ++i)
            {
                content.AchievementModel model = to_claim[i];
                if (tooltips.ContainsKey(model.achievementId))
                {
                    not_claimed = true;
                    break;
                }
            }

            if (not_claimed)
            {
                TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_2_wait_click_achievement, ignore_finish: true);
                UITownAchievementsWindow achievementWindow = null;
                // The window is searched for only while the windows panel reports an open window,
                // and the loop keeps polling until it is found.
                while (null == achievementWindow)
                {
                    yield return new WaitForEndOfFrame();
                    if (windowsPanel.IsOpenForTooltips)
                    {
                        achievementWindow = GameObject.FindObjectOfType<UITownAchievementsWindow>();
                    }
                }
                var scrollView = achievementWindow.gameObject.GetComponentInChildren<UIScrollView>();

                for (int i = 0; i < to_claim.Count; ++i)
                {
                    content.AchievementModel model = to_claim[i];
                    if (!tooltips.ContainsKey(model.achievementId))
                    {
                        continue;
                    }
                    var tooltip_type = tooltips[model.achievementId];
                    var tooltip = Tutorial.tooltipDict[tooltip_type];
                    // Each tooltip's target object is found by name; when it is absent, a tab
                    // tooltip is shown and the search repeats every frame until it appears.
                    var point_object = GameObject.Find(tooltip.pointObject);
                    if (null == point_object)
                    {
                        TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_2_wait_click_achievement_tab, ignore_finish: true);
                        while (null == point_object)
                        {
                            yield return new WaitForEndOfFrame();
                            point_object = GameObject.Find(tooltip.pointObject);
                        }
                    }
                    TooltipSystem.thisStatic.tooltip.ShowForced(tooltip_type, ignore_finish: true);

                    // Springs the scroll panel so the target ends 120 units above the panel
                    // origin: an item at local y -300 moves the panel to y 420.
                    SpringPanel.Begin(scrollView.panel.gameObject, Vector3.up * 120.0f - point_object.transform.localPosition, 4f);

                    // Moves on only after the user model lists the achievement as claimed.
                    while (!models.user.UserModel.Instance.progress.claimedAchievements.Contains(model.achievementId))
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }

                // close achievement menu
                if (achievementWindow.gameObject.activeSelf)
                {
                    // If the window is still open, a close tooltip is shown and the step waits for
                    // the panel to clear.
                    TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_2_wait_click_achievement_close, ignore_finish: true);
                    while (windowsPanel.IsOpenForTooltips)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
        var castleBuildingModel = content.building.BuildingModel.GetById(1);
        var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
        int unitQueueTotalUnits = castleBuildingGrade.unitQueueTotalUnits.Value;

        yield return CoroutineHandler.StartCoroutine_Static(HireUnits(
            Tutorial.TooltipType.town_2_wait_click_square,
            UserModel.Instance.GetTopUnits(),
            new int[] { unitQueueTotalUnits / 3, unitQueueTotalUnits / 3, unitQueueTotalUnits / 3 },
            new Tutorial.TooltipType[] {
				Tutorial.TooltipType.town_wait_click_hire_warrior,
				Tutorial.TooltipType.town_wait_click_hire_archer,
				Tutorial.TooltipType.town_wait_click_hire_mage,
            },
            DbConversionStep.Step_07_wait_click_square,
            new DbConversionStep[] { },
            DbConversionStep.Step_07_wait_click_finish_hire
        ));

        TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_2_wait_click_seige, ignore_finish: true);
    }

    /// <summary>
    /// PvP town session: after the intro tooltip, builds buildings 10 and 11, hires thirds, then
    /// either prompts for garrison towers or returns camera input when the defense is already set.
    /// </summary>
    static public IEnumerator Track_TownTutorial_4()
    {
        // Only Loaded is awaited here, with no wait on the start-up flag or on open windows as in
        // the other town sessions.
        while (!PlayerTownStructure.thisStatic.Loaded)
        {
            yield return new WaitForEndOfFrame();
        }

        WindowsPanel windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

        UnityExtensions.ShowIfWasNot(Tutorial.TooltipType.town_3_pvp_intro);
        while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.town_3_pvp_intro))
        {
            yield return new WaitForEndOfFrame();
        }

        var ids = new int[] { 10, 11 };
        var grades = new int[] { 0, 0 };
        var select_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_3_pvp_wait_click_workshop,
            Tutorial.TooltipType.town_3_pvp_wait_click_garrison_1,
        };
        var build_menu_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_3_pvp_wait_click_workshop_menu_build,
            Tutorial.TooltipType.town_3_pvp_wait_click_garrison_menu_build,
        };
        var build_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_3_pvp_wait_click_workshop_build,
            Tutorial.TooltipType.town_3_pvp_wait_click_garrison_build,
        };
        var finish_types = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.town_3_pvp_wait_click_workshop_finish,
            Tutorial.TooltipType.town_3_pvp_wait_click_garrison_finish,
        };
        var conversion_types = new DbConversionStep[][] {
            new DbConversionStep[] {
                DbConversionStep.Step_09_pvp_wait_click_workshop,
                DbConversionStep.Step_09_pvp_wait_click_garrison_1,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_09_pvp_wait_click_workshop_menu_build,
                DbConversionStep.Step_09_pvp_wait_click_garrison_menu_build,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_09_pvp_wait_click_workshop_build,
                DbConversionStep.Step_09_pvp_wait_click_garrison_build,
            },
            new DbConversionStep[] {
                DbConversionStep.Step_09_pvp_wait_click_workshop_finish,
                DbConversionStep.Step_09_pvp_wait_click_garrison_finish,
            },
        };
        yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_menu_types, build_types, finish_types, conversion_types));

        var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
        var castleBuildingModel = content.building.BuildingModel.GetById(1);
        var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
        int unitQueueTotalUnits = castleBuildingGrade.unitQueueTotalUnits.Value;

        yield return CoroutineHandler.StartCoroutine_Static(HireUnits(
            Tutorial.TooltipType.town_3_pvp_wait_click_square,
            UserModel.Instance.GetTopUnits(),
            new int[] { unitQueueTotalUnits / 3, unitQueueTotalUnits / 3, unitQueueTotalUnits / 3 },
            new Tutorial.TooltipType[] {
				Tutorial.TooltipType.town_wait_click_hire_warrior,
				Tutorial.TooltipType.town_wait_click_hire_archer,
				Tutorial.TooltipType.town_wait_click_hire_mage,
            },
            DbConversionStep.Step_09_pvp_wait_click_square,
            new DbConversionStep[] { },
            DbConversionStep.Step_09_wait_click_finish_hire
        ));

        // IsDefenseSet decides whether the garrison-tower prompt is still needed.
        if (!IsDefenseSet())
        {
            DbConversion.Send(DbConversionStep.Step_09_pvp_wait_click_garrison_towers);
            TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_3_pvp_wait_click_garrison_towers, ignore_finish: true);
        }
        else
        {
            TutorialActions.SetCamerasInputMode(true);
        }
    }

    /// <summary>
    /// Treats the defense as set when it holds at least three objects of type 1 and at least three
    /// waves with any unit entry above zero.
    /// </summary>
    static public bool IsDefenseSet()
    {
        var model = UserModel.Instance.defense2;

        int tower_count = 0;
        // Null object or wave lists count as zero.
        if (null != model.objects)
            foreach (var it in model.objects)
                if (it.object_type == 1)
                    ++tower_count;

        int wave_count = 0;
        if (null != model.waves)
            foreach (var it in model.waves)
            {
                // A wave counts once however many positive entries it has: units {0, 2, 5} add 1.
                foreach (var u in it.units)
                {
                    if (u > 0)
                    {
                        ++wave_count;
                        break;
                    }
                }
            }

        // Example: 3 objects of type 1 with only 2 filled waves returns false.
        return 3 <= tower_count && 3 <= wave_count;
    }

    /// <summary>
    /// PvP battle script: waits for the player's first unit to fall, offers two rounds of a choice
    /// between a mage and an archer spawn, then waits for an enemy tower to fall before restoring
    /// spawn tips.
    /// </summary>
    static public IEnumerator Track_Battle_Tutorial_Pvp()
    {
        var timer = GameObject.FindObjectOfType<UIBattleTimer>();
        while (!timer.timeLabel.cachedGameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        var tooltip = TooltipSystem.thisStatic.tooltip;
        // Tower AI and health lists are parallel: index i in both belongs to the same team 1
        // tower.
        var towers = TutorialActions.GetTowersOfTeam(1);
        var towers_ai = new List<battle.Components.ComponentAi>();
        var towers_health = new List<battle.Components.ComponentHealth>();
        foreach (var tower in towers)
        {
            towers_ai.Add(tower.GetComponent<battle.Components.ComponentAi>());
            towers_health.Add(tower.GetComponent<battle.Components.ComponentHealth>());
        }

        can_show_spawn_tips = false;

        // Waits for the player's first unit to appear, then for the first of the current units to
        // fall.
        while (TutorialActions.GetUnitsOfTeam(0).Count < 1)
        {
            yield return new WaitForEndOfFrame();
        }

        var our_warrior = TutorialActions.GetUnitsOfTeam(0);
        yield return CoroutineHandler.StartCoroutine_Static(TrackAllUnitsAreAlive(our_warrior));

        yield return new WaitForSeconds(1);

        TutorialActions.MoveCamera_VanguardOfTeam(1);
        tooltip.ShowForced(Tutorial.TooltipType.battle_4_mathew_pvp_say_about_thrasher, ignore_finish: true);
        while (tooltip.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        DbConversion.Send(DbConversionStep.Step_08_Oops);

        {
            var unit_tooltip_types = new Tutorial.TooltipType[] {
                Tutorial.TooltipType.battle_wait_click_spawn_mage,
                Tutorial.TooltipType.battle_wait_click_spawn_archer
            };
            TimeManager.Pause();
            // Each round stops early on retreat, cheat win or under 5 energy; WaitClickOneTarget
            // handles its own pause, and the engine is updated once after each choice.
            for (int i = 0; i < 2; ++i)
            {
                if (CuteTowers.thisStatic.battleEngine.playerRetreated) break;
                if (CuteTowers.thisStatic.battleEngine.cheatWin) break;
                if (CuteTowers.thisStatic.systemPlayer.energy_int < 5) break;

                yield return CoroutineHandler.StartCoroutine_Static(TutorialActions.WaitClickOneTarget(unit_tooltip_types));
                CuteTowers.thisStatic.battleEngine.Update();
            }
        }
        TimeManager.Unpause();
        DbConversion.Send(DbConversionStep.Step_08_Spawned_2);

        if (CuteTowers.thisStatic.battleEngine.playerRetreated) yield break;
        if (CuteTowers.thisStatic.battleEngine.cheatWin) yield break;

        battle.Components.ComponentAi dead_ai = null;
        battle.Components.ComponentHealth dead_health = null;
        // Scans every frame until a tower has zero or less health; if several are down, the last
        // one in list order is taken.
        while (null == dead_ai)
        {
            for (int i = 0; i < towers_ai.Count; ++i)
            {
                if (0 >= towers_health[i].Current)
                {
                    dead_ai = towers_ai[i];
                    dead_health = towers_health[i];
                }
            }
            yield return new WaitForEndOfFrame();
        }
        towers_ai.Remove(dead_ai);
        towers_health.Remove(dead_health);

        can_show_spawn_tips = true;
    }

    /// <summary>
    /// Final town session: makes sure the spell tower is being built, asks for a player name until
    /// one is set, enables notifications, runs social rewards for linked accounts, then finishes
    /// the tutorial.
    /// </summary>
    static public IEnumerator Track_TownTutorial_5()
    {
        var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

        while (null == PlayerTownStructure.thisStatic)
        {
            yield return new WaitForEndOfFrame();
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }

        while (windowsPanel.IsOpenForTooltips)
        {
            yield return new WaitForEndOfFrame();
        }

        TutorialActions.SetCamerasInputMode(false);
        var spellTower = UserModel.Instance.GetBuildingWithId(6);
        // The prompt appears only when building 6 is below grade 1 and not already upgrading.
        if (spellTower.grade < 1 && !spellTower.IsBuildingUpgrading)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.spelltowerquest_start, ignore_finish: true);
            // Ждем когда игрок нажмет второй раз на башню и начнет строить.
            while (!spellTower.IsBuildingUpgrading)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        DbConversion.Send(DbConversionStep.Step_11_Name);
        // Repeats the tooltip and name window until the user model holds a non-empty name, so
        // closing the window without a name loops back.
        while (String.IsNullOrEmpty(UserModel.Instance.name))
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_4_wait_click_garrison_units_done, ignore_finish: true);
            while (TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }

            windowsPanel.Activate(PlayerTownStructure.thisStatic.nameChooseWindow.GetComponent<Window>());

            // Waits for the window to open and then to close, so the name check above sees the
            // value left after the window closes.
            while (!PlayerTownStructure.thisStatic.nameChooseWindow.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }
            while (PlayerTownStructure.thisStatic.nameChooseWindow.gameObject.activeSelf)
            {
                yield return new WaitForEndOfFrame();
            }

            while (windowsPanel.IsOpenForTooltips)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        InsightCenter.Daltaria.SetNotificationsAllowed(true);
        InsightCenter.Daltaria.SetPushesAllowed(true);

        // A Facebook or Twitter id that is neither null nor zero starts the matching reward flow;
        // both can run, one after the other.
        if (UserModel.Instance.fbUserId != null && UserModel.Instance.fbUserId != 0)
        {
            yield return CoroutineHandler.StartCoroutine_Static(DbShowMeHow.GotCrystalsForSocials(DbShowMeHow.SocialType.FB));
        }

        if (UserModel.Instance.twUserId != null && UserModel.Instance.twUserId != 0)
        {
            yield return CoroutineHandler.StartCoroutine_Static(DbShowMeHow.GotCrystalsForSocials(DbShowMeHow.SocialType.Twitter));
        }

        // The post-finish actions run only from the command's callback, after it reports back.
        new TutorialFinishCommand().Run(null, result => TutorialEndPostFinishAction());
    }

    /// <summary>
    /// Refreshes season and shield state, then reports tutorial completion to analytics and
    /// attribution services, except for tester accounts.
    /// </summary>
    private static void TutorialEndPostFinishAction()
    {
        NewPVPSeasonChecker.thisStatic.RefreshLastSeasonEndTime();
        PlayerTownStructure.thisStatic.shieldStructure.Refresh();
        // A null user model counts as a non-tester, so the events are still sent.
        if (UserModel.Instance == null || !UserModel.Instance.tester)
        {
            ProjectSettingsDbAnalytics.NewEvent_Tutorial("tutorial_finish");
            AppsFlyer.trackEvent("tutorial", string.Empty);
            MATBinding.MeasureAction("tutorial");
            FB.AppEvents.LogEvent(
                "fb_mobile_tutorial_completion",
                null,
                new Dictionary<string, object> { { "fb_success", true }, { "fb_content_id", "tutorial" } }
            );
        }
    }

    /// <summary>
    /// For older players: waits for the town to load with no GUI open, runs a hire step, shows a
    /// follow-up tooltip, then may prompt for garrison towers.
    /// </summary>
    static public IEnumerator Track_TownTutorial_Before300()
    {
        while (!PlayerTownStructure.thisStatic.Loaded)
        {
            yield return new WaitForEndOfFrame();
        }
        while (!PlayerTownStructure.thisStatic.IsGUIEmpty)
        {
            yield return new WaitForEndOfFrame();
        }

        var castleBuilding = UserModel.Instance.GetBuildingWithId(1);
        var castleBuildingModel = content.building.BuildingModel.GetById(1);
        var castleBuildingGrade = castleBuildingModel.grades[castleBuilding.grade - 1];
        int unitQueueTotalUnits = castleBuildingGrade.unitQueueTotalUnits.Value;

        // Step_01 is passed as both the square step and the finish step, so the same step is sent
        // at both points unless it equals 0.
        yield return CoroutineHandler.StartCoroutine_Static(HireUnits(
            Tutorial.TooltipType.old_player_before_30_wait_click_square,
            UserModel.Instance.GetTopUnits(),
            new int[] { unitQueueTotalUnits / 3, unitQueueTotalUnits / 3, unitQueueTotalUnits / 3 },
            new Tutorial.TooltipType[] {
				Tutorial.TooltipType.town_wait_click_hire_warrior,
				Tutorial.TooltipType.town_wait_click_hire_archer,
				Tutorial.TooltipType.town_wait_click_hire_mage,
            },
            DbConversionStep.Step_01,
            new DbConversionStep[] { },
            DbConversionStep.Step_01
        ));

        // RemoveTooltip runs before ShowForced so the wait on WasTooltipShown below does not pass
        // on an earlier record.
        TooltipSystem.RemoveTooltip(Tutorial.TooltipType.old_player_before_30_say_after_hired);
        TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.old_player_before_30_say_after_hired, ignore_finish: true);
        while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.old_player_before_30_say_after_hired))
        {
            yield return new WaitForEndOfFrame();
        }

        // The garrison prompt appears only for user versions below 200 without the release notes
        // preference and without a complete defense; everyone else gets camera input back.
        if (UserModel.Instance.version < 200 && PlayerPrefs.GetInt("30ReleaseNotesShown", 0) < 1 && !IsDefenseSet())
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.town_3_pvp_wait_click_garrison_towers, ignore_finish: true);
        }
        else
        {
            TutorialActions.SetCamerasInputMode(true);
        }
    }

    /// <summary>
    /// Defense editor lesson: place a first tower, then two more, fill waves one by one up to
    /// three, prompt a test run, and show the closing tooltip once a test happened and the editor
    /// is active again.
    /// </summary>
    static public IEnumerator Track_DefenseTutorial()
    {
        var windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();
        var editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();
        var defenseWaves = GameObject.FindObjectOfType<DefenseContructor.DefenseWaves>();

        while (windowsPanel.IsOpenForTooltips) yield return new WaitForEndOfFrame();

        var towerButtons = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.constructor_lets_build_tower_press_build_button1,
            Tutorial.TooltipType.constructor_lets_build_tower_press_build_button2,
            Tutorial.TooltipType.constructor_lets_build_tower_press_build_button3,
        };

        var unitButtons = new Tutorial.TooltipType[] {
            Tutorial.TooltipType.constructor_lets_set_units_press_unit1,
            Tutorial.TooltipType.constructor_lets_set_units_press_unit2,
            Tutorial.TooltipType.constructor_lets_set_units_press_unit3,
        };

        int maxWaves = defenseWaves.nodes.Length;

        // Each section is skipped when the editor already meets its goal, so a lesson resumed
        // midway starts at the first unmet one.
        if (editor.towers_count < 1)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: true, type: Tutorial.TooltipType.constructor_start);

            while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.constructor_start)) yield return new WaitForEndOfFrame();

            // The wait after this passes once cellToSelect is zero, which
            // DefenseTutorial_ClearMarkCell sets; if no cell is marked it is already zero and
            // passes at once.
            TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: true, type: Tutorial.TooltipType.constructor_lets_build_tower_text);

            while (cellToSelect != Vector2.zero) yield return new WaitForEndOfFrame();
            TooltipSystem.SaveTooltip(Tutorial.TooltipType.constructor_lets_build_tower_text);

            // All three tower button tooltips are shown before any is removed, so their proxies
            // exist together.
            for (int i = 0; i < 3; ++i)
            {
                var other = TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: towerButtons[i]);
            }
            for (int i = 0; i < 3; ++i)
            {
                TooltipSystem.RemoveTooltip(towerButtons[i]);
            }
            // Every proxy in the scene is limited to plain clicks and kept in proxyList, so
            // ClearProxyList can remove them once the first tower stands.
            var tutorialTowerProxies = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
            foreach (var proxy in tutorialTowerProxies)
            {
                proxy.onDrag = false;
                proxy.onPress = false;
                proxy.onSelect = false;
                proxy.onClick = true;
                proxy.onDoubleClick = false;
                proxyList.Add(proxy);
            }
            while (1 > editor.towers_count)
            {
                yield return new WaitForEndOfFrame();

            }
            ClearProxyList();
        }

        // The second tower section waits for three towers in total without placing markers.
        if (editor.towers_count < 3)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: true, type: Tutorial.TooltipType.constructor_lets_build_two_more_towers);

            while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.constructor_lets_build_two_more_towers)) yield return new WaitForEndOfFrame();

            while (3 > editor.towers_count)
            {
                yield return new WaitForEndOfFrame();

            }
        }
        if (defenseWaves.waveCount < 3)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: true, type: Tutorial.TooltipType.constructor_lets_set_units_text);

            while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.constructor_lets_set_units_text)) yield return new WaitForEndOfFrame();

            // Wave sections check waveCount after the previous one ran, so starting at 0 walks
            // through all three in order, and starting at 1 begins with the second.
            if (defenseWaves.waveCount == 0)
            {
                // MarkWave sets waveToSelect, so the wait below holds until
                // DefenseTutorial_ClearMarkWave puts it back to -1.
                DefenseTutorial_MarkWave();
                TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: Tutorial.TooltipType.constructor_lets_set_units_select_cell1);

                while (-1 != waveToSelect) yield return new WaitForEndOfFrame();
                TooltipSystem.SaveTooltip(Tutorial.TooltipType.constructor_lets_set_units_select_cell1);

                while (!DefenseConstructorHUD.instance.wavesMenu.activeSelf) yield return new WaitForEndOfFrame();

                // Same three-button proxy setup as for towers, done once the waves menu is open.
                for (int i = 0; i < 3; ++i)
                {
                    var other = TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: unitButtons[i]);
                }
                for (int i = 0; i < 3; ++i)
                {
                    TooltipSystem.RemoveTooltip(unitButtons[i]);
                }

                var tutorialWaveProxies = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
                foreach (var proxy in tutorialWaveProxies)
                {
                    proxy.onDrag = false;
                    proxy.onPress = false;
                    proxy.onSelect = false;
                    proxy.onClick = true;
                    proxy.onDoubleClick = false;
                    proxyList.Add(proxy);
                }
                // Proxies are cleared only after the wave count rises.
                while (1 > defenseWaves.waveCount)
                {
                    yield return new WaitForEndOfFrame();
                }
                ClearProxyList();

            }


            if (defenseWaves.waveCount == 1)
            {
                DefenseTutorial_MarkWave();
                TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: Tutorial.TooltipType.constructor_lets_set_units_select_cell2);

                while (-1 != waveToSelect) yield return new WaitForEndOfFrame();
                TooltipSystem.SaveTooltip(Tutorial.TooltipType.constructor_lets_set_units_select_cell2);

                while (!DefenseConstructorHUD.instance.wavesMenu.activeSelf) yield return new WaitForEndOfFrame();

                for (int i = 0; i < 3; ++i)
                {
                    var other = TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: unitButtons[i]);
                }
                for (int i = 0; i < 3; ++i)
                {
                    TooltipSystem.RemoveTooltip(unitButtons[i]);
                }
                var tutorialWaveProxies = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
                foreach (var proxy in tutorialWaveProxies)
                {
                    proxy.onDrag = false;
                    proxy.onPress = false;
                    proxy.onSelect = false;
                    proxy.onClick = true;
                    proxy.onDoubleClick = false;
                    proxyList.Add(proxy);
                }
                while (2 > defenseWaves.waveCount)
                {
                    yield return new WaitForEndOfFrame();
                }
                ClearProxyList();

            }

            if (defenseWaves.waveCount == 2)
            {
                DefenseTutorial_MarkWave();
                TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: Tutorial.TooltipType.constructor_lets_set_units_select_cell3);

                while (-1 != waveToSelect) yield return new WaitForEndOfFrame();
                TooltipSystem.SaveTooltip(Tutorial.TooltipType.constructor_lets_set_units_select_cell3);

                while (!DefenseConstructorHUD.instance.wavesMenu.activeSelf) yield return new WaitForEndOfFrame();

                for (int i = 0; i < 3; ++i)
                {
                    var other = TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: unitButtons[i]);
                }
                for (int i = 0; i < 3; ++i)
                {
                    TooltipSystem.RemoveTooltip(unitButtons[i]);
                }
                var tutorialWaveProxies = GameObject.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
                foreach (var proxy in tutorialWaveProxies)
                {
                    proxy.onDrag = false;
                    proxy.onPress = false;
                    proxy.onSelect = false;
                    proxy.onClick = true;
                    proxy.onDoubleClick = false;
                    proxyList.Add(proxy);
                }
                while (3 > defenseWaves.waveCount)
                {
                    yield return new WaitForEndOfFrame();

                }
                ClearProxyList();
            }
        }

        // The test prompt is skipped when already shown or when a test already happened; after it
        // the lesson waits 2 seconds.
        if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.constructor_lets_test_this_defense) && !defenseTested)
        {
            TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: true, type: Tutorial.TooltipType.constructor_lets_test_this_defense);

            while (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.constructor_lets_test_this_defense)) yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(2f);
        }

        // The editor reference is refreshed every frame, so a replaced or re-enabled editor is
        // picked up before the closing tooltip.
        while (!defenseTested || null == editor || !editor.gameObject.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
            editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();
        }

        TooltipSystem.thisStatic.tooltip.ShowForced(ignore_finish: true, require_proxy: false, type: Tutorial.TooltipType.constructor_finish);
    }

    /// <summary>
    /// Marks the next cell for the lesson, cell (21, 2) for the first tower or the next barrier
    /// cell from tutorialBarrierList, and points the camera and a 3D arrow at it.
    /// </summary>
    static public IEnumerator DefenseTutorial_MarkCell(bool tower)
    {
        var editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();
        // Returns early for a tower once any tower exists, or for a barrier once every listed cell
        // is used: with 3 listed cells and barriers_count 3, 2 < 3 returns.
        if (tower && 0 < editor.towers_count) yield break;
        if (!tower && tutorialBarrierList.Count - 1 < editor.barriers_count) yield break;

        // The barrier count doubles as the list index, so barriers are marked in list order.
        Vector2 cell = tower ? new Vector2(21, 2) : tutorialBarrierList[editor.barriers_count];

        // Only the camera's x follows the cell; the height is fixed at 30 and a lerp speed of 8 is
        // set before clamping.
        DefenseContructor.DefenseCamera.thisStatic.target_position = new Vector3(editor.GetNodeByRectGridPosition((int)cell.x, (int)cell.y).transform.position.x, 30f, 0f);
        DefenseContructor.DefenseCamera.thisStatic.target_lerp_speed = 8f;
        DefenseContructor.DefenseCamera.thisStatic.ClampTarget();

        arrow3D = TooltipSystem.InstantiateArrow3d("_ dynamic instance: Set cell arrow", editor.GetNodeByRectGridPosition((int)cell.x, (int)cell.y).transform.position);
        var sync = arrow3D.gameObject.AddComponent<SyncRotation>();
        sync.target = Camera.main.transform;
        arrow3D.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("cam2"));
        // A non-zero cellToSelect holds the wait in Track_DefenseTutorial until the mark is
        // cleared.
        cellToSelect = cell;
    }

    /// <summary>
    /// Marks the wave slot whose index equals the current wave count, moving the camera there and
    /// placing an arrow offset up and toward the camera from its anchor.
    /// </summary>
    static public void DefenseTutorial_MarkWave()
    {
        var defenseWaves = GameObject.FindObjectOfType<DefenseContructor.DefenseWaves>();
        // Returns for counts above 3; otherwise the index t must still lie inside nodes.
        if (defenseWaves.waveCount > 3) return;

        int t = defenseWaves.waveCount;
        DefenseContructor.DefenseCamera.thisStatic.target_position = new Vector3(defenseWaves.nodes[t].anchor.position.x, 30f, 0f);
        DefenseContructor.DefenseCamera.thisStatic.target_lerp_speed = 8f;
        DefenseContructor.DefenseCamera.thisStatic.ClampTarget();

        arrow3D = TooltipSystem.InstantiateArrow3d("_ dynamic instance: Set wave arrow", defenseWaves.nodes[t].anchor.position + new Vector3(-0.5f, 1.0f, -3));
        var sync = arrow3D.gameObject.AddComponent<SyncRotation>();
        sync.target = Camera.main.transform;
        arrow3D.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("cam2"));
        // waveToSelect keeps the marked index until DefenseTutorial_ClearMarkWave resets it.
        waveToSelect = t;
    }

    /// <summary>
    /// Destroys the arrow if present and puts cellToSelect back to zero, the value the lesson waits
    /// for.
    /// </summary>
    static public void DefenseTutorial_ClearMarkCell()
    {
        if (arrow3D != null)
        {
            GameObject.Destroy(arrow3D.gameObject);
            arrow3D = null;
        }
        
        cellToSelect = Vector2.zero;
    }

    /// <summary>
    /// Same as for cells, restoring waveToSelect to -1.
    /// </summary>
    static public void DefenseTutorial_ClearMarkWave()
    {
        if (arrow3D != null)
        {
            GameObject.Destroy(arrow3D.gameObject);
            arrow3D = null;
        }
        waveToSelect = -1; 
    }

    /// <summary>
    /// Destroys each stored TargetProxy component while leaving its GameObject in place, then
    /// empties the list; entries already destroyed compare as null and are skipped.
    /// </summary>
    static public void ClearProxyList()
    {
        foreach (var proxy in proxyList)
        {
            if (proxy != null)
                GameObject.Destroy(proxy);
        }

        proxyList.Clear();
    }

    /// <summary>
    /// Picks three barrier cells in the column just left of the first tower found, scanning rows 0
    /// to 4 and columns 13 to 45 row by row; the list stays empty when no column fits.
    /// </summary>
    static public void GetCellsForBarrier()
    {
        var editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();
        var barriers = new List<Vector2>();
        for (int y = 0; y <= 4; ++y)
        {
            for (int x = 13; x <= 45; ++x)
            {
                var node = editor.GetNodeByRectGridPosition(x, y);
                // tmp[r] is true when row r of column x-1 holds no tower.
                if (node.object_type == defense_models.DefenseModel.NodeType.tower)
                {
                    bool[] tmp = new bool[]
                    {
                       editor.GetNodeByRectGridPosition(x - 1, 0).object_type != defense_models.DefenseModel.NodeType.tower,
                       editor.GetNodeByRectGridPosition(x - 1, 1).object_type != defense_models.DefenseModel.NodeType.tower,
                       editor.GetNodeByRectGridPosition(x - 1, 2).object_type != defense_models.DefenseModel.NodeType.tower,
                       editor.GetNodeByRectGridPosition(x - 1, 3).object_type != defense_models.DefenseModel.NodeType.tower,
                       editor.GetNodeByRectGridPosition(x - 1, 4).object_type != defense_models.DefenseModel.NodeType.tower
                    };
                    // Rows 1 to 3 are preferred; otherwise runs 0 to 2, 1 to 3 and 2 to 4 are
                    // tried in that order. Example: a tower at row 1 of the left column fails the
                    // first three checks and takes rows 2 to 4.
                    if (tmp[1] && tmp[2] && tmp[3])
                    {
                        barriers.Add(new Vector2(x - 1f, 1f));
                        barriers.Add(new Vector2(x - 1f, 2f));
                        barriers.Add(new Vector2(x - 1f, 3f));
                        tutorialBarrierList = barriers;
                        return;
                    }
                    for (int i = 1; i < 4; ++i)
                    {
                        if (tmp[i - 1] && tmp[i] && tmp[i + 1])
                        {
                            barriers.Add(new Vector2(x - 1f, i - 1f));
                            barriers.Add(new Vector2(x - 1f, i));
                            barriers.Add(new Vector2(x - 1f, i + 1f));
                            tutorialBarrierList = barriers;
                            return;
                        }
                    }
                }
            }
        }
        // Reached only when no tower has a free run of three beside it, leaving the list empty.
        tutorialBarrierList = barriers; 
    }

    /// <summary>
    /// Centres the defense camera on the same cell (21, 2) used for the first tower mark, with the
    /// same height and lerp speed.
    /// </summary>
    static public void MoveCameraToCenter()
    {
        var cellToCheck = new Vector2(21, 2);
        var editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();

        DefenseContructor.DefenseCamera.thisStatic.target_position = new Vector3(editor.GetNodeByRectGridPosition((int)cellToCheck.x, (int)cellToCheck.y).transform.position.x, 30f, 0f);
        DefenseContructor.DefenseCamera.thisStatic.target_lerp_speed = 8f;
        DefenseContructor.DefenseCamera.thisStatic.ClampTarget();
    }

    /// <summary>
    /// Switches defense camera input on or off through the singleton.
    /// </summary>
    static public void ToggleDefenseCamera(bool enabled)
    {
        var camera = DefenseContructor.DefenseCamera.thisStatic as DefenseContructor.DefenseCamera;
        camera.input_enabled = enabled;
    }

    /// <summary>
    /// Clears the editor's node selection and passes null to the HUD menu action.
    /// </summary>
    static public void DeselectNode()
    {
        var editor = GameObject.FindObjectOfType<DefenseContructor.DefenseEditor>();
        var hud = GameObject.FindObjectOfType<DefenseConstructorHUD>() as DefenseConstructorHUD;
        editor.SelectNode(null);
        hud.MenuAction(null);
    }

    /// <summary>
    /// Proxies limited to clicks by Track_DefenseTutorial, kept here until ClearProxyList destroys
    /// them.
    /// </summary>
    static public List<TargetProxy> proxyList = new List<TargetProxy>();
}
