using System;
using UnityEngine;
using models.user.building;

using Rendering;

/// <summary>
/// A unit slot. On the player's bar (team 0) it shows the units left and the morale price, dims
/// while the unit cannot be spawned, and a tap spawns one; in choose mode the tap starts the PvP
/// battle first (PVPEnemy replays the tap afterwards). The enemy panel uses it for team 1 and
/// fills unitStats itself.
/// </summary>
public class UIBattleUnit : MonoBehaviour
{
	public UISprite unitSprite;
	public UISprite typeSprite;
	public UISprite overlaySprite;
	public UILabel unitCountLabel;
	public UILabel unitPriceLabel;
	public UILabel unitLevelLabel;
	public UIUnitStats unitStats;
	public TweenPosition[] animations;

	/// <summary>
	/// Keeps the tutorial's attention animations off this slot.
	/// </summary>
	[NonSerialized]
	public bool StopAnimation;

	private int id;
	private int team;

	public int GetId()
	{
		return id;
	}

	/// <summary>
	/// Id 0 empties the slot. The level is 1 plus the unit's three grades for the team.
	/// </summary>
	public void SetId(int value, int team = 0)
	{
		id = value;
		this.team = team;

		bool filled = 0 != id;
		unitSprite.gameObject.SetActive(filled);
		typeSprite.gameObject.SetActive(filled);
		unitLevelLabel.gameObject.SetActive(filled);
		if (null != unitStats)
			unitStats.gameObject.SetActive(false);
		if (null != overlaySprite)
			overlaySprite.gameObject.SetActive(filled);
		if (null != unitCountLabel)
			unitCountLabel.gameObject.SetActive(filled);
		if (null != unitPriceLabel)
			unitPriceLabel.gameObject.SetActive(filled);

		if (!filled)
			return;

		unitSprite.spriteName = ProjectSettingsDbUnits.sprites[id];
		typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];

		var engine = CuteTowers.thisStatic.battleEngine;
		int level = 1 + engine.GetUnitGradeHealth(id, team) + engine.GetUnitGradeDamage(id, team) + engine.GetUnitGradeSpeed(id, team);
		unitLevelLabel.text = level.ToString();
	}

	void Update()
	{
		var cuteTowers = CuteTowers.thisStatic;
		if (0 == id || 0 != team || null == cuteTowers || null == cuteTowers.systemPlayer)
			return;

		var player = cuteTowers.systemPlayer;
		UnitSlot slot;
		if (!player.unitSlots.TryGetValue(id, out slot))
			return;

		int price = cuteTowers.battleEngine.unitTypeHelper.GetStatsForId(id).spawnPrice;
		unitCountLabel.text = slot.count.ToString();
		unitPriceLabel.text = price.ToString();
		// Dimmed while no unit is left or the morale does not cover the price.
		overlaySprite.alpha = 0 < slot.count && price <= player.energy_int ? 0f : 0.6f;
	}

	public void OnClick()
	{
		if (0 == id || 0 != team)
			return;

		if (CuteTowers.IsEnemyChooseMode)
		{
			PVPEnemy.thisStatic.StartBattlePVP(this);
			return;
		}

		// Replays press the slots themselves and spawn from the record.
		if (CuteTowers.isReplay || CuteTowers.IsEnemyVisitMode)
			return;

		if (CuteTowers.thisStatic.systemPlayer.unitSlots[id].count <= 0)
			return;

		CuteTowers.RequestSpawnUnit(id);
	}
}
