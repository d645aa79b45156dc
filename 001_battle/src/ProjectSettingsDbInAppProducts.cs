using System.Collections.Generic;

/// <summary>
/// The crystal packs sold in the shop, in shop order. The store sku, name and picture are local;
/// the crystals, bonus and hot flag come with the content, matched by position.
/// </summary>
public static class ProjectSettingsDbInAppProducts
{
	public class InAppProduct
	{
		public string sku;
		public string name;
		public string sprite;
		/// <summary>
		/// The store's price text; empty until the store gives one.
		/// </summary>
		public string price = string.Empty;
		public int crystals;
		public int bonus;
		public bool isHot;

		public int crystalsTotal
		{
			get
			{
				return crystals + bonus;
			}
		}

		public InAppProduct(int position)
		{
			sku = "crystals_" + position;
			name = "Crystal pack " + position;
			sprite = "crystals_pack_" + position;
		}
	}

	public static List<InAppProduct> inAppProductListCrystals = new List<InAppProduct>
	{
		new InAppProduct(1),
		new InAppProduct(2),
		new InAppProduct(3),
		new InAppProduct(4),
		new InAppProduct(5),
		new InAppProduct(6),
	};

	/// <summary>
	/// Positions are 1-based.
	/// </summary>
	public static InAppProduct GetProductByPosition(int position)
	{
		return inAppProductListCrystals[position - 1];
	}

	/// <summary>
	/// The first pack whose crystals with bonus make amount, or null.
	/// </summary>
	public static InAppProduct GetProductByCrystalAmount(int amount)
	{
		foreach (InAppProduct product in inAppProductListCrystals)
		{
			if (product.crystalsTotal == amount)
				return product;
		}
		return null;
	}
}
