// What every job test needs: the game server stand-in in-process with a fresh user, fresh PlayerPrefs and
// persistent folders, the engine and the game's statics as in a new process, the host's scenes from
// the Startup scene on, frames until a condition, taps by path and component searches.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public sealed class Harness : IDisposable
	{
		public GameServer.Server server;
		public readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		readonly string url;

		// With server false the client points at a closed port, as when the server is down.
		public Harness(bool server = true)
		{
			Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "PlayerPrefs.json"));
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(dir, "persistent"));
			if (server)
			{
				this.server = GameServer.Server.Start(0);
				url = this.server.Url;
			}
			else
			{
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();
			}
			Start();
		}

		// Starts the server stand-in at the address the client was given (after a start without it).
		public void StartServer()
		{
			server = GameServer.Server.Start(new Uri(url).Port);
		}

		// Starts the program again, as a new process on the same device: what PlayerPrefs saved stays.
		public void Start()
		{
			EngineLoop.Reset();
			ResetStatics();
			CommandManager.serverUrl = url;
			Host.Program.Start();
		}

		// The game's static fields as a fresh process has them: cleared, then their initializers run again
		// (a static constructor run again through a dynamic method: reflection runs it only once).
		static void ResetStatics()
		{
			foreach (Type t in typeof(ProjectSettingsSceneLoader).Assembly.GetTypes())
			{
				if (t.ContainsGenericParameters || t.Name.Contains("<")) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				if (t.TypeInitializer == null) continue;
				var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
				ILGenerator il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, t.TypeInitializer);
				il.Emit(OpCodes.Ret);
				((Action)rerun.CreateDelegate(typeof(Action)))();
			}
		}

		// Runs frames until the condition holds; false when maxFrames pass first.
		public bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Host.Program.Frame();
			}
			return condition();
		}

		public void Frames(int n)
		{
			for (int i = 0; i < n; i++) Host.Program.Frame();
		}

		// Taps the active object at the path ("Root/child", or the end of a path) and runs a frame.
		public bool Tap(string path)
		{
			GameObject go = Host.Program.FindPath(path);
			bool tapped = go != null && UICamera.Tap(go);
			Host.Program.Frame();
			return tapped;
		}

		public static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		public string Scene { get { return Application.loadedLevelName; } }

		public void Dispose()
		{
			if (server != null) server.Stop();
			EngineLoop.Reset();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}
	}
}
