namespace models.content.town
{
	/// <summary>
	/// A crystal purchase option with its bonus and an isHot flag.
	/// ContentModel.Load copies only crystal, bonus and isHot from this into local products.
	/// </summary>
	public class InApp
	{
		public string id;
		public int crystal;
		public float price;
		public string currency;
		public int bonus;
		public bool isHot;
	}
}
