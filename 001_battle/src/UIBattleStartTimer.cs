using System;
using UnityEngine;
using Rendering;

/// <summary>
/// Countdown before a fight (or before choosing or visiting an opponent). CuteTowers.Init holds
/// the simulation and calls Init; when time runs out the simulation is switched back on and the
/// battle clock is shown. The countdown waits while the flight camera has the view (the battle
/// camera is off then), and MockFlyingCamera shortens it when the flight ends. Afterwards the
/// label shows the battle's short messages.
/// </summary>
public class UIBattleStartTimer : MonoBehaviour
{
	const float startDelay = 5f;
	const float messageDuration = 2f;

	public UILabel timeLabel;

	[NonSerialized]
	public float time;

	private bool counting;
	private float messageTime;

	public void Init()
	{
		time = startDelay;
		counting = true;
		messageTime = 0f;
		timeLabel.text = Mathf.CeilToInt(time).ToString();
	}

	public void ReportWave(int waveIndex, bool last)
	{
		ShowMessage(last ? Localization.Get("BATTLE_LAST_WAVE") : string.Format(Localization.Get("BATTLE_WAVE"), waveIndex));
	}

	public void ReportShield4Enemy(int seconds)
	{
		ShowMessage(string.Format(Localization.Get("BATTLE_ENEMY_SHIELD"), seconds));
	}

	public void ReportSecondsLeft(int seconds)
	{
		ShowMessage(string.Format(Localization.Get("BATTLE_SECONDS_LEFT"), seconds));
	}

	private void ShowMessage(string text)
	{
		if (counting)
			return;

		timeLabel.text = text;
		messageTime = messageDuration;
	}

	void Update()
	{
		if (counting)
		{
			if (null != UIBattleCamera.thisStatic && !UIBattleCamera.thisStatic.enabled)
				return;

			// Game time: a pause (tutorial tooltips) holds the countdown.
			time -= Time.deltaTime;
			if (time > 0f)
			{
				timeLabel.text = Mathf.CeilToInt(time).ToString();
				return;
			}

			counting = false;
			ShowMessage(Localization.Get("BATTLE_FIGHT"));

			var cuteTowers = CuteTowers.thisStatic;
			cuteTowers.gameObject.SetActive(true);
			cuteTowers.enabled = true;

			var battleTimer = FindObjectOfType<UIBattleTimer>();
			if (null != battleTimer)
				battleTimer.Show();
			return;
		}

		if (messageTime > 0f)
		{
			messageTime -= Time.unscaledDeltaTime;
			if (messageTime <= 0f)
				timeLabel.text = string.Empty;
		}
	}
}
