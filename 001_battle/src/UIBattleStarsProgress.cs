using System;
using UnityEngine;

/// <summary>
/// HUD of the damage done to the enemy (percent) and the stars won so far. A new star flies in
/// through starAnimation and lights its slot when it lands.
/// </summary>
public class UIBattleStarsProgress : MonoBehaviour
{
	public UISlider progressSlider;
	public UILabel progressLabel;
	public UISprite[] stars;
	public UIBattleHUDStarAnimation starAnimation;

	[NonSerialized]
	public int starCount;

	public void SetProgress(int damagePercent)
	{
		progressSlider.value = damagePercent / 100f;
		progressLabel.text = damagePercent + "%";
	}

	/// <summary>
	/// count is the new total. Every earlier star lights at once, since a new flight cancels one
	/// still under way; only the newest flies.
	/// </summary>
	public void PlayStarAnimation(int count)
	{
		count = Mathf.Min(count, stars.Length);
		for (int i = 0; i < count - 1; i++)
		{
			stars[i].gameObject.SetActive(true);
		}

		if (count > starCount)
		{
			var star = stars[count - 1];
			var destination = starAnimation.transform.InverseTransformPoint(star.transform.position);
			starAnimation.PlayAnimation(destination, () => star.gameObject.SetActive(true));
		}

		starCount = count;
	}

	public void Clear()
	{
		starCount = 0;
		starAnimation.StopAnimation();
		foreach (var star in stars)
		{
			star.gameObject.SetActive(false);
		}
		SetProgress(0);
	}
}
