/*
 * Fills stone by the given percent through FillCommandBase.
 */
using models.user;

namespace Command.user
{
	public class StoneFillCommand : FillCommandBase
	{
		public StoneFillCommand(int percent) : base(ResourceType.Stone, percent)
		{
		}
	}
}
