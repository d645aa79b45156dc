// Rules of the server link: how RestClient sorts replies by status, the server time's mean
// difference, and the content file stored encrypted and loaded back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using models.content;
using models.user;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServerLinkTests
	{
		/// <summary>
		/// Starts a GET and pumps the engine loop, one 0.1 s frame plus a 5 ms sleep per round,
		/// until the success or the error callback has fired or 300 rounds have passed. It returns
		/// the error and hands back the result, and both stay null if neither callback ran in time.
		/// </summary>
		static RestError Get(RestClient client, string path, out PingResult result)
		{
			PingResult got = null;
			RestError error = null;
			client.Get<PingResult>(path, r => got = r, e => error = e);
			for (int i = 0; i < 300 && got == null && error == null; i++)
			{
				EngineLoop.Frame(0.1f);
				Thread.Sleep(5);
			}
			result = got;
			return error;
		}

		[Fact]
		public void RestClientSortsRepliesByStatus()
		{
			// Each path maps to the status and body the listener sends back. The bodies cover the
			// cases the client sorts: JSON success, a JSON error code (111, and 202 which is
			// expected to come back as "Unknown error 202"), a JSON string on 418, and a
			// plain-text 503.
			var replies = new Dictionary<string, KeyValuePair<int, string>>
			{
				{ "/ok", new KeyValuePair<int, string>(200, "{\"status\":true}") },
				{ "/refused", new KeyValuePair<int, string>(400, "{\"code\":111}") },
				{ "/unlisted", new KeyValuePair<int, string>(400, "{\"code\":202}") },
				{ "/teapot", new KeyValuePair<int, string>(418, "\"Update the game\"") },
				{ "/down", new KeyValuePair<int, string>(503, "busy") },
			};
			// Port 0 lets the system pick a free port; the probe is stopped at once so
			// HttpListener can bind the same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			Task.Run(() =>
			{
				while (true)
				{
					HttpListenerContext context;
					// GetContext throws once listener.Stop runs in the finally block, and that
					// ends the serving task.
					try { context = listener.GetContext(); } catch (Exception) { return; }
					// The reply is looked up by AbsolutePath alone, so a query string on the
					// request does not change which reply is sent.
					var reply = replies[context.Request.Url.AbsolutePath];
					byte[] bytes = Encoding.UTF8.GetBytes(reply.Value);
					context.Response.StatusCode = reply.Key;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			});
			try
			{
				EngineLoop.Reset();
				var client = new RestClient(url);
				PingResult result;

				Assert.Null(Get(client, "/ok", out result));
				Assert.True(result.status);

				RestError error = Get(client, "/refused", out result);
				Assert.Equal(111, error.code);
				Assert.Equal("Insufficient resources", error.message);
				error = Get(client, "/unlisted", out result);
				Assert.Equal("Unknown error 202", error.message);

				error = Get(client, "/teapot", out result);
				Assert.Equal(418, error.code);
				Assert.Equal("Update the game", error.message);

				// A 503 with a non-JSON body comes back as code -1, with a message made of the
				// status and the body ("503 busy"), and no result.
				error = Get(client, "/down", out result);
				Assert.Equal(-1, error.code);
				Assert.Equal("503 busy", error.message);
				Assert.Null(result);
			}
			finally
			{
				listener.Stop();
				EngineLoop.Reset();
			}
		}

		// The difference is the mean of the last ten samples: after ten of 1 s and five of 5 s it
		// is 3 s, not the 2.33 s of all fifteen.
		[Fact]
		public void ServerTimeFollowsTheMeanOfTheLastTenSamples()
		{
			for (int i = 0; i < 10; i++)
				global::Server.UpdateTimeDifference(global::Server.LocalNow - 1000);
			for (int i = 0; i < 5; i++)
				global::Server.UpdateTimeDifference(global::Server.LocalNow - 5000);

			// Five 1000 ms and five 5000 ms samples remain: 30000 / 10 = 3000. The range leaves
			// room for LocalNow moving on between the calls.
			Assert.InRange(global::Server.LocalNow - global::Server.Now, 2990, 3100);
		}

		[Fact]
		public void ContentIsStoredEncryptedAndLoadedOnTheNextStart()
		{
			// The "N" format gives 32 hex digits with no hyphens, so each run gets its own
			// directory.
			string dir = Path.Combine(Path.GetTempPath(), "game-content-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "PlayerPrefs.json"));
			// _contentVersion is a private static cache. Setting it to null makes the next read of
			// ContentModel.contentVersion work the version out again, as a fresh start would.
			FieldInfo version = typeof(ContentModel).GetField("_contentVersion", BindingFlags.NonPublic | BindingFlags.Static);
			GameServer.Server server = GameServer.Server.Start(0);
			try
			{
				EngineLoop.Reset();
				CommandManager.serverUrl = server.Url;
				ContentModel.contentPath = Path.Combine(dir, "content2.json");
				version.SetValue(null, null);

				bool updated = false;
				global::Server.UpdateContent(1, () => updated = true);
				for (int i = 0; i < 300 && !updated; i++)
				{
					EngineLoop.Frame(0.1f);
					Thread.Sleep(5);
				}
				Assert.True(updated);
				// The stored file must not contain the plain field name "unitId", so the content
				// is not written as readable JSON.
				Assert.DoesNotContain("unitId", File.ReadAllText(ContentModel.contentPath));
				Assert.Equal("1", PlayerPrefs.GetString("contentVersion"));

				// The next start finds the version and the file: the content loads from the file.
				typeof(UnitModel).GetField("units", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<int, UnitModel>());
				version.SetValue(null, null);
				Assert.Equal(1, ContentModel.contentVersion);
				Assert.Equal(40, UnitModel.GetById(40).unitId);

				// Without the file the version falls back to 0, so the content is downloaded again.
				File.Delete(ContentModel.contentPath);
				version.SetValue(null, null);
				// With the file gone, the version reads as 0 and is written back to the prefs as
				// "0".
				Assert.Equal(0, ContentModel.contentVersion);
				Assert.Equal("0", PlayerPrefs.GetString("contentVersion"));
			}
			finally
			{
				server.Stop();
				EngineLoop.Reset();
				// The recursive delete removes the content file and the prefs file along with the
				// directory.
				Directory.Delete(dir, true);
			}
		}
	}
}
