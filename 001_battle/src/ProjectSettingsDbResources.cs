using UnityEngine;
using models.user;

/// <summary>
/// Resource icons and the exchange of crystals for missing resources. One crystal buys as much of
/// a resource as the town content's xPerCrystal table gives for the castle's grade (grade 1 reads
/// entry 0; grades past the table read its last entry).
/// </summary>
public static class ProjectSettingsDbResources
{
	/// <summary>
	/// Indexed by ResourceType: gold, food, wood, stone.
	/// </summary>
	public static readonly string[] bigIcons = { "bigIcon_gold", "bigIcon_food", "bigIcon_wood", "bigIcon_stones" };

	/// <summary>
	/// Crystals that buy these amounts, each resource rounded up on its own. For example with 100
	/// gold per crystal, 250 gold costs 3 crystals.
	/// </summary>
	public static int GetCrystalsPrice(int gold, int food, int wood, int stone)
	{
		var town = models.content.town.TownModel.Instance;
		int castleGrade = UserModel.Instance.GetBuildingWithId(1).grade;
		return Price(gold, town.goldPerCrystal, castleGrade)
			+ Price(food, town.foodPerCrystal, castleGrade)
			+ Price(wood, town.woodPerCrystal, castleGrade)
			+ Price(stone, town.stonePerCrystal, castleGrade);
	}

	/// <summary>
	/// The player's crystals less the price of the missing amounts; a negative result is the
	/// number of crystals the player lacks.
	/// </summary>
	public static int GetRemainedCrystalsAfterExchange(int gold, int food, int wood, int stone)
	{
		return UserModel.Instance.wallet.crystal - GetCrystalsPrice(gold, food, wood, stone);
	}

	private static int Price(int amount, int[] perCrystal, int castleGrade)
	{
		if (amount <= 0)
		{
			return 0;
		}
		int rate = perCrystal[Mathf.Clamp(castleGrade - 1, 0, perCrystal.Length - 1)];
		return Mathf.CeilToInt((float)amount / rate);
	}
}
