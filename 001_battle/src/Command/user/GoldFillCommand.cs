/*
 * Fills gold by the given percent through FillCommandBase.
 */
using models.user;

namespace Command.user
{
	public class GoldFillCommand : FillCommandBase
	{
		public GoldFillCommand(int percent) : base(ResourceType.Gold, percent)
		{
		}
	}
}
