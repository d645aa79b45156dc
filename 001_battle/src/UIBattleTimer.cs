using System;
using UnityEngine;
using battle;
using Rendering;

/// <summary>
/// Battle clock. Its label stays hidden until UIBattleStartTimer has counted down and calls Show,
/// which also raises OnDelay. It then shows the time left of the fight, or of choosing or visiting
/// an opponent.
/// </summary>
public class UIBattleTimer : MonoBehaviour
{
	public UILabel timeLabel;

	public event Action OnDelay;

	public void Show()
	{
		timeLabel.gameObject.SetActive(true);
		if (null != OnDelay)
			OnDelay();
	}

	void Update()
	{
		var cuteTowers = CuteTowers.thisStatic;
		if (!timeLabel.gameObject.activeSelf || null == cuteTowers || null == cuteTowers.battleEngine)
			return;

		// Both limits count engine ticks, ticks_per_second of them a second.
		int ticksLeft;
		if (CuteTowers.IsEnemyVisitMode || CuteTowers.IsEnemyChooseMode)
		{
			ticksLeft = CuteTowers.timeLimit - cuteTowers.ticks;
		}
		else
		{
			var checkWinner = cuteTowers.battleEngine.systemCheckWinner;
			ticksLeft = checkWinner.timeLimit - checkWinner.ticks;
		}
		int seconds = Mathf.Max(0, ticksLeft) / BattleEngine.ticks_per_second;
		timeLabel.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}
}
