/*
 * Fills food by the given percent through FillCommandBase.
 */
using models.user;

namespace Command.user
{
	public class FoodFillCommand : FillCommandBase
	{
		public FoodFillCommand(int percent) : base(ResourceType.Food, percent)
		{
		}
	}
}
