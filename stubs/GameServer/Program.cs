// Stand-in for WarSpace's game server: a plain in-memory server, NOT the real one (see Server.cs).
// Usage: dotnet run --project stubs/GameServer -- <port>   (listens on 127.0.0.1, default port 5055)
// Typed lines: "drop SECONDS" closes every connection and listens again after SECONDS (state kept);
// "version V" requires client version V from now on. At the end of standard input it keeps serving.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5055);
			try { server.Start(); }
			catch (SocketException e) { Console.Error.WriteLine("GameServer: cannot listen on 127.0.0.1:" + server.Port + ": " + e.Message); Environment.Exit(1); }
			Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 2 && w[0] == "drop")
				{
					server.Stop();
					Console.WriteLine("GameServer: every connection dropped; listening again in " + w[1] + " s");
					Thread.Sleep(TimeSpan.FromSeconds(double.Parse(w[1], CultureInfo.InvariantCulture)));
					server.Start();
					Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
				}
				else if (w.Length == 2 && w[0] == "version") { server.RequiredVersion = w[1]; Console.WriteLine("GameServer: version " + w[1] + " required from now on"); }
				else if (w.Length > 0) Console.WriteLine("GameServer: typed lines are \"drop SECONDS\" and \"version V\"");
			}
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
