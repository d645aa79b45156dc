// The start job: the loader signs a new player in through the game server stand-in, gets the content
// and the user, and loads the first tutorial battle; a second start signs in with the saved token; with
// the server down the code's failed-command window opens and its Retry sends the command again.
using System.IO;
using Rendering;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void NewPlayerRegistersGetsContentAndLoadsTheFirstBattle()
		{
			using (var h = new Harness())
			{
				float bar = 0;
				Assert.True(h.RunUntil(() =>
				{
					if (h.Scene == "Startup" && ProjectSettingsSceneLoader.thisStatic != null)
						bar = Mathf.Max(bar, ProjectSettingsSceneLoader.thisStatic.progressBar.value);
					return h.Scene == "PvE_Elf_Scene";
				}));
				Assert.Equal(h.server.State.token, Server.token);
				Assert.True(File.Exists(models.user.ContentModel.contentPath));
				Assert.True(OfflineTutorial.enabled);
				Assert.Equal(1f, bar);
				Assert.Equal(1, CuteTowers.battle.levelId);
				h.Frames(30);
				Assert.NotNull(CuteTowers.thisStatic.battleEngine);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		[Fact]
		public void SecondStartSignsInWithTheSavedToken()
		{
			using (var h = new Harness())
			{
				Assert.True(h.RunUntil(() => h.Scene == "PvE_Elf_Scene"));
				string token = Server.token;
				OfflineTutorial.enabled = false;
				h.server.State.progress.nextCampaignId = 2;
				h.Start();
				Assert.True(h.RunUntil(() => h.Scene == "Town"));
				Assert.True(ProjectSettingsSceneLoader.authorized);
				Assert.Equal(token, Server.token);
				Assert.Equal(h.server.State.sessionToken, Server.sessionToken);
			}
		}

		[Fact]
		public void ServerDownOpensTheFailedCommandWindowAndRetrySendsAgain()
		{
			using (var h = new Harness(server: false))
			{
				Assert.True(h.RunUntil(() => ConnectionChecker.thisStatic.serverCommandFailedWindow.activeSelf));
				Assert.False(PopupAlertSystem.thisStatic.label.gameObject.activeSelf);
				Assert.Equal("Startup", h.Scene);
				h.StartServer();
				Assert.True(h.Tap("serverCommandFailedWindow/Retry"));
				Assert.True(h.RunUntil(() => h.Scene == "PvE_Elf_Scene"));
				Assert.Equal(h.server.State.token, Server.token);
			}
		}
	}
}
