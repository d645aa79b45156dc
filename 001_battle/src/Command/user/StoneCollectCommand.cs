/*
 * Collects stone; all behavior comes from CollectCommandBase with ResourceType.Stone.
 */
using models.user;

namespace Command.user
{
	public class StoneCollectCommand : CollectCommandBase
	{
		public StoneCollectCommand() : base(ResourceType.Stone)
		{
		}
	}
}
