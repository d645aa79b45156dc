namespace models.content.town
{
	/// <summary>
	/// A crystal purchase option with its bonus and an isHot flag.
	/// </summary>
	public class InApp
	{
		public int	crystal;
		public int	bonus;
		public bool	isHot;
	}
}
