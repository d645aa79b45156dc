// The town's menus, each from its tap in the town to its result against the game server stand-in:
// achievements, the profile from the player menu, the name, gifts, the crystal shop, settings, social
// links, the support overlay, release notes, the back key's close window and the ping; then the rules
// under them (achievement display selection, the name check, settings kept over a restart).
using System;
using System.Collections.Generic;
using System.IO;
using models.user;
using models.user.building;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The town's menus, each driven by taps from a loaded town against the in-process server, with
	/// checks on both the client's UserModel and the server's State.
	/// </summary>
	public class MenuTests
	{
		// A player past the tutorial (named, campaign 5 open, shielded, signed in on this device) starts in the
		// town, where he has seen this season's window and, unless notes is set, this version's release notes.
		static Harness Town(Action<GameServer.State> setup = null, bool notes = false)
		{
			// The harness has already started the program, but no frame has run yet, so the prefs
			// and server state set below are in place before startup reads them.
			var h = new Harness();
			// Storing the server's own season end as the last one seen keeps the season window
			// from opening over the menus under test.
			PlayerPrefs.SetString("lastSeasonEndTime", h.server.State.seasonEndTime.ToString());
			if (!notes)
				PlayerPrefs.SetInt("lastGameVersion", CurrentBundleVersion.bundleVersionCode);
			PlayerPrefs.Save();
			h.server.State.name = "Tester";
			h.server.State.progress.nextCampaignId = 5;
			// A shield that ends a day from now.
			h.server.State.defenseDate = GameServer.Server.Now + 86400000;
			if (setup != null) setup(h.server.State);
			// Giving the client the server user's token lets it start as this user without signing
			// in.
			Server.token = h.server.State.token;
			OfflineTutorial.enabled = false;
			// Town waits for the loaded town, so every test starts with the town's windows and
			// buttons in place.
			Assert.True(InTown(h));
			return h;
		}

		static bool InTown(Harness h)
		{
			// Loaded is checked as well as the scene name, and within RunUntil's default of 3000
			// frames.
			return h.RunUntil(() => h.Scene == "Town" && PlayerTownStructure.thisStatic != null && PlayerTownStructure.thisStatic.Loaded);
		}

		static GameObject Find(string path)
		{
			return Host.Program.FindPath(path);
		}

		static string Text(string path)
		{
			return Find(path).GetComponent<UILabel>().text;
		}

		static string Alert
		{
			// Null while the popup's label is hidden, so RunUntil(() => Alert != null) waits for
			// the next popup, and the text can then be compared with ServerError's message for a
			// code.
			get { return PopupAlertSystem.thisStatic.label.gameObject.activeSelf ? PopupAlertSystem.thisStatic.label.text : null; }
		}

		[Fact]
		public void AchievementClaimPaysItsCrystalsAndShowsTheNextLevel()
		{
			// Two PvP wins already count toward the first achievement, so its toast is up when the
			// town opens.
			using (var h = Town(s => s.metrics[MetricType.pvp_won].value = 2))
			{
				UITownAchievementMessage toast = PlayerTownStructure.thisStatic.achievementMessage;
				Assert.Equal("ACHIEVEMENT_CAPTION_ID_1", toast.captionLabel.text);
				Assert.True(h.Tap("Achievements button"));
				Assert.Null(Find("Entry 003"));
				Assert.Equal("5", Text("Entry 001/crystalsLabel"));
				Assert.True(h.Tap("Entry 001/Claim button"));
				Assert.True(h.RunUntil(() => Find("Entry 001/progressSlider") != null, 50));
				// Claiming level 1 moves the entry to its next level: the same two wins now show
				// as 2 of 5, and the entry has no claim button.
				Assert.Equal("2/5", Text("Entry 001/progressLabel"));
				Assert.Equal("ACHIEVEMENT_CAPTION_ID_2", Text("Entry 001/captionLabel"));
				Assert.Null(Find("Entry 001/Claim button"));
				// The 5 crystals of the claim on top of the starting 100 give 105, on the client
				// and on the server alike.
				Assert.Equal(105, UserModel.Instance.wallet.crystal);
				Assert.Equal(105, h.server.State.wallet.crystal);
				Assert.Equal(new List<int> { 1 }, h.server.State.progress.claimedAchievements);
				Assert.True(h.Tap("Tab 2"));
				Assert.NotNull(Find("Entry 003"));
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// Group 1: pvp won 1 then 5; group 2: pve won 1; group 3: castle grade metric (building level, index 1) 2.
		[Fact]
		public void AchievementDisplaysFollowTheMetricsAndTheClaims()
		{
			using (var h = Town())
			{
				// Only the client's metrics and claims are changed here, with no server call, so
				// GetListsToDisplay reads them as they are set.
				MetricsModel metrics = UserModel.Instance.metrics;
				// Seven PvP wins pass both of group 1's levels; with ids 1 and 2 claimed, nothing
				// is left to claim and id 2 is listed as done.
				metrics[MetricType.pvp_won].value = 7;
				// The castle (building level, index 1) at 1 leaves achievement 4 in progress, with
				// progress[1].metric equal to 1. The value at index 2 does not count toward it.
				metrics[MetricType.building_level, 1].value = 1;
				metrics[MetricType.building_level, 2].value = 3;
				UserModel.Instance.progress.claimedAchievements = new List<int> { 1, 2 };
				List<ProjectSettingsDbAchievements.Display> claimable, progress, done;
				ProjectSettingsDbAchievements.GetListsToDisplay(out claimable, out progress, out done);
				Assert.Empty(claimable);
				Assert.Equal(new[] { 3, 4 }, progress.ConvertAll(x => x.model.achievementId));
				Assert.Equal(1, progress[1].metric);
				Assert.Equal(2, done[0].model.achievementId);
				Assert.Equal(ProjectSettingsDbAchievements.DisplayType.DONE, done[0].type);
				// GetMetric over every building level gives 4 here, from the values 1 and 3 set
				// above.
				Assert.Equal(4, ProjectSettingsDbAchievements.GetMetric(MetricType.building_level));

				// Raising the castle to 2 meets group 3's level, so achievement 4 becomes the only
				// one to claim.
				metrics[MetricType.building_level, 1].value = 2;
				Assert.Equal(new[] { 4 }, ProjectSettingsDbAchievements.GetListToClaim().ConvertAll(x => x.achievementId));
				// The profile's displays come back in the order of the ids given.
				var profile = ProjectSettingsDbAchievements.GetDisplaysForAchievementIds(new[] { 1, 4 });
				Assert.Equal(new[] { 1, 4 }, profile.ConvertAll(x => x.model.achievementId));
				Assert.Equal(ProjectSettingsDbAchievements.DisplayType.AVAILABLE_TO_REWARD, profile[0].type);
				Assert.Equal(ProjectSettingsDbAchievements.DisplayType.DONE, profile[1].type);
			}
		}

		[Fact]
		public void AnAttackersProfileOpensFromTheDefenceLogsPlayerMenu()
		{
			using (var h = Town(Host.Program.Attacked))
			{
				UITownProfileWindow profile = PlayerTownStructure.thisStatic.profileWindow;
				Assert.True(h.Tap("Defense Log button"));
				Assert.True(h.Tap("Entry 000"));
				// The player menu may take a few frames to appear after the entry is tapped.
				Assert.True(h.RunUntil(() => Find("playerMenu/profileButton") != null, 10));
				Assert.True(h.Tap("playerMenu/profileButton"));
				// The window fills only once the attacker's profile arrives, so the wait is on the
				// name label.
				Assert.True(h.RunUntil(() => profile.nameLabel.text == "Brisa", 50));
				Assert.Equal("120", profile.ratingLabel.text);
				Assert.Equal("3", profile.attacksWonLabel.text);
				Assert.Equal("2%", profile.missionsProgressLabel.text);
				UITownProfileWindowUnit tower = Array.Find(profile.towersGrid.GetComponentsInChildren<UITownProfileWindowUnit>(), x => x.unitID == 10);
				Assert.Equal("3", tower.levelLabel.text);
				// The window offers a visit to the attacker's town, with the achievements table
				// and the loader hidden once the profile has arrived.
				Assert.True(profile.visitButton.gameObject.activeSelf);
				Assert.False(profile.achievementsTable.gameObject.activeSelf);
				Assert.False(profile.Loader.activeSelf);
			}
		}

		// A player without a name who has won a PvP battle is asked for one when he goes to attack.
		static Harness Nameless()
		{
			return Town(s =>
			{
				s.name = "";
				s.metrics[MetricType.pvp_won].value = 1;
				// Ten units of id 1, together with the PvP win, let the Attack button start an
				// attack, which is where the missing name is asked for.
				s.units.Add(new UnitSlot { id = 1, count = 10 });
			});
		}

		[Fact]
		public void TheNameWindowSendsTheTypedName()
		{
			using (var h = Nameless())
			{
				NameChooseWindow window = PlayerTownStructure.thisStatic.nameChooseWindow;
				Assert.True(h.Tap("Attack button"));
				Assert.True(window.gameObject.activeSelf);
				Assert.True(h.Tap("nameChooseWindow/inputLabel"));
				Assert.True(window.keyboard.gameObject.activeSelf);
				h.Frames(1);
				// With an empty name, Tap returns false and the warning says the name is too
				// short.
				Assert.False(h.Tap("nameChooseWindow/okButton"));
				Assert.Equal("NAME_IS_TOO_SHORT", window.warningLabel.text);
				// The text is set as typed input, and a frame runs so the window can check it and
				// show the checkmark.
				window.inputLabel.text = "Knight";
				h.Frames(1);
				Assert.Equal("checkmark", window.warningSprite.spriteName);
				Assert.True(h.Tap("nameChooseWindow/okButton"));
				Assert.True(h.RunUntil(() => !window.gameObject.activeSelf, 50));
				Assert.Equal("Knight", UserModel.Instance.name);
				Assert.Equal("Knight", h.server.State.name);
			}
		}

		[Fact]
		public void TheNameIsCutToFourteenCharactersAndAnOpponentsNameIsRefused()
		{
			using (var h = Nameless())
			{
				NameChooseWindow window = PlayerTownStructure.thisStatic.nameChooseWindow;
				h.Tap("Attack button");
				h.Tap("nameChooseWindow/inputLabel");
				// Twenty characters are cut to the first fourteen.
				window.inputLabel.text = "Abcdefghijklmnopqrst";
				h.Frames(1);
				Assert.Equal("Abcdefghijklmn", window.inputLabel.text);
				// An opponent's name passes the window's own check and is sent, but the server
				// refuses it: an alert appears, the window stays open and the client's name stays
				// empty.
				window.inputLabel.text = "Arlen";
				h.Frames(1);
				Assert.True(h.Tap("nameChooseWindow/okButton"));
				Assert.True(h.RunUntil(() => Alert != null, 50));
				Assert.Equal(ServerError.GetErrorMessage(101), Alert);
				Assert.True(window.gameObject.activeSelf);
				Assert.Equal("", UserModel.Instance.name);
			}
		}

		[Fact]
		public void SupportGiftsAreShownAndClaimedOneAfterAnother()
		{
			using (var h = Town(Host.Program.Attacked))
			{
				UITownGiftWindow window = PlayerTownStructure.thisStatic.giftWindow;
				// The Attacked start brings two gifts, shown one at a time.
				Assert.True(h.RunUntil(() => window.gameObject.activeSelf, 10));
				Assert.Equal("250", window.amountLabel.text);
				Assert.Equal("gold", window.giftSprite.spriteName);
				Assert.True(h.Tap("giftWindow/claimButton"));
				// The 250 gold claimed brings the wallet to 630, and the next gift, 3, takes the
				// window's place.
				Assert.True(h.RunUntil(() => window.amountLabel.text == "3" && window.gameObject.activeSelf, 50));
				Assert.Equal(630, UserModel.Instance.wallet.gold);
				Assert.True(h.Tap("giftWindow/claimButton"));
				// After the last claim the window closes, the crystals are 103 and the server
				// holds no gifts.
				Assert.True(h.RunUntil(() => !window.gameObject.activeSelf, 50));
				Assert.Equal(103, UserModel.Instance.wallet.crystal);
				Assert.Empty(h.server.State.gifts);
			}
		}

		[Fact]
		public void TheCrystalShopListsThePacksAndBuysNone()
		{
			using (var h = Town())
			{
				Assert.True(h.Tap("Shop button"));
				Assert.Equal("Crystal pack 3", Text("Layout 2/Grid/Entry 3/nameLabel"));
				Assert.Equal("280", Text("Layout 2/Grid/Entry 3/buttonLabel"));
				Assert.True(Find("Layout 2/Grid/Entry 3/hotObject").activeSelf);
				// The refused purchase is only written to standard error, so that is captured
				// while the tap runs and restored in finally, even when the assertion fails.
				var log = new StringWriter();
				TextWriter console = Console.Error;
				Console.SetError(log);
				try { Assert.True(h.Tap("Layout 2/Grid/Entry 3")); }
				finally { Console.SetError(console); }
				Assert.Contains("PurchaseProduct crystals_3: not purchased", log.ToString());
				// Were a store to answer, its receipt would go to the server, which verifies none.
				new DonateCommand("receipt", "signature").Run();
				Assert.True(h.RunUntil(() => Alert != null, 50));
				Assert.Equal(ServerError.GetErrorMessage(114), Alert);
				Assert.Equal(100, UserModel.Instance.wallet.crystal);
			}
		}

		[Fact]
		public void SoundMusicAndCaptionSettingsAreKeptOverARestart()
		{
			using (var h = Town())
			{
				// Each building's caption is a cloned label under the building, with full alpha
				// while captions are shown.
				UILabel caption = Find("1Castle/Building caption(Clone)").GetComponent<UILabel>();
				Assert.Equal(1f, caption.alpha);
				Assert.True(h.Tap("Sound button"));
				Assert.True(h.Tap("Music button"));
				Assert.True(h.Tap("Settings button"));
				Assert.True(h.Tap("Captions button"));
				Assert.Equal("OFF", Text("Sound button/label"));
				Assert.Equal("HIDDEN", Text("Captions button/label"));
				Assert.Equal(0f, caption.alpha);
				// A restart as a new process on the same device clears the statics but keeps
				// PlayerPrefs, so anything still off afterwards was read back from there.
				h.Start();
				Assert.True(InTown(h));
				Assert.True(ProjectSettingsUser.soundOff && ProjectSettingsUser.musicOff);
				Assert.Equal("OFF", Text("Music button/label"));
				// The caption label is looked up again because the restart built a new town.
				Assert.Equal(0f, Find("1Castle/Building caption(Clone)").GetComponent<UILabel>().alpha);
				h.Tap("Settings button");
				Assert.Equal("HIDDEN", Text("Captions button/label"));
			}
		}

		[Fact]
		public void PrivacyAndTermsOpenWithTheirHeaders()
		{
			using (var h = Town())
			{
				WindowsSharedGroup shared = Harness.Find<WindowsPanel>().sharedGroup;
				h.Tap("Settings button");
				Assert.True(h.Tap("Privacy button"));
				Assert.True(PlayerTownStructure.thisStatic.termsAndPrivacyWindow.gameObject.activeSelf);
				// Both windows share the panel's header; the privacy page shows no back button.
				Assert.Equal("PRIVACY_POLICY_HEADER", shared.headerLabel.text);
				Assert.False(shared.backButton.gameObject.activeSelf);
				// The paragraph count comes from the text table, which this build has none of.
				Assert.All(EngineLoop.exceptions, e => Assert.IsType<FormatException>(e));
				h.Frames(5);
				// After the window closes, Settings is opened again to reach the terms.
				Assert.True(h.Tap("Close button"));
				h.Frames(5);
				h.Tap("Settings button");
				Assert.True(h.Tap("Terms button"));
				Assert.Equal("TERMS_OF_SERVICE_HEADER", shared.headerLabel.text);
			}
		}

		[Fact]
		public void SocialLinksAreRefusedWithNobodySignedIn()
		{
			using (var h = Town())
			{
				h.Tap("Settings button");
				// The first connect fails with no account signed in: the alert carries error 152,
				// no user id is stored and the button stays.
				Assert.True(h.Tap("Facebook/connectButton"));
				Assert.True(h.RunUntil(() => Alert != null, 50));
				Assert.Equal(ServerError.GetErrorMessage(152), Alert);
				Assert.Null(UserModel.Instance.fbUserId);
				Assert.True(Find("Facebook/connectButton").activeSelf);
				// The second link also leaves its button and stores no user id.
				Assert.True(h.Tap("Twitter/connectButton"));
				Assert.True(Find("Twitter/connectButton").activeSelf);
				Assert.Null(UserModel.Instance.twUserId);
				h.Tap("Close button");
				h.Frames(5);
				Assert.True(h.Tap("restoreAccountButton"));
				Assert.True(PlayerTownStructure.thisStatic.restoreAccountButton.haveAccountWindow.gameObject.activeSelf);
				// The have-account window opens on the windows panel, whose depth is checked as
				// 20001.
				Assert.Equal(20001, Harness.Find<WindowsPanel>().GetComponent<UIPanel>().depth);
			}
		}

		// The support overlay itself is the SDK's: the test stands in for it, loading it and showing it.
		[Fact]
		public void TheSupportOverlayPausesTheTownsInputWhileShown()
		{
			using (var h = Town())
			{
				h.Tap("Settings button");
				Assert.True(h.Tap("Insight center button"));
				WindowsPanel panel = Harness.Find<WindowsPanel>();
				var provider = Harness.Find<DragonWarlodsFzProvider>();
				var observer = Harness.Find<DragonWarlodsFzObserver>();
				// The provider's load callback registers the observer and allows notifications;
				// the support id is the player's name.
				provider.onFunzayLoaded();
				Assert.Contains(observer, InsightCenter.Funzay.observers);
				Assert.True(InsightCenter.Funzay.notificationsAllowed);
				Assert.Equal("Tester", provider.getSupportId());
				Assert.True(panel.IsOpen);
				observer.onShow();
				Assert.True(panel.IsOpen);
				// While the overlay is shown, no UICamera is found and finger gestures are off, so
				// the town takes no input; Escape leaves the panel open.
				Assert.Null(Harness.Find<UICamera>());
				Assert.False(FingerGestures.Instance.enabled);
				EngineLoop.PressKey(KeyCode.Escape);
				h.Frames(5);
				Assert.True(panel.IsOpen);
				// Hiding the overlay turns gestures back on, and the settings window can be closed
				// again.
				observer.onHide();
				InsightCenter.Funzay.observers.Clear();
				Assert.True(FingerGestures.Instance.enabled);
				Assert.True(h.Tap("Close button"));
			}
		}

		[Fact]
		public void EscapeClosesTheOpenWindowElseAsksToCloseTheGame()
		{
			using (var h = Town())
			{
				h.Tap("Settings button");
				// With the settings window open, Escape only closes it.
				EngineLoop.PressKey(KeyCode.Escape);
				h.Frames(5);
				Assert.False(Harness.Find<WindowsPanel>().IsOpen);
				Assert.False(ApplicationCloseWindow.thisStatic.gameObject.activeSelf);
				// With no window open, Escape asks whether to close the game; No hides the
				// question, and Yes asks the engine to quit.
				EngineLoop.PressKey(KeyCode.Escape);
				h.Frames(1);
				Assert.True(ApplicationCloseWindow.thisStatic.gameObject.activeSelf);
				Assert.True(h.Tap("Application close window/noButton"));
				Assert.False(ApplicationCloseWindow.thisStatic.gameObject.activeSelf);
				EngineLoop.PressKey(KeyCode.Escape);
				h.Frames(1);
				Assert.True(h.Tap("Application close window/yesButton"));
				Assert.True(EngineLoop.quitRequested);
			}
		}

		[Fact]
		public void ReleaseNotesOfANewVersionAreShownOnce()
		{
			// notes: true leaves lastGameVersion unset, so the town treats this version's notes as
			// unseen.
			using (var h = Town(notes: true))
			{
				ReleaseNoteWindow window = PlayerTownStructure.thisStatic.releaseNoteWindow;
				Assert.True(h.RunUntil(() => window.gameObject.activeSelf, 50));
				h.Frames(1);
				Assert.Equal("WINDOW_CAPTION_RELEASE_NOTES", Harness.Find<WindowsPanel>().sharedGroup.headerLabel.text);
				Assert.Equal(3, window.slideCount);
				// Escape does not close the release notes; only the slides' Next buttons lead
				// through them.
				EngineLoop.PressKey(KeyCode.Escape);
				h.Frames(5);
				Assert.True(window.gameObject.activeSelf);
				Assert.True(h.Tap("Slide 1/Next button"));
				Assert.True(h.Tap("Slide 3/Next button"));
				Assert.Equal("RELEASE_NOTE_7", Text("Slide 3/Next button/slideLabel"));
				Assert.True(Find("Slide 3/Next button/ratingObject").activeSelf);
				// Next on the last slide closes the window and stores this version as seen.
				Assert.True(h.Tap("Slide 3/Next button"));
				Assert.True(h.RunUntil(() => !window.gameObject.activeSelf, 10));
				Assert.Equal(CurrentBundleVersion.bundleVersionCode, PlayerPrefs.GetInt("lastGameVersion"));
				// After a restart the stored version keeps the window closed, even 30 frames on.
				h.Start();
				Assert.True(InTown(h));
				h.Frames(30);
				Assert.False(PlayerTownStructure.thisStatic.releaseNoteWindow.gameObject.activeSelf);
			}
		}

		[Fact]
		public void ThePingKeepsTheSessionAliveEveryTwoMinutes()
		{
			using (var h = Town())
			{
				var log = new StringWriter();
				// A synchronized writer, so the server's writes to the log and the test's reads of
				// it don't interleave.
				h.server.log = TextWriter.Synchronized(log);
				// No ping goes out in the first 119 seconds of real time; within 50 more frames
				// one is answered with 200.
				Assert.True(h.RunUntil(() => Time.realtimeSinceStartup > 119));
				Assert.DoesNotContain("GET /ping", log.ToString());
				Assert.True(h.RunUntil(() => log.ToString().Contains("GET /ping -> 200"), 50));
			}
		}
	}
}
