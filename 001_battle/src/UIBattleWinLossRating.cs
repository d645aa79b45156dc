using UnityEngine;

using Rendering;

/// <summary>
/// Choose mode panel with the rating a win gives and a loss takes. PVPEnemy moves it off screen
/// (x mirrored about -300) and slides it in and out with the enemy info.
/// </summary>
public class UIBattleWinLossRating : MonoBehaviour
{
	public UILabel winLabel;
	public UILabel lossLabel;

	public void Set()
	{
		winLabel.text = (CuteTowers.battle.rewardRating ?? 0).ToString();
		lossLabel.text = (CuteTowers.battle.loseRating ?? 0).ToString();
	}

	public void TweenIn()
	{
		Slide(1f);
	}

	public void TweenOut()
	{
		Slide(0.5f);
	}

	/// <summary>
	/// Moves to -300 minus the current local position, so each call undoes the previous one, in
	/// real time so a pause does not stop it.
	/// </summary>
	private void Slide(float duration)
	{
		TweenPosition twPos = TweenPosition.Begin(gameObject, duration, new Vector3(-300f, 0f) - gameObject.transform.localPosition);
		twPos.from = gameObject.transform.localPosition;
		twPos.ignoreTimeScale = true;
		twPos.style = UITweener.Style.Once;
		twPos.method = UITweener.Method.EaseIn;
	}
}
