// Stand-in game server: console start (port from the first argument, default 5080).
using System;
using System.Threading;

namespace GameServer
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port = 5080;
			if (args.Length > 0 && !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: GameServer [port]");
				return 2;
			}

			using (Server server = Server.Start(port))
			{
				Console.WriteLine("[GameServer] listening on " + server.Url + " (Ctrl+C stops)");
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) =>
				{
					e.Cancel = true;
					stop.Set();
				};
				stop.WaitOne();
			}
			return 0;
		}
	}
}
