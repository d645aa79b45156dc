using UnityEngine;

/// <summary>
/// The leaderboards window of the town and the battle: the top players list of
/// UITownTopPlayersWindow, and a page with the league rules that the season tutorial opens.
/// </summary>
public class Leaderboards_Window : UITownTopPlayersWindow
{
	public GameObject rulesPage;

	public new void Show()
	{
		rulesPage.SetActive(false);
		base.Show();
	}

	public void ShowRules()
	{
		rulesPage.SetActive(true);
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
	}
}
