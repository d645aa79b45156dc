/*
 * On click, opens InsightCenter's Funzay view at the new-support path.
 */
using UnityEngine;

public class ShowFeedbackWindowOnTap : MonoBehaviour {
	void OnClick() {
        InsightCenter.Funzay.ShowFunzay("/support/new");
	}
}
