// Stands in for the Forge master server (the lobby): keeps the games that hosts register, for ForgeMasterServer.
// One request per TCP connection, a JSON line each way: {"op":"register"|"update"|"unregister"|"list", ...}.
// A game is known by the address its host connects from and the game's port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace Services
{
	public class Lobby
	{
		class Game { public string ip, name, gameType, comment; public int port, players, maxPlayers; }

		readonly TcpListener listener;
		readonly Dictionary<string, Game> games = new Dictionary<string, Game>();

		public Lobby(int port) { listener = TcpListener.Create(port); }

		public void Start() { Accept(listener, Serve); }

		// serves each connection on its own task
		internal static void Accept(TcpListener listener, Action<TcpClient> serve)
		{
			listener.Start();
			Task.Run(async () => {
				while (true)
				{
					TcpClient client = await listener.AcceptTcpClientAsync();
					_ = Task.Run(() => serve(client));
				}
			});
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					IPAddress address = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
					string ip = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
					string line = new StreamReader(stream).ReadLine();
					string reply;
					using (JsonDocument doc = JsonDocument.Parse(line)) reply = Handle(ip, doc.RootElement);
					StreamWriter w = new StreamWriter(stream);
					w.WriteLine(reply);
					w.Flush();
				}
				catch (Exception e) { Console.WriteLine("Lobby: bad request: " + e.Message); }
			}
		}

		string Handle(string ip, JsonElement req)
		{
			string op = req.GetProperty("op").GetString();
			lock (games)
			{
				if (op == "list")
					return JsonSerializer.Serialize(new { ok = true, hosts = games.Values.Select(g => new { ip = g.ip, port = g.port, name = g.name, gameType = g.gameType, comment = g.comment, players = g.players, maxPlayers = g.maxPlayers }) });
				int port = req.GetProperty("port").GetInt32();
				string key = ip + ":" + port;
				Game game;
				games.TryGetValue(key, out game);
				if (op == "register")
				{
					games[key] = new Game { ip = ip, port = port, name = req.GetProperty("name").GetString(), gameType = req.GetProperty("gameType").GetString(), comment = req.GetProperty("comment").GetString(), maxPlayers = req.GetProperty("maxPlayers").GetInt32() };
					Console.WriteLine("Lobby: registered " + key + " \"" + games[key].name + "\"");
				}
				else if (op == "update" && game != null) game.players = req.GetProperty("players").GetInt32();
				else if (op == "unregister" && games.Remove(key)) Console.WriteLine("Lobby: unregistered " + key);
				else return JsonSerializer.Serialize(new { ok = false, error = "unknown game or request: " + op });
			}
			return "{\"ok\":true}";
		}
	}
}
