/*
 * On click, shows the privacy policy in the town's terms and privacy window.
 */
using UnityEngine;

public class ShowPrivacyPolicyOnTap : MonoBehaviour {
	void OnClick() {
		PlayerTownStructure.thisStatic.termsAndPrivacyWindow.ShowPrivacyPolicy();
	}
}
