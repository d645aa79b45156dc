/*
 * On click, shows the terms of service in the town's terms and privacy window.
 */
using UnityEngine;

public class ShowTermsOfServiceOnTap : MonoBehaviour {
	void OnClick() {
		PlayerTownStructure.thisStatic.termsAndPrivacyWindow.ShowTermsOfService();
	}
}
