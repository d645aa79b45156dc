/// <summary>
/// Prompts the town shows one at a time once the screen is free. A higher value goes first.
/// </summary>
public enum GUIEvent
{
	ReplenishYourArmy,
	PvpQuestCollect,
	PveQuestCollect,
	YouHaveBeenAttacked,
	TutorialEnd,
	SeasonEnd,
	ReleaseNotes
}
