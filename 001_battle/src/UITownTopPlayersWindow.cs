/*
 * Builds the leaderboard window. Show clears the previous rows, hides the list, activates the
 * window and fades in the loader; the leaderboard is requested only when that fade ends. The
 * result adds rows numbered from 1 for top players and, if there are nearby players, a spacer row
 * followed by rows carrying their own ranks. Rows are then positioned by hand and the list springs
 * to the top. The loader fades out, and each row's background fades in one after another, which
 * every entry mirrors onto its icons and labels.
 */
using System.Collections.Generic;
using models.user;
using UnityEngine;

public class UITownTopPlayersWindow : MonoBehaviour
{
	public UITownTopPlayersWindowEntry entryPrefab;
	public GameObject Loader;

	private List<UITownTopPlayersWindowEntry> entries = new List<UITownTopPlayersWindowEntry>();
	private UIGrid grid;
	private UIScrollView scrollView;
	private string playerName;
	/// <summary>
	/// Index 1 colors the current player's name; index 0 colors everyone else's.
	/// </summary>
	private Color[] playerNameColors = new Color[] { new Color(0.32941177f, 0.43529412f, 0.07450981f, 1), new Color(0.61960787f, 0.20784314f, 0.11372549f, 1f) };

	public void Show()
	{
		if (entries != null)
		{
			foreach(var entry in entries)
			{
				Destroy(entry.gameObject);
			}
			
			entries.Clear();
		}
		
		if (grid == null)
		{
			grid = entryPrefab.transform.parent.GetComponent<UIGrid>();
		}
		
		if (scrollView == null)
		{
			scrollView = grid.transform.parent.GetComponent<UIScrollView>();
		}
		
		if (playerName == null)
		{
			// Cached on first Show, so a later rename is not reflected.
			playerName = UserModel.Instance.name;
		}
		
		scrollView.GetComponent<UIPanel>().alpha = 0;
		Loader.GetComponent<UIPanel>().alpha = 0;
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
		var loaderTweener = TweenAlpha.Begin(Loader, 0.35f, 1);
		loaderTweener.from = 0;
		// The curve reaches full opacity at 10% of the duration and holds there.
		loaderTweener.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(1, 1));
		// Added as one-shot, so repeated Show calls do not stack leaderboard requests.
		EventDelegate.Add(loaderTweener.onFinished, () => GetLeaderboard(), true);
	}

	private void GetLeaderboard()
	{
		var cmd = new LeaderboardCommand();
		cmd.Run(null, result =>
		{
			var leaders = result.topPlayers;
			var neighbours = result.players;

			var i = 0;
			foreach (var leader in leaders)
			{
				// Top players are numbered 1, 2, 3... in the order the result lists them.
				i++;
				AddEntry(i, leader.name, leader.pvpWon, leader.defWin, leader.rating);
			}

			if (neighbours.Count > 0)
			{
				AddEmptyEntry();

				foreach (var neighbour in neighbours)
				{
					AddEntry(neighbour.rank, neighbour.name, neighbour.pvpWon, neighbour.defWin, neighbour.rating);
				}
			}

			GridReposition();
			ScrollToTop();
			
			var tweenAlpha = TweenAlpha.Begin(Loader, 0.6f, 0);
			tweenAlpha.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
			scrollView.GetComponent<UIPanel>().alpha = 1;

			// Staggers the fades: the first row starts at 0.55 s, the second at 0.70 s, the third
			// at 0.85 s.
			var delay = 0.55f;
			foreach (var entry in entries)
			{
				var tween = TweenAlpha.Begin(entry.backgroundSprite.gameObject, 0.25f, 1);
				tween.delay = delay;
				delay += 0.15f;
			}
		}, null);
	}

	private void AddEntry(int place, string name, int attacks, int defenses, int rating, bool empty = false)
	{
		var newEntry = (UITownTopPlayersWindowEntry)Instantiate(entryPrefab);
		// The zero-padded position ("Entry 001") keeps the child names in row order.
		newEntry.gameObject.name = "Entry " + (entries.Count + 1).ToString("d3");
		newEntry.transform.parent = grid.transform;
		newEntry.transform.localPosition = Vector3.zero;
		newEntry.transform.localRotation = Quaternion.identity;
		newEntry.transform.localScale = Vector3.one;
		newEntry.gameObject.SetActive(true);

		newEntry.backgroundSprite.alpha = 0;
		newEntry.SetPlace(place);
		newEntry.nameLabel.text = name;
		// Matching is by name alone, so any row with the same name as the player is highlighted
		// too.
		newEntry.nameLabel.color = playerName == name ? playerNameColors[1] : playerNameColors[0];
		newEntry.attacksWon.text = attacks.ToString();
		newEntry.defencesWon.text = defenses.ToString();
		newEntry.rating.text = rating.ToString();

		entries.Add(newEntry);
	}
	
	private void AddEmptyEntry()
	{
		var newEntry = (UITownTopPlayersWindowEntry)Instantiate(entryPrefab);
		newEntry.gameObject.name = "Entry " + (entries.Count + 1).ToString("d3");
		newEntry.transform.parent = grid.transform;
		newEntry.transform.localPosition = Vector3.zero;
		newEntry.transform.localRotation = Quaternion.identity;
		newEntry.transform.localScale = Vector3.one;
		newEntry.gameObject.SetActive(true);

		newEntry.backgroundSprite.alpha = 0;
		newEntry.IsEmpty = true;

		entries.Add(newEntry);
	}

	private void GridReposition()
	{
		float lastY = 0;
		foreach(var entry in grid.GetComponentsInChildren<UITownTopPlayersWindowEntry>())
		{
			if (entry.IsEmpty)
			{
				// The spacer takes half a cell and sits a quarter cell higher. With cellHeight 40,
				// two rows at 0 and -40 put the spacer at -70 and the next row at -100.
				entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, lastY + grid.cellHeight * 0.25f, entry.transform.localPosition.z);
			}
			else
			{
				entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, lastY, entry.transform.localPosition.z);
			}

			lastY -= (entry.IsEmpty ? grid.cellHeight / 2f : grid.cellHeight);
		}
	}

	private void ScrollToTop()
	{
		var positionAnim = scrollView.GetOrAddComponent<SpringPanel>();
		// Springs the scroll view to 160 units up.
		positionAnim.target = Vector3.up * 160;
		positionAnim.strength = 100;
		positionAnim.enabled = true;
	}
}
