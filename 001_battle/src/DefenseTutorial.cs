/*
 * Chooses which tooltip system the defense scene uses when it starts. In battle, or outside the
 * town tutorial, battle tooltips are shown and this object deactivates itself, which DefenseWaves
 * reads as no tutorial. Otherwise the editor tooltips become the global TooltipSystem and tutorial
 * tracking starts.
 */
using UnityEngine;

public class DefenseTutorial : MonoBehaviour
{
	public TooltipSystem tooltipSystemBattle;
	public TooltipSystem tooltipSystemEditor;
	
	public DefenseConstructorHUD defenseHUD;

	void Start()
	{
		TutorialActions.versionBeforeTutorial = models.user.UserModel.Instance.version;

		if (DefenseSceneReferences.is_battle || !PlayerTownStructure.IsTutorial)
		{
			if (null != tooltipSystemBattle)
			{
                tooltipSystemBattle.gameObject.SetActive(true);
			}
			if (null != tooltipSystemEditor)
			{
				tooltipSystemEditor.gameObject.SetActive(false);
			}

			gameObject.SetActive(false);
		}
		else
		{
			if (null != tooltipSystemBattle)
			{
				tooltipSystemBattle.gameObject.SetActive(false);
			}
			if (null != tooltipSystemEditor)
			{
				tooltipSystemEditor.gameObject.SetActive(true);
			}
		
			TooltipSystem.thisStatic = this.tooltipSystemEditor;
			CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_DefenseTutorial());
		}

	}
}
