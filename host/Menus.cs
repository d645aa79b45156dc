// The start (host): the town's menus as the town scene holds them, where the generic builder can't guess
// their layout: the achievements, profile, shop and terms windows with their entry prefabs, grids and
// tabs, the player menu pop-up, and the settings window with its rows (opened by the HUD's settings
// button, as the scene wires it); Scenes.Town calls Windows before FillAll (FillAll fills the rest of
// their fields) and Settings after.
using UnityEngine;
using static Host.Builder;

namespace Host
{
	public static class Menus
	{
		public static void Windows(PlayerTownStructure town)
		{
			town.achievementsWindow = Achievements();
			town.profileWindow = Profile();
			town.shopWindow = Shop();
			town.termsAndPrivacyWindow = NewWindow<UITownTermsAndPrivacyWindow>("Terms and privacy window");
			town.termsAndPrivacyWindow.labelPrefab = Child<UILabel>(town.termsAndPrivacyWindow, "Text");
			With<UIPanel>(town.termsAndPrivacyWindow.labelPrefab);
			town.termsAndPrivacyWindow.labelScrollView = ScrollView(town.termsAndPrivacyWindow);
			town.releaseNoteWindow = NewWindow<ReleaseNoteWindow>("Release note window");
			town.releaseNoteWindow.slideScrollView = ScrollView(town.releaseNoteWindow);
			town.releaseNoteWindow.slideGrid = Child<UIGrid>(town.releaseNoteWindow.slideScrollView, "Slides");
			for (int i = 1; i <= 3; i++)
			{
				ReleaseNoteSlideNextButton next = Child<ReleaseNoteSlideNextButton>(Child<ReleaseNoteSlide>(town.releaseNoteWindow.slideGrid, "Slide " + i), "Next button");
				next.scrollView = town.releaseNoteWindow.slideScrollView;
				next.lastSlide = i == 3;
				With<ResourceStructure>(next.ratingObject);
			}
			Root<PopUps>("Pop-ups").transform.SetParent(town.transform, false);
			Add<UIPanel>(Find<PopUps>());
		}

		// After FillAll: what the code finds by tag or reaches through a component of a field.
		public static void Settings(PlayerTownStructure town)
		{
			foreach (UITownMapBuildingStructure building in Object.FindObjectsOfType<UITownMapBuildingStructure>())
				building.buildingCaptionPrefab.tag = "buildingLabel";
			Object.Destroy(town.shopWindow.crystalShop.battlePlayer.gameObject);
			town.shopWindow.crystalShop.battlePlayer = null;
			town.nameChooseWindow.keyboard.gameObject.SetActive(false);
			With<LinkFacebookGetNameOnTap>(town.nameChooseWindow.facebookButton);
			With<LinkTwitterGetNameOnTap>(town.nameChooseWindow.twitterButton);
			UITownProfileWindow profile = town.profileWindow;
			foreach (Component template in new Component[] { profile.unitPrefab, profile.towerPrefab, profile.spellPrefab, profile.tournamentPrefab, profile.achievementPrefab.transform })
				template.gameObject.SetActive(false);
			// The achievement template in its table, hidden with it when the profile has none.
			profile.achievementPrefab.transform.SetParent(profile.achievementsTable.transform, false);
			Find<PopUps>().playerMenu.gameObject.SetActive(false);

			Transform right = town.transform.Find("HUD bottom right") ?? town.transform;
			Window settings = NewWindow<Window>("Settings window");
			Transform rows = settings.transform;
			Child<ToggleBuildingCaptionsOnTap>(rows, "Captions button");
			Child<UILabel>(Child<UITownSettingsLanguageButton>(rows, "Language button"), "Label");
			Child<UITownSettingsFacebook>(rows, "Facebook");
			Child<UITownSettingsTwitter>(rows, "Twitter");
			Child<ShowPrivacyPolicyOnTap>(rows, "Privacy button");
			Child<ShowTermsOfServiceOnTap>(rows, "Terms button");
			Child<ShowFeedbackWindowOnTap>(rows, "Feedback button");
			Child<ShowInsightCenterOnTap>(rows, "Insight center button");
			EventDelegate.Add(Child<UIButton>(right, "Settings button").onClick, () => Find<WindowsPanel>().Activate(settings));
			Add<DragonWarlodsFzObserver>(Root<DragonWarlodsFzProvider>("Insight center"));
			Root<FingerGestures>("FingerGestures");
		}

		// A window of the windows panel, hidden until the code activates it.
		static T NewWindow<T>(string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(Find<WindowsPanel>().transform, false);
			go.SetActive(false);
			if (typeof(T) != typeof(Window))
				go.AddComponent<Window>();
			return go.AddComponent<T>();
		}

		// A scroll view (with its clipping panel) inside the window.
		static UIScrollView ScrollView(Component window)
		{
			UIScrollView view = Child<UIScrollView>(window, "Scroll view");
			With<UIPanel>(view);
			return view;
		}

		// The window's tabs: toggles of one group, the first one on.
		static T[] Tabs<T>(Component window, int n, int group) where T : Component
		{
			var tabs = new T[n];
			for (int i = 0; i < n; i++)
			{
				tabs[i] = Child<T>(window, "Tab " + (i + 1));
				UIToggle toggle = With<UIToggle>(tabs[i]);
				toggle.group = group;
				toggle.value = i == 0;
			}
			return tabs;
		}

		static UITownAchievementsWindow Achievements()
		{
			var window = NewWindow<UITownAchievementsWindow>("Achievements window");
			window.grid = Child<UIGrid>(ScrollView(window), "Grid");
			window.tabs = Tabs<UITownAchievementsWindowTab>(window, 3, 1);
			var entry = EngineLoop.NewPrefab("Entry").AddComponent<UITownAchievementsWindowEntry>();
			entry.claimButton = Child<UIButton>(entry, "Claim button");
			var claim = entry.claimButton.gameObject.AddComponent<UITownAchievementClaimReward>();
			claim.entry = entry;
			Fill(entry, true, 0);
			claim.rewardObject = entry.rewardsObject;
			claim.claimCrystalsWidget = claim.claimCrystalsLabel = Child<UILabel>(entry, "Claimed crystals");
			window.entryPrefab = entry;
			return window;
		}

		static UITownProfileWindow Profile()
		{
			var window = NewWindow<UITownProfileWindow>("Profile window");
			window.scrollTable = Child<UITable>(ScrollView(window), "Table");
			window.achievementPrefab = Child<UITownProfileWindowAchievementsEntry>(window, "Achievement prefab").gameObject;
			return window;
		}

		// The shop: one tab and page per ShopResourceType; the crystal page lists a pack in each entry
		// of its two layouts (only the second is shown).
		static UITownShopWindow Shop()
		{
			var window = NewWindow<UITownShopWindow>("Shop window");
			window.tabs = Tabs<UITownShopTab>(window, 1, 2);
			var go = new GameObject("Crystal page");
			go.transform.SetParent(window.transform, false);
			UITownCrystalShopWindow crystals = window.crystalShop = go.AddComponent<UITownCrystalShopWindow>();
			window.pages = new[] { go };
			crystals.crystalScrollView = ScrollView(crystals);
			crystals.layout1 = Child<Transform>(crystals.crystalScrollView, "Layout 1").gameObject;
			crystals.layout2 = Child<Transform>(crystals.crystalScrollView, "Layout 2").gameObject;
			crystals.crystalButtonGrid1 = Child<UIGrid>(crystals.layout1.transform, "Grid");
			crystals.crystalButtonGrid2 = Child<UIGrid>(crystals.layout2.transform, "Grid");
			CrystalEntries(crystals);
			return window;
		}

		// A crystal shop's entries, one for each pack in each of its two layouts.
		public static void CrystalEntries(UITownCrystalShopWindow crystals)
		{
			for (int i = 1; i <= ProjectSettingsDbInAppProducts.inAppProductListCrystals.Count; i++)
			{
				With<BoxCollider>(Child<UITownCrystalShopWindowEntryLayout1>(crystals.crystalButtonGrid1, "Entry " + i));
				With<BoxCollider>(Child<UITownCrystalShopWindowEntryLayout2>(crystals.crystalButtonGrid2, "Entry " + i));
			}
		}
	}
}
