/*
 * Builds the spell tower shop and sends the purchases when the shop closes. Awake creates one
 * entry for each of the first four spell ids of building 6 under the grid. OnEnable refreshes the
 * entries, and OnDisable sends a BuySpellCommand for each entry with a pending countToBuy.
 */
using DevToDev;
using UnityEngine;
using Command.user;

public class UITownSpellTowerWindow : MonoBehaviour 
{
	public						UITownSpellTowerWindowShopEntry	shopEntryPrefab		= null;
	public						UIGrid							grid				= null;

	[HideInInspector]
	public						UITownSpellTowerWindowShopEntry[]	shopEntries		= null;
	
	public void Show(bool showBackButton = false) {
		var window = GetComponent<Window>();
		window.useBackButton = showBackButton;
		GameObject.FindObjectOfType<WindowsPanel>().Activate(window, null);
	}
	
	private void Awake() {
		// The array always holds four entries and reads spellIds[0] to [3], so the tower must list
		// at least four spells.
		shopEntries = new UITownSpellTowerWindowShopEntry[4];
		
		var spellsTower = models.user.UserModel.Instance.GetBuildingWithId(6);
		
		int[] spellIds = spellsTower.GetAllSpells();
		for (int i = 0; i < shopEntries.Length; ++i) {
			int id = spellIds[i];
			
			UITownSpellTowerWindowShopEntry shopEntry = Instantiate(shopEntryPrefab) as UITownSpellTowerWindowShopEntry;
			shopEntry.name = string.Format("Entry {0}", i + 1);
			shopEntry.transform.parent	  				= grid.transform;
			shopEntry.transform.localScale 				= Vector3.one;
			shopEntry.transform.localRotation			= Quaternion.identity;
			shopEntry.transform.localPosition  			= new Vector3(45, -5, 0);
			shopEntry.Set(id);
			shopEntry.gameObject.SetActive(true);
			
			shopEntries[i] = shopEntry;
		}
		grid.repositionNow = true;
	}
	
	private void OnEnable() {
		foreach (var shopEntry in shopEntries) {
			shopEntry.Refresh();
		}
	}
	
	private void OnDisable() {
		foreach (var shopEntry in shopEntries) {
			if (shopEntry.countToBuy > 0) {
				BuySpellCommand cmd = new BuySpellCommand(shopEntry.id, shopEntry.countToBuy);
				// The count is cleared before the command runs, so a later disable doesn't send
				// the same purchase again.
				shopEntry.countToBuy = 0;
				
				cmd.Run(() => {
					return true;
				}, (result) => {
					PlayerTownStructure.thisStatic.ResourceCountUpdate (models.user.UserModel.Instance.wallet);
					if(result.count > 0 && models.user.UserModel.Instance != null  &&  !PlayerTownStructure.IsTutorial  &&  !models.user.UserModel.Instance.tester)
                    {
                        // One purchase event is sent for the whole batch, then one spell event for
                        // each unit bought.
                        DevToDevSDK.InAppPurchase("buyTown", "spell", result.count, result.crystal, "crystals");
						for(int i=0; i<result.count; i++)
						{
                            ProjectSettingsDbAnalytics.NewEvent_Spells("townPurchased", result.spellId);
						}
                    }
				}, (error) => {
					// On failure the crystal animation is finished and the counters are re-read
					// from the wallet before the error is shown.
					PlayerTownStructure.thisStatic.crystals.FinishAnimation();
					PlayerTownStructure.thisStatic.ResourceCountUpdate (models.user.UserModel.Instance.wallet);
					error.Show();
				});
			}
		}
	}
}
