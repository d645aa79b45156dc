// Stand-in for the game's server: the console start of Server (GameServer --port N, default 8080), running until Enter or Ctrl+C.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);

			Server server = Server.Start(port);
			server.log = Console.Out;
			Console.WriteLine("Game server stand-in on " + server.Url);

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
