/// <summary>
/// The collectable resources. The values index the per-resource tables (collect buildings, badge
/// colours, collected flags) and go into the collect and fill paths as numbers.
/// </summary>
public enum ResourceType
{
	Gold = 0,
	Food = 1,
	Wood = 2,
	Stone = 3
}
