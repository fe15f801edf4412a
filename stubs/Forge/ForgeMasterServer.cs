// Stands in for Forge Networking (a small working replacement): ForgeMasterServer, the client of the lobby server
// (stubs/Services). One request per TCP connection: a JSON line out, a JSON line back. The lobby knows a game by
// the address it sees the host connect from and the game's port. Requests run in order on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using BeardedManStudios.Network.Unity;
using UnityEngine;

namespace BeardedManStudios.Network
{
	public static class ForgeMasterServer
	{
		/// <summary>The lobby's port (the Services program's default).</summary>
		public static ushort Port = 15940;
		static string defaultHost;
		static Task last = Task.CompletedTask;
		static readonly object gate = new object();

		public static void SetIp(string host) { defaultHost = host; }

		public static void RegisterServer(string host, ushort port, int maxPlayers, string name, string gameType = "", string comment = "", string password = "", string sceneName = "")
		{
			Send(host, 0, new Dictionary<string, object> { { "op", "register" }, { "port", port }, { "maxPlayers", maxPlayers }, { "name", name ?? "" }, { "gameType", gameType ?? "" }, { "comment", comment ?? "" } }, null);
		}

		public static void UpdateServer(string host, ushort port, int playerCount)
		{
			Send(host, 0, new Dictionary<string, object> { { "op", "update" }, { "port", port }, { "players", playerCount } }, null);
		}

		public static void UnRegisterServer(string host, ushort port)
		{
			Send(host, 0, new Dictionary<string, object> { { "op", "unregister" }, { "port", port } }, null);
		}

		/// <summary>The listed games, marked as discovered; lobbyPort 0 means Port. The callback runs on a background thread.</summary>
		public static void GetHosts(string host, ushort lobbyPort, Action<HostInfo[]> callback)
		{
			Send(host, lobbyPort, new Dictionary<string, object> { { "op", "list" } }, reply => {
				HostInfo[] hosts = reply.GetProperty("hosts").EnumerateArray().Select(h => new HostInfo {
					ipAddress = h.GetProperty("ip").GetString(),
					port = h.GetProperty("port").GetUInt16(),
					name = h.GetProperty("name").GetString(),
					comment = h.GetProperty("comment").GetString(),
					connectedPlayers = h.GetProperty("players").GetInt32(),
					maxPlayers = h.GetProperty("maxPlayers").GetInt32(),
					DiscoveredGame = true
				}).ToArray();
				if (callback != null) callback(hosts);
			});
		}

		static void Send(string host, ushort lobbyPort, Dictionary<string, object> request, Action<JsonElement> onReply)
		{
			if (string.IsNullOrEmpty(host)) host = defaultHost;
			if (string.IsNullOrEmpty(host))
			{
				Debug.LogWarning("No lobby server address: " + request["op"] + " skipped");
				return;
			}
			string line = JsonSerializer.Serialize(request);
			lock (gate) last = last.ContinueWith(_ => {
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(host, lobbyPort == 0 ? Port : lobbyPort);
						client.ReceiveTimeout = 5000;
						NetworkStream stream = client.GetStream();
						StreamWriter w = new StreamWriter(stream);
						w.WriteLine(line);
						w.Flush();
						using (JsonDocument reply = JsonDocument.Parse(new StreamReader(stream).ReadLine()))
						{
							if (!reply.RootElement.GetProperty("ok").GetBoolean()) throw new NetworkException(reply.RootElement.GetProperty("error").GetString());
							if (onReply != null) onReply(reply.RootElement);
						}
					}
				}
				catch (Exception e) { MainThreadManager.Run(() => Debug.LogWarning("Lobby server " + host + ": " + request["op"] + " failed: " + e.Message)); }
			});
		}
	}
}
