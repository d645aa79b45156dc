/// <summary>
/// State of a campaign mission on the adventure map.
/// </summary>
public enum MissionStatus
{
	Locked,
	Available,
	Done
}
