/*
 * Collects food; all behavior comes from CollectCommandBase with ResourceType.Food.
 */
using models.user;

namespace Command.user
{
	public class FoodCollectCommand : CollectCommandBase
	{
		public FoodCollectCommand() : base(ResourceType.Food)
		{
		}
	}
}
