// Stands in for Forge Networking (a small working replacement): NetWorker, the socket of one peer, and CrossPlatformUDP.
// "UDP" and "TCP" hosting both run over TCP sockets (reliable, ordered); CrossPlatformUDP only adds the packet-drop
// and latency simulation. The host is the hub: clients send to it and it relays to the others. Sockets are read on
// background threads; every message is handled on the main thread, when MainThreadManager pumps the sockets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace BeardedManStudios.Network
{
	public class NetworkException : Exception
	{
		public NetworkException(string message) : base(message) { }
	}

	public class NetWorker
	{
		public delegate void BasicEvent();
		public delegate void PlayerEvent(NetworkingPlayer player);
		public delegate void DisconnectEvent(string reason);
		public delegate void NetworkErrorEvent(Exception exception);

		public event BasicEvent connected, connectTimeout;
		public event PlayerEvent playerConnected, playerDisconnected, clientReady;
		public event DisconnectEvent serverDisconnected;
		public event NetworkErrorEvent error;

		public bool IsServer { get; private set; }
		public bool Connected { get; private set; }
		public ushort Port { get; private set; }
		/// <summary>On the host, the connected clients (the host itself is not in it); empty on a client.</summary>
		public List<NetworkingPlayer> Players { get; private set; }
		/// <summary>How many clients the host lets in; 0 keeps the game to the host.</summary>
		public int MaxConnections;
		public string AuthHash = string.Empty;
		/// <summary>Milliseconds a client waits for the host before connectTimeout; 0 reports a failed connect as an error.</summary>
		public int ConnectTimeout;

		internal NetworkingPlayer Me;
		internal bool relayToAll = true;
		internal readonly Dictionary<ulong, SimpleNetworkedMonoBehavior> objects = new Dictionary<ulong, SimpleNetworkedMonoBehavior>();
		internal readonly Dictionary<string, object> cache = new Dictionary<string, object>();
		internal const ulong SceneIdBase = ulong.MaxValue / 2;

		struct Packet { public Conn conn; public byte[] data; public Action action; public long due; }
		class Buffered { public ulong id; public byte[] rpc; }
		readonly ConcurrentQueue<Packet> inbox = new ConcurrentQueue<Packet>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Dictionary<ulong, NetworkingPlayer> players = new Dictionary<ulong, NetworkingPlayer>();
		float proximityDistance = -1f;
		bool open = true, gaveUp;
		Exception connectFailure;
		// host
		TcpListener listener;
		readonly List<Conn> conns = new List<Conn>();
		readonly List<Buffered> buffer = new List<Buffered>();
		readonly Dictionary<string, DateTime> bans = new Dictionary<string, DateTime>();
		ulong nextObjectId = 1, nextPlayerId = 1;
		// client
		Conn server;
		int nextToken;
		readonly Dictionary<int, Action<SimpleNetworkedMonoBehavior>> pendingInstantiates = new Dictionary<int, Action<SimpleNetworkedMonoBehavior>>();
		readonly Dictionary<int, Action<object>> cacheRequests = new Dictionary<int, Action<object>>();
		readonly Queue<Action<List<NetworkingPlayer>>> playerListRequests = new Queue<Action<List<NetworkingPlayer>>>();

		internal NetWorker() { Players = new List<NetworkingPlayer>(); }

		protected virtual bool Dropped(bool reliable) { return false; }
		protected virtual int Latency { get { return 0; } }

		#region start and stop
		internal void StartHost(ushort port, int maxConnections, string bindAddress)
		{
			IsServer = true;
			Port = port;
			MaxConnections = maxConnections;
			Me = players[0] = new NetworkingPlayer(this, 0, null);
			try
			{
				listener = bindAddress == null ? TcpListener.Create(port) : new TcpListener(System.Net.IPAddress.Parse(bindAddress), port);
				listener.Start();
			}
			catch (Exception e)
			{
				Post(() => { if (error != null) error(e); });
				return;
			}
			Connected = true;
			RegisterScene();
			Post(() => { if (connected != null) connected(); });
			Thread accept = new Thread(() => {
				try
				{
					while (open)
					{
						Conn c = new Conn(listener.AcceptTcpClient());
						lock (conns) conns.Add(c);
						c.StartReading(Received);
					}
				}
				catch (Exception) { }
			});
			accept.IsBackground = true;
			accept.Start();
		}

		internal void StartClient(string host, ushort port, string authHash)
		{
			Port = port;
			Thread t = new Thread(() => {
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(host, port);
					server = new Conn(client);
					server.Send(Wire.Build(Msg.Hello, w => w.Write(authHash ?? string.Empty)));
					server.StartReading(Received);
					if (!open) server.Close();
				}
				catch (Exception e) { Post(() => connectFailure = e); }
			});
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>Closes this socket: the host says goodbye to every client, a client to the host.</summary>
		public void Disconnect()
		{
			if (!open) return;
			byte[] bye = Wire.Build(Msg.Bye, w => w.Write("The host closed the game"));
			if (IsServer) foreach (NetworkingPlayer p in Players) p.conn.Send(bye);
			else if (server != null) server.Send(Wire.Build(Msg.Bye, w => w.Write(string.Empty)));
			Teardown();
		}

		/// <summary>Host only: tells the player why and closes its connection; it leaves Players on the next frame.</summary>
		public void Disconnect(NetworkingPlayer player, string reason)
		{
			if (!IsServer || player == null || player.conn == null) return;
			player.conn.Send(Wire.Build(Msg.Bye, w => w.Write(reason ?? string.Empty)));
			player.conn.Close();
		}

		public void BanPlayer(NetworkingPlayer player, int minutes)
		{
			if (!IsServer || player == null || player.conn == null) return;
			bans[player.conn.Address] = DateTime.UtcNow.AddMinutes(minutes);
			Disconnect(player, "You were banned from this game for " + minutes + " minutes");
		}

		/// <summary>The host then sends proximity RPCs only to players whose player object is within this distance.</summary>
		public void MakeProximityBased(float distance) { proximityDistance = distance; }

		void Teardown()
		{
			if (!open) return;
			open = false;
			Connected = false;
			try { if (listener != null) listener.Stop(); } catch (Exception) { }
			if (server != null) server.Close();
			lock (conns) foreach (Conn c in conns) c.Close();
			Networking.Forget(this);
			NetWorker prev = Networking.current;
			Networking.current = this;
			try
			{
				foreach (SimpleNetworkedMonoBehavior o in objects.Values.Distinct().ToList())
					if (o != null && !o.sceneObject && o.isPlayer) o.Disconnect();
			}
			finally { Networking.current = prev; }
			objects.Clear();
		}
		#endregion

		#region main-thread pump
		void Received(Conn c, byte[] data)
		{
			inbox.Enqueue(new Packet { conn = c, data = data, due = clock.ElapsedMilliseconds + Latency });
		}

		void Post(Action action)
		{
			inbox.Enqueue(new Packet { action = action, due = clock.ElapsedMilliseconds });
		}

		internal void Pump()
		{
			Packet p;
			while (open && inbox.TryPeek(out p) && p.due <= clock.ElapsedMilliseconds)
			{
				inbox.TryDequeue(out p);
				NetWorker prev = Networking.current;
				Networking.current = this;
				try
				{
					if (p.action != null) p.action();
					else if (p.data == null) Closed(p.conn);
					else Handle(p.conn, p.data);
				}
				catch (Exception e) { Debug.LogException(e); }
				finally { Networking.current = prev; }
				Unity.MainThreadManager.RunQueued();
			}
			if (open && !IsServer && !Connected && !gaveUp)
			{
				if (ConnectTimeout > 0 && clock.ElapsedMilliseconds > ConnectTimeout)
				{
					gaveUp = true;
					if (connectTimeout != null) connectTimeout();
				}
				else if (ConnectTimeout <= 0 && connectFailure != null)
				{
					gaveUp = true;
					if (error != null) error(connectFailure);
				}
			}
		}

		void Closed(Conn c)
		{
			if (IsServer)
			{
				lock (conns) conns.Remove(c);
				RemovePlayer(c.Player);
			}
			else if (open && c == server)
			{
				if (serverDisconnected != null) serverDisconnected("The connection to the host was lost");
				Teardown();
			}
		}

		void Admit(Conn c, string hash)
		{
			DateTime until;
			string reason = null;
			if (hash != (AuthHash ?? string.Empty)) reason = "The host runs another version of the game";
			else if (bans.TryGetValue(c.Address, out until) && until > DateTime.UtcNow) reason = "You are banned from this game";
			else if (Players.Count >= MaxConnections) reason = "The game is full";
			if (reason != null)
			{
				c.Send(Wire.Build(Msg.Refuse, w => w.Write(reason)));
				c.Close();
				return;
			}
			NetworkingPlayer p = new NetworkingPlayer(this, nextPlayerId++, c);
			players[p.NetworkId] = p;
			c.Player = p;
			Players.Add(p);
			c.Send(Wire.Build(Msg.Welcome, w => w.Write(p.NetworkId)));
			foreach (Buffered b in buffer)
			{
				byte[] m = b.rpc ?? InstantiateMessage(b.id, 0);
				if (m != null) c.Send(m);
			}
			c.Send(Wire.Build(Msg.ReplayDone, null));
			if (playerConnected != null) playerConnected(p);
		}

		void RemovePlayer(NetworkingPlayer p)
		{
			if (p == null || !Players.Remove(p)) return;
			players.Remove(p.NetworkId);
			// The leaving player's own object goes (its Disconnect hook); whatever else it owned returns to the host.
			foreach (SimpleNetworkedMonoBehavior o in objects.Values.Distinct().ToList())
			{
				if (o == null || o.sceneObject || o.OwnerId != p.NetworkId) continue;
				if (o.NetworkedId == p.playerObjectId) o.Disconnect();
				else SetOwner(o, 0, null);
			}
			if (playerDisconnected != null) playerDisconnected(p);
		}

		void Handle(Conn c, byte[] data)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(data));
			Msg kind = (Msg)r.ReadByte();
			if (IsServer)
			{
				if (kind == Msg.Ping)
				{
					c.Send(Wire.Build(Msg.Pong, w => { w.Write(Players.Count); w.Write(MaxConnections); }));
					c.Close();
					return;
				}
				if (kind == Msg.Hello) { if (c.Player == null) Admit(c, r.ReadString()); return; }
				if (c.Player == null) return;
			}
			SimpleNetworkedMonoBehavior o;
			switch (kind)
			{
				case Msg.Welcome:
					Me = new NetworkingPlayer(this, r.ReadUInt64(), null);
					players[Me.NetworkId] = Me;
					Connected = true;
					RegisterScene();
					if (connected != null) connected();
					break;
				case Msg.ReplayDone:
					server.Send(Wire.Build(Msg.Ready, null));
					break;
				case Msg.Ready:
					if (clientReady != null) clientReady(c.Player);
					break;
				case Msg.Refuse:
				case Msg.Bye:
					if (IsServer) { c.Close(); break; }
					string reason = r.ReadString();
					if (serverDisconnected != null) serverDisconnected(reason);
					Teardown();
					break;
				case Msg.InstantiateRequest:
				{
					int token = r.ReadInt32();
					string path = r.ReadString();
					Vector3 pos = (Vector3)Wire.ReadValue(r);
					Quaternion rot = (Quaternion)Wire.ReadValue(r);
					HostInstantiate(path, pos, rot, (NetworkReceivers)r.ReadByte(), c.Player.NetworkId, c, token, null);
					break;
				}
				case Msg.Instantiate:
				{
					ulong id = r.ReadUInt64();
					string path = r.ReadString();
					Vector3 pos = (Vector3)Wire.ReadValue(r);
					Quaternion rot = (Quaternion)Wire.ReadValue(r);
					int token = r.ReadInt32();
					Action<SimpleNetworkedMonoBehavior> callback = null;
					if (token != 0 && pendingInstantiates.TryGetValue(token, out callback)) pendingInstantiates.Remove(token);
					SimpleNetworkedMonoBehavior[] comps = Create(path, pos, rot, id, r, 0);
					if (comps != null) StartObjects(comps, r, callback);
					break;
				}
				case Msg.Rpc:
				{
					o = Find(r.ReadUInt64());
					string method = r.ReadString();
					NetworkReceivers receivers = (NetworkReceivers)r.ReadByte();
					ulong target = r.ReadUInt64();
					bool runOnServer = r.ReadBoolean(), reliable = r.ReadBoolean();
					object[] args = new object[r.ReadInt32()];
					for (int i = 0; i < args.Length; i++) args[i] = Wire.ReadValue(r);
					if (o == null) break;
					if (IsServer) Route(o, data, method, receivers, target, runOnServer, reliable, c, args);
					else o.InvokeRpc(method, args);
					break;
				}
				case Msg.Sync:
				case Msg.Transform:
					o = Find(r.ReadUInt64());
					if (o == null) break;
					if (IsServer) SendAll(data, c, null, kind == Msg.Sync);
					if (!o.IsOwner)
					{
						NetworkedMonoBehavior n = o as NetworkedMonoBehavior;
						if (n == null) break;
						if (kind == Msg.Sync) n.ReadSync(r, true);
						else n.ApplyTransform((Vector3)Wire.ReadValue(r), (Quaternion)Wire.ReadValue(r));
					}
					break;
				case Msg.Destroy:
					o = Find(r.ReadUInt64());
					if (o != null) DestroyObject(o, c);
					break;
				case Msg.Owner:
					o = Find(r.ReadUInt64());
					if (o != null) SetOwner(o, r.ReadUInt64(), c);
					break;
				case Msg.CacheRequest:
				{
					int token = r.ReadInt32();
					object value;
					cache.TryGetValue(r.ReadString(), out value);
					c.Send(Wire.Build(Msg.CacheReply, w => { w.Write(token); Wire.WriteValue(w, value); }));
					break;
				}
				case Msg.CacheReply:
				{
					Action<object> callback;
					int token = r.ReadInt32();
					if (cacheRequests.TryGetValue(token, out callback)) { cacheRequests.Remove(token); callback(Wire.ReadValue(r)); }
					break;
				}
				case Msg.PlayerListRequest:
					c.Send(Wire.Build(Msg.PlayerList, w => {
						w.Write(Players.Count + 1);
						foreach (NetworkingPlayer p in new[] { Me }.Concat(Players)) { w.Write(p.NetworkId); w.Write(p.Name); w.Write(p.playerObjectId); }
					}));
					break;
				case Msg.PlayerList:
				{
					List<NetworkingPlayer> list = new List<NetworkingPlayer>();
					for (int n = r.ReadInt32(); n > 0; n--)
					{
						NetworkingPlayer p = PlayerById(r.ReadUInt64());
						p.Name = r.ReadString();
						p.playerObjectId = r.ReadUInt64();
						list.Add(p);
					}
					if (playerListRequests.Count > 0) playerListRequests.Dequeue()(list);
					break;
				}
				case Msg.SetName:
					c.Player.Name = r.ReadString();
					break;
			}
		}
		#endregion

		#region objects
		internal SimpleNetworkedMonoBehavior Find(ulong id)
		{
			SimpleNetworkedMonoBehavior o;
			if (!objects.TryGetValue(id, out o)) return null;
			if (o == null) { objects.Remove(id); return null; }
			return o;
		}

		internal void Forget(SimpleNetworkedMonoBehavior o)
		{
			SimpleNetworkedMonoBehavior known;
			if (objects.TryGetValue(o.NetworkedId, out known) && ReferenceEquals(known, o)) objects.Remove(o.NetworkedId);
		}

		internal NetworkingPlayer PlayerById(ulong id)
		{
			NetworkingPlayer p;
			if (!players.TryGetValue(id, out p) && !IsServer) players[id] = p = new NetworkingPlayer(this, id, null);
			return p;
		}

		/// <summary>Scene objects (those no Instantiate made; inactive ones of the active scene too) get ids from their
		/// hierarchy path, the same on every peer.</summary>
		void RegisterScene()
		{
			List<SimpleNetworkedMonoBehavior> scene = Object.FindObjectsOfType<SimpleNetworkedMonoBehavior>()
				.Concat(SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true)))
				.Where(s => s.netRoot == null).Distinct().ToList();
			foreach (SimpleNetworkedMonoBehavior s in scene)
			{
				string path = s.GetType().FullName;
				for (Transform t = s.transform; t != null; t = t.parent) path = t.name + "/" + path;
				ulong hash = 14695981039346656037UL;
				foreach (char ch in path) hash = (hash ^ ch) * 1099511628211UL;
				ulong id = SceneIdBase + hash % (SceneIdBase - 2);
				while (objects.ContainsKey(id)) id++;
				s.SetupScene(id);
				objects[id] = s;
			}
			foreach (SimpleNetworkedMonoBehavior s in scene) s.CallNetworkStart();
			foreach (SimpleNetworkedMonoBehavior s in scene) s.CallNetworkInitialized();
		}

		/// <summary>Spawns the prefab and gives its networked behaviours consecutive ids, reading their owners from r.</summary>
		SimpleNetworkedMonoBehavior[] Create(string path, Vector3 pos, Quaternion rot, ulong id, BinaryReader r, ulong owner)
		{
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				Debug.LogError("Networked prefab not found in Resources: " + path);
				return null;
			}
			GameObject go = (GameObject)Object.Instantiate(prefab, pos, rot);
			SimpleNetworkedMonoBehavior[] comps = go.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true);
			for (int i = 0; i < comps.Length; i++)
			{
				comps[i].Setup(this, id + (ulong)i, r != null ? r.ReadUInt64() : owner, go, path);
				objects[id + (ulong)i] = comps[i];
			}
			if (comps.Length > 0 && comps[0].isPlayer)
			{
				NetworkingPlayer p = PlayerById(comps[0].OwnerId);
				if (p != null) p.playerObjectId = id;
			}
			return comps;
		}

		/// <summary>The hooks in Forge's order: NetworkStart, the initial NetSync values, the callback, NetworkInitialized.</summary>
		static void StartObjects(SimpleNetworkedMonoBehavior[] comps, BinaryReader state, Action<SimpleNetworkedMonoBehavior> callback)
		{
			foreach (SimpleNetworkedMonoBehavior s in comps) s.CallNetworkStart();
			if (state != null)
				foreach (SimpleNetworkedMonoBehavior s in comps)
					if (s is NetworkedMonoBehavior) ((NetworkedMonoBehavior)s).ReadSync(state, true);
			if (callback != null && comps.Length > 0) callback(comps[0]);
			foreach (SimpleNetworkedMonoBehavior s in comps) s.CallNetworkInitialized();
		}

		/// <summary>The object as it is now on the host: late joiners get its current place, owners and NetSync values.</summary>
		byte[] InstantiateMessage(ulong id, int token)
		{
			SimpleNetworkedMonoBehavior root = Find(id);
			if (root == null) return null;
			SimpleNetworkedMonoBehavior[] comps = root.netRoot.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true);
			Transform t = root.netRoot.transform;
			return Wire.Build(Msg.Instantiate, w => {
				w.Write(id);
				w.Write(root.prefabPath);
				Wire.WriteValue(w, t.position);
				Wire.WriteValue(w, t.rotation);
				w.Write(token);
				foreach (SimpleNetworkedMonoBehavior s in comps) w.Write(s.OwnerId);
				foreach (SimpleNetworkedMonoBehavior s in comps)
					if (s is NetworkedMonoBehavior) ((NetworkedMonoBehavior)s).WriteSync(w, null);
			});
		}

		internal void HostInstantiate(string path, Vector3 pos, Quaternion rot, NetworkReceivers receivers, ulong owner, Conn requester, int token, Action<SimpleNetworkedMonoBehavior> callback)
		{
			ulong id = nextObjectId;
			SimpleNetworkedMonoBehavior[] comps = Create(path, pos, rot, id, null, owner);
			if (comps == null) return;
			nextObjectId += (ulong)Math.Max(1, comps.Length);
			foreach (NetworkingPlayer p in Players) p.conn.Send(InstantiateMessage(id, p.conn == requester ? token : 0));
			if (receivers == NetworkReceivers.AllBuffered || receivers == NetworkReceivers.OthersBuffered) buffer.Add(new Buffered { id = id });
			StartObjects(comps, null, callback);
		}

		internal void RequestInstantiate(string path, Vector3 pos, Quaternion rot, NetworkReceivers receivers, Action<SimpleNetworkedMonoBehavior> callback)
		{
			int token = ++nextToken;
			pendingInstantiates[token] = callback;
			server.Send(Wire.Build(Msg.InstantiateRequest, w => {
				w.Write(token);
				w.Write(path);
				Wire.WriteValue(w, pos);
				Wire.WriteValue(w, rot);
				w.Write((byte)receivers);
			}));
		}

		/// <summary>Destroys the object here and, while connected, on every peer (the host forgets its buffered messages).</summary>
		internal void DestroyObject(SimpleNetworkedMonoBehavior o, Conn from)
		{
			GameObject root = o.netRoot != null ? o.netRoot : o.gameObject;
			List<ulong> ids = root.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true).Select(s => s.NetworkedId).ToList();
			if (open && Connected)
			{
				byte[] msg = Wire.Build(Msg.Destroy, w => w.Write(o.NetworkedId));
				if (IsServer)
				{
					SendAll(msg, from, null, true);
					buffer.RemoveAll(b => ids.Contains(b.id));
				}
				else if (from == null) server.Send(msg);
			}
			foreach (SimpleNetworkedMonoBehavior s in root.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true)) Forget(s);
			Object.Destroy(root);
		}

		internal void SetOwner(SimpleNetworkedMonoBehavior o, ulong owner, Conn from)
		{
			o.ApplyOwner(owner, Me.NetworkId);
			if (!open || !Connected) return;
			byte[] msg = Wire.Build(Msg.Owner, w => { w.Write(o.NetworkedId); w.Write(owner); });
			if (IsServer) SendAll(msg, from, null, true);
			else if (from == null) server.Send(msg);
		}

		/// <summary>An owner's NetSync changes or transform: the host sends them to everyone, a client to the host.</summary>
		internal void SendState(byte[] msg, bool reliable)
		{
			if (!open || !Connected) return;
			if (IsServer) SendAll(msg, null, null, reliable);
			else if (!Dropped(reliable)) server.Send(msg);
		}
		#endregion

		#region remote procedure calls
		internal void SendRpc(SimpleNetworkedMonoBehavior o, string method, NetworkReceivers receivers, NetworkingPlayer target, bool runOnServer, bool reliable, object[] args)
		{
			ulong targetId = target == null ? ulong.MaxValue : target.NetworkId;
			byte[] msg = Wire.Build(Msg.Rpc, w => {
				w.Write(o.NetworkedId);
				w.Write(method);
				w.Write((byte)receivers);
				w.Write(targetId);
				w.Write(runOnServer);
				w.Write(reliable);
				w.Write(args.Length);
				foreach (object a in args) Wire.WriteValue(w, a);
			});
			if (IsServer)
			{
				Route(o, msg, method, receivers, targetId, runOnServer, reliable, null, args);
				return;
			}
			bool local = targetId != ulong.MaxValue ? targetId == Me.NetworkId
				: receivers == NetworkReceivers.Owner || receivers == NetworkReceivers.ServerAndOwner ? o.IsOwner
				: !(receivers == NetworkReceivers.Server || receivers == NetworkReceivers.Others || receivers == NetworkReceivers.OthersBuffered || receivers == NetworkReceivers.OthersProximity);
			if (!Dropped(reliable)) server.Send(msg);
			if (local) o.InvokeRpc(method, args);
		}

		/// <summary>The host's routing of a call made here (from == null) or by a client.</summary>
		void Route(SimpleNetworkedMonoBehavior o, byte[] msg, string method, NetworkReceivers receivers, ulong target, bool runOnServer, bool reliable, Conn from, object[] args)
		{
			ulong sender = from == null ? 0 : from.Player.NetworkId;
			bool invoke;
			if (target != ulong.MaxValue)
			{
				invoke = target == 0 || runOnServer;
				if (target != 0 && target != sender) SendTo(target, msg);
			}
			else switch (receivers)
			{
				case NetworkReceivers.Server:
					invoke = true;
					break;
				case NetworkReceivers.Others:
				case NetworkReceivers.OthersBuffered:
				case NetworkReceivers.OthersProximity:
					invoke = from != null;
					SendAll(msg, from, receivers == NetworkReceivers.OthersProximity ? o : null, reliable);
					break;
				case NetworkReceivers.Owner:
				case NetworkReceivers.ServerAndOwner:
					invoke = o.OwnerId == 0 || receivers == NetworkReceivers.ServerAndOwner;
					if (o.OwnerId != 0 && o.OwnerId != sender) SendTo(o.OwnerId, msg);
					break;
				default:
					invoke = true;
					SendAll(msg, from, receivers == NetworkReceivers.AllProximity ? o : null, reliable);
					break;
			}
			if (target == ulong.MaxValue && (receivers == NetworkReceivers.AllBuffered || receivers == NetworkReceivers.OthersBuffered))
				buffer.Add(new Buffered { id = o.NetworkedId, rpc = msg });
			if (invoke) o.InvokeRpc(method, args);
		}

		void SendAll(byte[] msg, Conn except, SimpleNetworkedMonoBehavior near, bool reliable)
		{
			if (except != null && !relayToAll) return;
			foreach (NetworkingPlayer p in Players)
			{
				if (p.conn == except || Dropped(reliable)) continue;
				SimpleNetworkedMonoBehavior po = near != null && proximityDistance >= 0 ? p.PlayerObject : null;
				if (po != null && Vector3.Distance(po.transform.position, near.transform.position) > proximityDistance) continue;
				p.conn.Send(msg);
			}
		}

		void SendTo(ulong player, byte[] msg)
		{
			NetworkingPlayer p;
			if (players.TryGetValue(player, out p) && p.conn != null) p.conn.Send(msg);
		}
		#endregion

		#region cache, names and player list
		internal void RequestCache(string key, Action<object> callback)
		{
			if (IsServer)
			{
				object value;
				cache.TryGetValue(key, out value);
				callback(value);
				return;
			}
			if (!Connected) return;
			int token = ++nextToken;
			cacheRequests[token] = callback;
			server.Send(Wire.Build(Msg.CacheRequest, w => { w.Write(token); w.Write(key); }));
		}

		internal void SendName(string name)
		{
			if (!IsServer && Connected) server.Send(Wire.Build(Msg.SetName, w => w.Write(name)));
		}

		internal void PollPlayerList(Action<List<NetworkingPlayer>> callback)
		{
			if (IsServer)
			{
				callback(new[] { Me }.Concat(Players).ToList());
				return;
			}
			if (!Connected) return;
			playerListRequests.Enqueue(callback);
			server.Send(Wire.Build(Msg.PlayerListRequest, null));
		}
		#endregion
	}

	/// <summary>The protocol type Networking.Host and Connect return for UDP, with its test simulation settings.</summary>
	public class CrossPlatformUDP : NetWorker
	{
		/// <summary>0..1: the share of unreliable messages (URPC, transforms) thrown away when sent.</summary>
		public float packetDropSimulationChance;
		/// <summary>Milliseconds every received message waits before it is handled.</summary>
		public float networkLatencySimulationTime;
		readonly System.Random random = new System.Random();

		protected override bool Dropped(bool reliable) { return !reliable && packetDropSimulationChance > 0f && random.NextDouble() < packetDropSimulationChance; }
		protected override int Latency { get { return (int)networkLatencySimulationTime; } }
	}

	public class NetworkingPlayer
	{
		internal readonly NetWorker worker;
		internal readonly Conn conn;
		internal ulong playerObjectId;

		internal NetworkingPlayer(NetWorker worker, ulong id, Conn conn)
		{
			this.worker = worker;
			this.conn = conn;
			NetworkId = id;
			Name = id == 0 ? "Host" : "Player " + id;
		}

		public ulong NetworkId { get; private set; }
		public string Name { get; internal set; }
		/// <summary>The object this player spawned from a prefab marked isPlayer.</summary>
		public SimpleNetworkedMonoBehavior PlayerObject { get { return worker.Find(playerObjectId); } }

		/// <summary>Renames the player; a client's own name also goes to the host.</summary>
		public void SetName(string name)
		{
			Name = name;
			if (worker.Me == this) worker.SendName(name);
		}
	}
}
