// Replaces the outside servers the game talks to. Usage: dotnet run --project stubs/Services [-- --lobby-port N]
using System;
using System.Threading;

namespace Services
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int lobbyPort = 15940;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--lobby-port") lobbyPort = int.Parse(args[i + 1]);
			Lobby lobby = new Lobby(lobbyPort);
			lobby.Start();
			Console.WriteLine("Lobby server listening on port " + lobbyPort);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
