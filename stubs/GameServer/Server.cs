// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 that answers the paths the client's commands send, from one user state (State) and the content file it ships (content.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JsonFx.Json;
using models.content;
using models.content.building;
using models.content.level;
using models.user;

namespace GameServer
{
	/// <summary>
	/// A refusal the client knows: the reply is 400 with {"code":N}, N one of ServerError's codes.
	/// </summary>
	public class Refusal : Exception
	{
		public readonly int code;

		public Refusal(int code) : base("refused with code " + code)
		{
			this.code = code;
		}
	}

	/// <summary>
	/// Requests are answered one at a time, in the order they come. Every game reply carries the
	/// content version and the server time. The rules of each path are in the other Server files.
	/// </summary>
	public partial class Server
	{
		public const long ContentVersion = 1;

		/// <summary>
		/// The password ContentModel.Load decrypts the content with.
		/// </summary>
		const string ContentPassword = "CONTENT_KEY_PLACEHOLDER";

		public static readonly string contentText = ReadContent();
		public static readonly ContentResult content = JsonReader.Deserialize<ContentResult>(contentText);

		public string Url { get; private set; }
		public State State { get; set; }
		public TextWriter log;

		delegate object Handler(Match match, string body);

		class Route
		{
			public string method;
			public Regex path;
			public Handler handler;
		}

		readonly List<Route> routes = new List<Route>();
		HttpListener listener;
		Thread thread;

		public static long Now
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
		}

		/// <summary>
		/// Midnight (UTC) of the current day in milliseconds, as the client's Server.Today.
		/// </summary>
		public static long Today
		{
			get { return Now - Now % 86400000; }
		}

		/// <summary>
		/// Port 0 takes a free port. The server starts with a fresh user state.
		/// </summary>
		public static Server Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}

			var server = new Server();
			server.State = new State(Now);
			server.Url = "http://127.0.0.1:" + port;
			server.AddRoutes();
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.Url + "/");
			server.listener.Prefixes.Add("http://localhost:" + port + "/");
			server.listener.Start();
			server.thread = new Thread(server.Listen) { IsBackground = true, Name = "GameServer" };
			server.thread.Start();
			return server;
		}

		public void Stop()
		{
			listener.Stop();
			listener.Close();
			thread.Join(2000);
		}

		void AddRoutes()
		{
			On("POST", "/register", Register);
			On("POST", "/auth", Auth);
			On("POST", "/auth/google", (m, body) => { throw new Refusal(174); });
			On("POST", "/auth/facebook", (m, body) => { throw new Refusal(152); });
			On("GET", "/content", Content);
			On("GET", "/sync", Sync);
			On("GET", "/offlinesync", OfflineSync);
			On("GET", "/ping", (m, body) => new PingResult { status = true });
			AddTownRoutes();
			AddBattleRoutes();
			AddMetaRoutes();
		}

		void On(string method, string pattern, Handler handler)
		{
			routes.Add(new Route { method = method, path = new Regex("^" + pattern + "$"), handler = handler });
		}

		void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					if (log != null)
						log.WriteLine(e);
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();

			int status = 200;
			string text;
			try
			{
				text = Dispatch(request.HttpMethod, path, body, out status);
			}
			catch (Refusal refusal)
			{
				status = 400;
				text = "{\"code\":" + refusal.code + "}";
			}
			catch (Exception e)
			{
				status = 500;
				text = JsonWriter.Serialize(e.Message);
				if (log != null)
					log.WriteLine(e);
			}

			if (log != null)
				log.WriteLine(request.HttpMethod + " " + path + " -> " + status);

			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		string Dispatch(string method, string path, string body, out int status)
		{
			foreach (Route route in routes)
			{
				if (route.method != method)
					continue;
				Match match = route.path.Match(path);
				if (!match.Success)
					continue;

				status = 200;
				lock (this)
				{
					// A refused request changes nothing: the state is put back as it was.
					string before = JsonWriter.Serialize(State);
					MetricsModel metrics = JsonReader.Deserialize<MetricsModel>(JsonWriter.Serialize(State.metrics));
					object result;
					try
					{
						result = route.handler(match, body);
					}
					catch (Exception)
					{
						State = JsonReader.Deserialize<State>(before);
						throw;
					}
					var game = result as GameResultBase;
					if (game != null)
					{
						game.contentVersion = ContentVersion;
						game.time = Now;
						ChangedMetrics(metrics, game);
					}
					return JsonWriter.Serialize(result);
				}
			}
			status = 404;
			return JsonWriter.Serialize("no such path: " + method + " " + path);
		}

		/// <summary>
		/// Every metric a request changed goes with its reply, so the client's achievements see it.
		/// </summary>
		void ChangedMetrics(MetricsModel before, GameResultBase result)
		{
			foreach (SimpleMetric metric in State.metrics.simpleMetrics)
				if (before[metric.id].value != metric.value)
					result.updatedSimpleMetrics.Add(metric);
			foreach (ArrayMetric metric in State.metrics.arrayMetrics)
			{
				var changed = new ArrayMetric { id = metric.id, values = new List<ArrayMetricValue>() };
				foreach (ArrayMetricValue value in metric.values)
					if (before[metric.id, value.index].value != value.value)
						changed.values.Add(value);
				if (changed.values.Count > 0)
					result.updatedArrayMetrics.Add(changed);
			}
		}

		static int Int(Match match, int group)
		{
			return int.Parse(match.Groups[group].Value);
		}

		static T Body<T>(string body)
		{
			return JsonReader.Deserialize<T>(body);
		}

		#region content
		static string ReadContent()
		{
			using (Stream stream = typeof(Server).Assembly.GetManifestResourceStream("content.json"))
			using (var reader = new StreamReader(stream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// AES-256-CBC with PKCS7 padding, the key the SHA-256 of the password: Base64 of a random
		/// 16-byte IV followed by the cipher text, as Common.Cryptography.AES decrypts it.
		/// </summary>
		public static string Encrypt(string plainText, string password)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);
				byte[] all = new byte[aes.IV.Length + cipher.Length];
				Buffer.BlockCopy(aes.IV, 0, all, 0, aes.IV.Length);
				Buffer.BlockCopy(cipher, 0, all, aes.IV.Length, cipher.Length);
				return Convert.ToBase64String(all);
			}
		}

		object Content(Match match, string body)
		{
			return new ContentEncryptedResult { content = Encrypt(contentText, ContentPassword) };
		}

		static UnitModel UnitModelOf(int id)
		{
			UnitModel model = content.units.Find(x => x.unitId == id);
			if (model == null)
				throw new Refusal(400);
			return model;
		}

		static BuildingModel BuildingModelOf(int id)
		{
			BuildingModel model = content.buildings.Find(x => x.buildingId == id);
			if (model == null)
				throw new Refusal(300);
			return model;
		}

		static SpellModel SpellModelOf(int id)
		{
			SpellModel model = content.spells.Find(x => x.spellId == id);
			if (model == null)
				throw new Refusal(600);
			return model;
		}

		static LevelModel LevelModelOf(int id)
		{
			LevelModel model = content.levels.Find(x => x.levelId == id);
			if (model == null)
				throw new Refusal(214);
			return model;
		}
		#endregion

		#region sign-in and sync
		/// <summary>
		/// A new account replaces the one user the server keeps.
		/// </summary>
		object Register(Match match, string body)
		{
			State = new State(Now);
			return new RegisterResult
			{
				token = State.token,
				buildings = State.buildings,
				wallet = State.wallet,
				seasonRewards = State.seasonRewards,
			};
		}

		/// <summary>
		/// Only the token the server handed out signs in (else 100, and the client registers anew);
		/// each sign-in opens a new session. gameVersion is the client's own bundle version.
		/// </summary>
		object Auth(Match match, string body)
		{
			var data = Body<AuthCommand.Data>(body);
			if (data == null || data.token == null || data.token != State.token)
				throw new Refusal(100);
			State.sessionToken = State.NewToken();
			return new AuthResult
			{
				sessionToken = State.sessionToken,
				gameVersion = new[] { 3, 0, 0 },
				transferToken = null,
			};
		}

		object Sync(Match match, string body)
		{
			State s = State;
			return new SyncResult
			{
				name = s.name,
				dailyPve = s.dailyPve,
				dailyPvp = s.dailyPvp,
				questSpellTower = s.questSpellTower,
				dailyPvpReward = s.dailyPvpReward,
				dailyPveReward = s.dailyPveReward,
				defenseDate = s.defenseDate,
				seasonEndTime = s.seasonEndTime,
				seasonRewards = s.seasonRewards,
				league = League(s.rating),
				version = s.version,
				spells = s.spells,
				progress = s.progress,
				rating = s.rating,
				defenseLogCheckTime = s.defenseLogCheckTime,
				wallet = s.wallet,
				buildings = s.buildings,
				metrics = s.metrics,
				units = s.units,
				unitTrainQueue = s.unitTrainQueue,
				spellProductionQueue = s.spellProductionQueue,
				missionInfo = s.missionInfo,
				defense2 = s.defense,
			};
		}

		/// <summary>
		/// Normally answered by OfflineTutorial on the device; the server gives the same state.
		/// </summary>
		object OfflineSync(Match match, string body)
		{
			State s = State;
			return new OfflineSyncResult
			{
				name = s.name,
				spells = s.spells,
				progress = s.progress,
				rating = s.rating,
				defenseLogCheckTime = s.defenseLogCheckTime,
				defenseDate = s.defenseDate,
				wallet = s.wallet,
				buildings = s.buildings,
				metrics = s.metrics,
				units = s.units,
				unitTrainQueue = s.unitTrainQueue,
				spellProductionQueue = s.spellProductionQueue,
				missionInfo = s.missionInfo,
				defense2 = s.defense,
			};
		}
		#endregion

		static int League(int rating)
		{
			return content.town.GetLeagueByRating(rating);
		}
	}
}
