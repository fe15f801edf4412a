// Stands in for Forge Networking (a small working replacement): NetworkingManager (the game's view of the primary socket) and Cache.
using System;
using System.Collections.Generic;

namespace BeardedManStudios.Network
{
	public class NetworkingManager
	{
		static readonly NetworkingManager instance = new NetworkingManager();

		public static NetworkingManager Instance { get { return instance; } }
		public static NetWorker Socket { get { return Networking.PrimarySocket; } }
		/// <summary>True while a socket is open, connected yet or not.</summary>
		public static bool IsOnline { get { return Socket != null; } }
		public NetWorker OwningNetWorker { get { return Socket; } }

		/// <summary>This peer's player name, also told to the host.</summary>
		public void SetName(string name)
		{
			if (Socket != null && Socket.Me != null) Socket.Me.SetName(name);
		}

		/// <summary>Every player in the game, the host first; a client asks the host, the callback comes later.</summary>
		public void PollPlayerList(Action<List<NetworkingPlayer>> callback)
		{
			if (Socket != null) Socket.PollPlayerList(callback);
		}
	}

	/// <summary>Values the host keeps for the clients to ask for.</summary>
	public static class Cache
	{
		public static void Set<T>(string key, T value)
		{
			NetWorker s = Networking.PrimarySocket;
			if (s != null && s.IsServer) s.cache[key] = value;
		}

		/// <summary>The host answers at once; a client's callback runs when the host's answer arrives (null when unknown).</summary>
		public static void Request<T>(string key, Action<object> callback)
		{
			NetWorker s = Networking.PrimarySocket;
			if (s != null) s.RequestCache(key, callback);
		}
	}
}
