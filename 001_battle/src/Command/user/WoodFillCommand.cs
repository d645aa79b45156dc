/*
 * Fills wood by the given percent through FillCommandBase.
 */
using models.user;

namespace Command.user
{
	public class WoodFillCommand : FillCommandBase
	{
		public WoodFillCommand(int percent) : base(ResourceType.Wood, percent)
		{
		}
	}
}
