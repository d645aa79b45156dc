/*
 * Represents one leaderboard row. SetPlace shows the medal icon for places 1 to 3, or the numbered
 * badge and label beyond that. IsEmpty turns the row into a spacer that shows only its line. Every
 * frame, LateUpdate copies the background sprite's alpha onto every icon and label, so fading the
 * background fades the whole row.
 */
using UnityEngine;

public class UITownTopPlayersWindowEntry : MonoBehaviour
{
	public UISprite place1Icon;
	public UISprite place2Icon;
	public UISprite place3Icon;
	public UISprite placeNIcon;
	public UILabel placeLabel;
	public UILabel nameLabel;
	public UILabel attacksWon;
	public UILabel defencesWon;
	public UILabel rating;
	public UISprite line;

	[HideInInspector]
	public UISprite backgroundSprite;

	private bool isEmpty = false;

	private Color colorEmpty = new Color(0f, 0f, 0f, 0f);

	private float labelShadowAlpha = 0.627f;

	public bool IsEmpty
	{
		get
		{
			return isEmpty;
		}
		set
		{
			isEmpty = value;
			// Disables every sprite and label in the row, the line included, then re-enables only
			// the line for a spacer.
			this.GetComponent<UISprite>().enabled = !value;
			foreach (var sprite in GetComponentsInChildren<UISprite>())
			{
				sprite.enabled = !value;
			}
			foreach (var label in GetComponentsInChildren<UILabel>())
			{
				label.enabled = !value;
			}
			line.enabled = value;
		}
	}

	public void SetPlace(int place)
	{
		place1Icon.gameObject.SetActive(place == 1);
		place2Icon.gameObject.SetActive(place == 2);
		place3Icon.gameObject.SetActive(place == 3);
		placeNIcon.gameObject.SetActive(place > 3);
		// The badge sprite is drawn only for places 4 to 10; beyond that, only the number label
		// shows.
		placeNIcon.GetComponent<UISprite>().enabled = place < 11;
		placeLabel.gameObject.SetActive(place > 3);
		placeLabel.text = place.ToString();
		placeLabel.effectDistance = place < 10 ? new Vector2(0.8f, 1.3f) : new Vector2(1f, 1.3f);
		// Two-digit 10 is nudged and tightened to fit the badge.
		if (place == 10)
		{
			placeLabel.transform.localPosition = new Vector3(-1.5f, -3, 0);
			placeLabel.spacingY = -4;
		}
	}

	private void LateUpdate()
	{
		var alpha = backgroundSprite.alpha;
		place1Icon.alpha = alpha;
		place2Icon.alpha = alpha;
		place3Icon.alpha = alpha;
		placeNIcon.alpha = alpha;
		placeLabel.alpha = alpha;
		// The label shadow appears only once the row is nearly opaque; below that it is fully
		// transparent.
		placeLabel.effectColor = (alpha > 0.95f) ? new Color(0, 0, 0, labelShadowAlpha * alpha) : colorEmpty;
		nameLabel.alpha = alpha;
		attacksWon.alpha = alpha;
		defencesWon.alpha = alpha;
		rating.alpha = alpha;
		line.alpha = alpha;
	}

	private void Awake()
	{
		// The row's own sprite is the fade source read in LateUpdate.
		this.backgroundSprite = this.GetComponent<UISprite>();
	}
}
