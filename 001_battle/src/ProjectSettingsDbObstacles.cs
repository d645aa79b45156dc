/// <summary>
/// Resources paths of the battle obstacle prefabs, indexed by Obstacle.id. BattleEngine tries the
/// path with "_night" first on odd scene ids. 12 to 14 are the pieces the engine builds from a
/// defence layout: a lone obstacle, the fence between two, and an obstacle joined by a fence.
/// </summary>
public static class ProjectSettingsDbObstacles
{
	public static readonly string[] prefabs =
	{
		"Obstacles/Obstacle 0", "Obstacles/Obstacle 1", "Obstacles/Obstacle 2", "Obstacles/Obstacle 3",
		"Obstacles/Obstacle 4", "Obstacles/Obstacle 5", "Obstacles/Obstacle 6", "Obstacles/Obstacle 7",
		"Obstacles/Obstacle 8", "Obstacles/Obstacle 9", "Obstacles/Obstacle 10", "Obstacles/Obstacle 11",
		"Obstacles/Fence/Fence single",
		"Obstacles/Fence/Fence mid",
		"Obstacles/Fence/Fence end",
	};
}
