// The start (host): a console program that does the Unity engine's part for the game. It builds the
// scenes (Scenes.cs), runs frames, and reads lines from standard input so a person can act as the player
// (" #" starts a comment):
//   tap <path>      taps the object ("Root/child/child", or a name) through UICamera.Tap
//   frames <N>      runs N frames of 0.1 s;  wait <seconds> runs frames for that long
//   show            prints what the screen shows: scene, windows, tooltips, labels, bars, buttons
//   key <KeyCode>   presses a key for the next frame;  quit
//   type <text>     types the text (\b a backspace, \n return) for the next frame (Input.inputString)
//   touch <path>    a finger taps the screen where the camera sees the object (FingerGestures)
//   drag <dx> <dy>  a finger drags from the screen's centre by (dx, dy) pixels (FingerGestures)
//   drag <path> > <path>  a finger drags a widget onto a piece of the 3D scene (NGUI, FingerGestures)
// Options: --server starts the game server stand-in in-process on a free port, its requests logged to
// standard error (else GAME_SERVER_URL is used); --state <dir> keeps PlayerPrefs and the persistent data
// there (default host/state); --town (with --server) starts a player past the tutorial, who signs in and
// lands in the town; --attacked (with --town) has him attacked while away and gifts waiting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using battle.Utilities;
using models.user;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.spell;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public const float delta = 0.1f;

		public static int Main(string[] args)
		{
			string state = System.IO.Path.Combine("host", "state");
			bool server = false, town = false, attacked = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--server") server = true;
				else if (args[i] == "--town") town = true;
				else if (args[i] == "--attacked") attacked = true;
				else if (args[i] == "--state" && i + 1 < args.Length) state = args[++i];
				else { Console.Error.WriteLine("usage: Host [--server [--town [--attacked]]] [--state <dir>]"); return 2; }
			}
			SetState(state);
			GameServer.Server gameServer = server ? GameServer.Server.Start(0) : null;
			if (gameServer != null)
			{
				CommandManager.serverUrl = gameServer.Url;
				gameServer.log = Console.Error;
				Console.WriteLine("server " + gameServer.Url);
				if (town)
					PastTutorial(gameServer);
				if (town && attacked)
					Attacked(gameServer.State);
			}
			try
			{
				Start();
				string scene = null;
				for (string line = ""; line != null && !EngineLoop.quitRequested; line = Console.ReadLine())
				{
					if (!Execute(line, Console.Out)) break;
					if (scene != Application.loadedLevelName)
						Console.WriteLine("scene " + (scene = Application.loadedLevelName));
				}
			}
			finally
			{
				if (gameServer != null) gameServer.Stop();
			}
			return 0;
		}

		// PlayerPrefs and persistent data in dir, unless the environment names them already.
		public static void SetState(string dir)
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")))
				Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, "PlayerPrefs.json")));
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
				Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, "persistent")));
		}

		// The server's player as the tutorial leaves him (named, the tutorial's buildings built, its PvP
		// battle won, its three waves set: warriors, archers, mages) with campaign 5 open, back ten minutes
		// later (his mines have gathered since); the device keeps his token and is out of the offline
		// tutorial, so the start signs in and loads the town.
		public static void PastTutorial(GameServer.Server gameServer)
		{
			gameServer.EndTutorial();
			gameServer.State.name = "Player";
			foreach (int id in new[] { 1, 4, 7 })
				gameServer.State.defense.waves.Add(new Wave { units = new[] { id, id, id }, moraleGrade = 1 });
			gameServer.State.metrics[models.user.MetricType.pvp_won].value = 1;
			gameServer.State.progress.nextCampaignId = 5;
			models.user.WalletModel wallet = gameServer.State.wallet;
			wallet.goldTime = wallet.foodTime = wallet.woodTime = wallet.stoneTime = GameServer.Server.Now - 600000;
			global::Server.token = gameServer.State.token;
			OfflineTutorial.enabled = false;
		}

		// The player attacked once while he was away: an hour ago Brisa (one of the server's opponents) sent
		// eleven warriors two seconds apart against his waves and took his nexus (three stars, her loot
		// taken from his wallet, revenge open), her battle kept for watching; two support gifts (250 gold, 3
		// crystals) wait in his inbox.
		public static void Attacked(GameServer.State s)
		{
			var log = new DefenseLogModel
			{
				_id = "d1", battleId = "d1", date = GameServer.Server.Now - 3600000, enemyName = "Brisa", enemyLevel = 1, enemyRating = 120,
				enemyUnits = new List<UnitSlot> { new UnitSlot(23) { count = 11, healthGrade = 1, attackGrade = 1 } }, enemySpells = new List<SpellSlotModel>(),
				starsCount = 3, damagePercent = 100, gold = 120, wood = 40, stone = 30, rating = -10, canRevenge = true, contentVersion = 1,
			};
			s.defenseLog.Add(log);
			s.wallet.gold -= log.gold;
			s.wallet.wood -= log.wood;
			s.wallet.stone -= log.stone;
			var frames = new Dictionary<string, PlayerActionsFrame>();
			for (int tick = 30; tick <= 630; tick += 60)
				frames[tick.ToString()] = new PlayerActionsFrame { unit = 23 };
			s.finishedBattles[log.battleId] = new BattleModel
			{
				_id = log.battleId, enemyName = s.name, economicsLevel = 1, enemyEconomicsLevel = 1, playerNexusHealth = 300, enemyNexusHealth = 200, enemyWavesDelay = 30,
				playerUnits = log.enemyUnits, playerSpells = log.enemySpells, enemyUnits = new List<UnitSlot> { new UnitSlot(1), new UnitSlot(4), new UnitSlot(7) },
				enemyDefense = new DefenseModel { objects = new DefenseNodeModel[0], waves = s.defense.waves.ConvertAll(w => new Wave { units = (int[])w.units.Clone(), moraleGrade = w.moraleGrade }), towers = new[] { new UnitSlot(), new UnitSlot(), new UnitSlot() } },
				playerActions = new BattleModel.PlayerActions { ticks = 690, starsCount = 3, frames = frames, boughtSpells = new Dictionary<string, int>() },
			};
			s.gifts.Add(new InboxModel { id = "g1", messageLocalizationKey = InboxChecker.supportGiftKey, messageValues = new int[0], type = 4, amount = 250 });
			s.gifts.Add(new InboxModel { id = "g2", messageLocalizationKey = InboxChecker.supportGiftKey, messageValues = new int[0], type = 5, amount = 3 });
		}

		// Registers the scenes and loads the first.
		public static void Start()
		{
			Scenes.Register();
			EngineLoop.LoadScene("Startup");
		}

		// One frame; while a command waits for the server, its reply gets some real time (game time
		// moves with the frames only).
		public static void Frame()
		{
			EngineLoop.Frame(delta);
			if (CommandManager.commandInProgress != null)
				Thread.Sleep(20);
		}

		public static bool Execute(string line, TextWriter output)
		{
			string[] parts = line.Split(new[] { " #" }, 2, StringSplitOptions.None)[0].Trim().Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "":
					break;
				case "quit":
					return false;
				case "frames":
					for (int i = int.Parse(arg); i > 0; i--) Frame();
					break;
				case "wait":
					for (float t = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); t > 0; t -= delta) Frame();
					break;
				case "show":
					Show(output);
					break;
				case "tap":
					GameObject go = FindPath(arg);
					output.WriteLine(go == null ? "no object " + arg : UICamera.Tap(go) ? "tapped " + Path(go.transform) : "tap refused by " + Path(go.transform));
					Frame();
					break;
				case "key":
					EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					Frame();
					break;
				case "type":
					EngineLoop.TypeText(arg.Replace("\\b", "\b").Replace("\\n", "\n"));
					Frame();
					break;
				case "touch":
					go = FindPath(arg);
					output.WriteLine(go == null ? "no object " + arg : Touch(go) ? "touched " + Path(go.transform) : "touch refused by " + Path(go.transform));
					Frame();
					break;
				case "drag":
					int onto = arg.IndexOf(" > ");
					if (onto > 0)
					{
						GameObject from = FindPath(arg.Substring(0, onto)), to;
						output.WriteLine(from == null ? "no object " + arg : !DragOnto(from, arg.Substring(onto + 3), out to) ? "drag refused by " + Path(from.transform) : to == null ? "no object " + arg.Substring(onto + 3) + ": the finger lifted where it started" : "dragged " + Path(from.transform) + " onto " + Path(to.transform));
						Frame();
						break;
					}
					string[] by = arg.Split(' ');
					Drag(new Vector2(float.Parse(by[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(by[1], System.Globalization.CultureInfo.InvariantCulture)));
					Frame();
					break;
				default:
					output.WriteLine("unknown line: " + line + " (tap <path>, touch <path>, drag <dx> <dy>, drag <path> > <path>, frames <N>, wait <seconds>, show, key <KeyCode>, type <text>, quit)");
					break;
			}
			return true;
		}

		// A finger on the screen where the main camera sees the object (a piece of the 3D scene): down, up
		// and a tap, raised through the scene's FingerGestures recognizers.
		public static bool Touch(GameObject go)
		{
			GesturesListeners gestures = GesturesListeners.thisStatic;
			Camera camera = Camera.main;
			if (gestures == null || camera == null) return false;
			Vector3 at = camera.WorldToScreenPoint(go.transform.position);
			return at.z > 0 && gestures.fingerDownDetector.Raise(at) && gestures.fingerUpDetector.Raise(at, delta) && gestures.tapRecognizer.Raise(at);
		}

		// A finger dragged across the screen from its centre by (dx, dy) pixels (FingerGestures' drag).
		public static bool Drag(Vector2 by)
		{
			GesturesListeners gestures = GesturesListeners.thisStatic;
			if (gestures == null) return false;
			Vector2 from = new Vector2(Screen.width / 2, Screen.height / 2);
			DragRecognizer drag = gestures.dragRecognizer;
			return drag.Raise(ContinuousGesturePhase.Started, from, Vector2.zero) && drag.Raise(ContinuousGesturePhase.Updated, from + by, by) && drag.Raise(ContinuousGesturePhase.Ended, from + by, Vector2.zero);
		}

		// A finger pressed on a widget (NGUI's press and drag start) and dragged onto a piece of the 3D
		// scene: FingerGestures' drag from the widget to where the main camera sees the object, then the
		// release. Refused, as a tap is, on a disabled button. The object is looked up once the drag has
		// started (a tutorial step marks its cell then); with none, the finger is lifted where it started.
		public static bool DragOnto(GameObject from, string toPath, out GameObject to)
		{
			to = null;
			GesturesListeners gestures = GesturesListeners.thisStatic;
			UICamera ui = UnityEngine.Object.FindObjectOfType<UICamera>();
			UIButton button = from.GetComponent<UIButton>();
			if (gestures == null || ui == null || Camera.main == null || !from.activeInHierarchy || button != null && !button.isEnabled) return false;
			Vector2 start = ui.cachedCamera.WorldToScreenPoint(from.transform.position);
			UICamera.lastTouchPosition = start;
			UICamera.Notify(from, "OnPress", true);
			UICamera.Notify(from, "OnDragStart", null);
			to = FindPath(toPath);
			Vector2 end = to == null ? start : (Vector2)Camera.main.WorldToScreenPoint(to.transform.position);
			DragRecognizer drag = gestures.dragRecognizer;
			bool dragged = drag.Raise(ContinuousGesturePhase.Started, start, Vector2.zero) && drag.Raise(ContinuousGesturePhase.Updated, end, end - start) && drag.Raise(ContinuousGesturePhase.Ended, end, Vector2.zero);
			UICamera.Notify(from, "OnDragEnd", null);
			UICamera.Notify(from, "OnPress", false);
			return dragged;
		}

		// The active object at "Root/child/child", or else the active object whose path ends so.
		public static GameObject FindPath(string path)
		{
			GameObject go = GameObject.Find(path);
			if (go != null) return go;
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				string p = Path(t);
				if (p.EndsWith("/" + path)) return t.gameObject;
			}
			return null;
		}

		public static string Path(Transform t)
		{
			return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
		}

		// What the screen shows: the scene, the open windows, the tutorial's tooltip, the labels with text,
		// the bars and the buttons (those not faded out).
		public static void Show(TextWriter output)
		{
			var lines = new StringBuilder();
			lines.AppendLine("scene " + Application.loadedLevelName);
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				Window w = t.GetComponent<Window>();
				if (w != null || t.name.EndsWith("window", StringComparison.OrdinalIgnoreCase))
					lines.AppendLine("window " + Path(t) + (w == null || string.IsNullOrEmpty(w.header) ? "" : " [" + w.header + "]"));
			}
			foreach (Tooltip t in UnityEngine.Object.FindObjectsOfType<Tooltip>())
				lines.AppendLine("tooltip " + Path(t.transform) + " [" + t.tooltipType + "]");
			foreach (UILabel l in UnityEngine.Object.FindObjectsOfType<UILabel>())
				if (l.enabled && !string.IsNullOrEmpty(l.text) && Seen(l.transform)) lines.AppendLine("label " + Path(l.transform) + ": " + l.text);
			foreach (UIProgressBar b in UnityEngine.Object.FindObjectsOfType<UIProgressBar>())
				if (Seen(b.transform)) lines.AppendLine("bar " + Path(b.transform) + ": " + Mathf.FloorToInt(b.value * 100) + "%");
			foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
				if (Seen(b.transform)) lines.AppendLine("button " + Path(b.transform) + (b.isEnabled ? "" : " (off)"));
			output.Write(lines.ToString());
		}

		// Not fully transparent: no widget or panel on the object or around it has faded out.
		static bool Seen(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (UIRect rect in t.GetComponents<UIRect>())
					if (rect.alpha <= 0) return false;
			return true;
		}
	}
}
