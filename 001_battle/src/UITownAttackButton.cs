
/*
 * Attack button that checks the player's army before opening the map. With no hired units it shows
 * the no-units hint, and once per session it warns about a hand that is not full. Otherwise it
 * opens the name window when a name is required, or refreshes unlocked levels and opens the map
 * chooser.
 */
using System;

using models.content;
using models.user.building;

using UnityEngine;


public class UITownAttackButton : MonoBehaviour {

    void OnClick() {
        var user = models.user.UserModel.Instance;
        var wp = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        if (user.GetHiredUnits().Count == 0) {
            CoroutineHandler.StartCoroutine_Static(DbShowMeHow.NoUnitsForBattle(false));
            return;
        } else {
            var tower = user.GetBuildingWithId(1);
            // The warning requires no tutorial, a hand that is not full, building 1 below grade 3,
            // and no earlier warning.
            if (!PlayerTownStructure.IsTutorial && !user.IsPlayerHandFull && tower.grade<3 && !PlayerTownStructure.thisStatic.wasUnitCountWarningShown) {
                PlayerTownStructure.thisStatic.wasUnitCountWarningShown = true;
                CoroutineHandler.StartCoroutine_Static(DbShowMeHow.NoUnitsForBattle(true));
                return;
            }
        }

        if (ProjectSettingsDbAchievements.GetMetric(4, null) > 0
            && string.IsNullOrEmpty(user.name))
        {
            wp.Activate(PlayerTownStructure.thisStatic.nameChooseWindow.GetComponent<Window>(), null);
        } else {
            MockMapUnlocker.RefreshUnlockedLevels();
            wp.Activate(PlayerTownStructure.thisStatic.mapChooserWindow, null);
        }
    }
}
