/*
 * Collects gold; all behavior comes from CollectCommandBase with ResourceType.Gold.
 */
using models.user;

namespace Command.user
{
	public class GoldCollectCommand : CollectCommandBase
	{
		public GoldCollectCommand() : base(ResourceType.Gold)
		{
		}
	}
}
