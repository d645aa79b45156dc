/*
 * Each time the window is enabled, test battles hide the retreat button and center the continue
 * button. Otherwise retreat is shown and continue moves right to x 95.
 */
using UnityEngine;

public class UIBattlePauseWindow : MonoBehaviour
{
	public UIButton retreatButton;
	public UIButton continueButton;

	void OnEnable()
	{
		if(DefenseSceneReferences.is_test_battle)
		{
			retreatButton.gameObject.SetActive(false);
			continueButton.transform.localPosition = new Vector3(0f, -112, 0);
		}
		else
		{
			retreatButton.gameObject.SetActive(true);
			continueButton.transform.localPosition = new Vector3(95f, -112, 0);
		}
	}
}
