// Replaces the outside servers the game talks to. Usage: dotnet run --project stubs/Services [-- --lobby-port N] [--signup-port N]
using System;
using System.Threading;

namespace Services
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int lobbyPort = 15940, signUpPort = 80;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--lobby-port") lobbyPort = int.Parse(args[i + 1]);
				if (args[i] == "--signup-port") signUpPort = int.Parse(args[i + 1]);
			}
			Lobby lobby = new Lobby(lobbyPort);
			lobby.Start();
			Console.WriteLine("Lobby server listening on port " + lobbyPort);
			new SignUp(signUpPort).Start();
			Console.WriteLine("Sign-up server listening on port " + signUpPort);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
