/*
 * Collects wood; all behavior comes from CollectCommandBase with ResourceType.Wood.
 */
using models.user;

namespace Command.user
{
	public class WoodCollectCommand : CollectCommandBase
	{
		public WoodCollectCommand() : base(ResourceType.Wood)
		{
		}
	}
}
