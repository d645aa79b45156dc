/*
 * Counts down to the user's defense date, updating the label about once per second of real time.
 */
using UnityEngine;
using models.user;

public class ShieldStructure : MonoBehaviour {
	public long currentValue;
	public UIButton button;
	public UILabel currentValueLabel;
	
	private float elapsed;
	
	public void Refresh() {
		currentValue = UserModel.Instance.defenseDate;
	}
	
	void Awake() {
		elapsed = 0;
		currentValue = UserModel.Instance.defenseDate;
	}
	
	void Update() {
		elapsed += RealTime.deltaTime;
		if(elapsed > 1) {
			elapsed = 0;
			// The difference is divided by 1000 and floored at 0, so 90500 gives 90 seconds; a
			// result of 0 shows dashes.
			int sec = (int)Mathf.Max(0, (currentValue - Server.Now) / 1000f);
			if(sec == 0) {
				currentValueLabel.text = "-------";
			}
			else {
				currentValueLabel.text = sec.SecondsToHourMinutesString();
			}
		}
	}
}
