using battle.Common;

namespace battle.Pathfinding
{
	// An interface that is void of any game engine primitives (such as Vector3), to use for pathinding libraries
	public interface IHeuristicDelegate
	{
		/// <summary>
		/// Returns the heuristic cost for an integer direction.
		/// </summary>
		int invoke(Vector2i direction);
	}
}
