using UnityEngine;

/// <summary>
/// The battle speed button. Each tap moves to the next of TimeManager.states, shown as
/// "x" + visual_states[i]; CuteTowers fills both arrays before the fight (1.5 and 2 shown as x1
/// and x2, plus 3 in replays).
/// </summary>
public class UIBattleTimeScaleSwitch : MonoBehaviour
{
	public static int[] visual_states = new int[] { 1, 2 };

	public UILabel label;

	private int state;

	void Start()
	{
		Apply(0);
	}

	void OnClick()
	{
		Apply((state + 1) % TimeManager.states.Length);
	}

	private void Apply(int index)
	{
		state = index;
		TimeManager.time_scale = TimeManager.states[state];
		// A paused game stays paused; Unpause brings the new speed.
		if (0f != Time.timeScale)
			Time.timeScale = TimeManager.time_scale;
		label.text = "x" + visual_states[state];
	}
}
