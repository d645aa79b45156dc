namespace models.content.town
{
	/// <summary>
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
