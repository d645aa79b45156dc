/*
 * Starts a battle from the quest info window when tapped. A helper also checks whether crystals
 * can cover missing gold and food before starting.
 */
using models.user;

using UnityEngine;


public class StartBattleOnTap : MonoBehaviour {
    public QuestInfoWindow questInfoWindow;

    public StartBattleOnTap() {
    }

    void OnClick() {
        questInfoWindow.StartBattle();
    }

    /// <summary>
    /// A non-negative remainder means the exchange is affordable, so resources are refreshed and
    /// the battle starts. Otherwise the shortfall is offered for purchase as a positive crystal
    /// count.
    /// </summary>
    private void ConvertWindowCallback(int needGold, int needFood) {
        var crystalsLeft = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needGold, needFood, 0, 0);
        if (crystalsLeft >= 0) {
            var wallet = UserModel.Instance.wallet;
            PlayerTownStructure.thisStatic.ResourceCountUpdate(wallet);
            questInfoWindow.StartBattle();
        } else {
            PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-crystalsLeft);
        }
    }
}
