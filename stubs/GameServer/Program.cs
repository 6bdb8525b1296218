// Stand-in for WarSpace's game server: a plain in-memory server, NOT the real one (see Server.cs).
// Usage: dotnet run --project stubs/GameServer -- <port>   (listens on 127.0.0.1, default port 5055)
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5055);
			server.Start();
			Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
