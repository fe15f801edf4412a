// Stands in for Forge Networking (a small working replacement): Networking, the entry point that hosts, connects,
// instantiates and destroys networked objects, pings hosts and looks for a game on this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using BeardedManStudios.Network.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace BeardedManStudios.Network
{
	public static class Networking
	{
		/// <summary>Both run over TCP here (see NetWorker); UDP gives a CrossPlatformUDP with its simulation settings.</summary>
		public enum TransportationProtocolType { UDP, TCP }
		public delegate void PingEvent(HostInfo host, int time);
		public delegate void LanEndPointFoundEvent(IPEndPoint endpoint);

		public static event NetWorker.BasicEvent networkReset;
		public static event PingEvent pingReceived;
		public static event LanEndPointFoundEvent lanEndPointFound;

		static NetWorker primary;
		internal static NetWorker current;   // the socket whose message or object is being handled (peers in one process)
		static readonly List<NetWorker> sockets = new List<NetWorker>();
		static readonly Dictionary<GameObject, string> prefabPaths = new Dictionary<GameObject, string>();

		/// <summary>The game's socket; while a socket handles its own messages, that socket.</summary>
		public static NetWorker PrimarySocket { get { return current ?? primary; } }

		public static void SetPrimarySocket(NetWorker socket) { primary = socket; }

		/// <summary>Opens a host on the port (any interface, or overrideIP). No WinRT, web player or NAT punch-through here.</summary>
		public static NetWorker Host(ushort port, TransportationProtocolType protocolType, int maxConnections, bool isWinRT = false, string overrideIP = null, bool allowWebplayerConnection = false, bool relayToAll = true, bool useNat = false, NetWorker.NetworkErrorEvent errorCallback = null)
		{
			NetWorker s = Open(protocolType);
			s.relayToAll = relayToAll;
			if (errorCallback != null) s.error += errorCallback;
			s.StartHost(port, maxConnections, overrideIP);
			return s;
		}

		/// <summary>Joins the host at the address or host name; authHash must match the host's AuthHash.</summary>
		public static NetWorker Connect(string host, ushort port, TransportationProtocolType protocolType, bool isWinRT = false, bool useNat = false, bool isSecondary = false, string authHash = "")
		{
			NetWorker s = Open(protocolType);
			if (isSecondary && primary == s) primary = null;
			s.StartClient(host, port, authHash);
			return s;
		}

		static NetWorker Open(TransportationProtocolType protocolType)
		{
			MainThreadManager.Create();
			NetWorker s = protocolType == TransportationProtocolType.UDP ? new CrossPlatformUDP() : new NetWorker();
			sockets.Add(s);
			if (primary == null) primary = s;
			return s;
		}

		/// <summary>Closes every socket and resets networking.</summary>
		public static void Disconnect()
		{
			foreach (NetWorker s in sockets.ToArray()) s.Disconnect();
			primary = null;
			if (networkReset != null) networkReset();
		}

		internal static void Forget(NetWorker socket)
		{
			sockets.Remove(socket);
			if (primary == socket) primary = null;
		}

		internal static void ForgetObject(SimpleNetworkedMonoBehavior o)
		{
			foreach (NetWorker s in sockets) s.Forget(o);
		}

		internal static void Pump()
		{
			foreach (NetWorker s in sockets.ToArray()) s.Pump();
		}

		/// <summary>Spawns the prefab (kept under Resources) on every peer with the same NetworkedId; the callback runs here.</summary>
		public static void Instantiate(GameObject obj, Vector3 position, Quaternion rotation, NetworkReceivers receivers, Action<SimpleNetworkedMonoBehavior> callback = null)
		{
			NetWorker s = PrimarySocket;
			if (s == null || !s.Connected)
			{
				GameObject go = (GameObject)Object.Instantiate(obj, position, rotation);
				SimpleNetworkedMonoBehavior[] comps = go.GetComponentsInChildren<SimpleNetworkedMonoBehavior>(true);
				foreach (SimpleNetworkedMonoBehavior c in comps) c.netRoot = go;
				foreach (SimpleNetworkedMonoBehavior c in comps) c.CallOfflineStart();
				if (callback != null && comps.Length > 0) callback(comps[0]);
				return;
			}
			string path = PrefabPath(obj);
			if (s.IsServer) s.HostInstantiate(path, position, rotation, receivers, 0, null, 0, callback);
			else s.RequestInstantiate(path, position, rotation, receivers, callback);
		}

		/// <summary>The prefab's path under the Resources folder beside the program, found by loading the "*.prefab" files
		/// there (its own name first); else its name, Forge's rule for a prefab at the top of Resources.</summary>
		static string PrefabPath(GameObject prefab)
		{
			string path;
			if (prefabPaths.TryGetValue(prefab, out path)) return path;
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			IEnumerable<string> files = Directory.Exists(root) ? Directory.GetFiles(root, "*.prefab", SearchOption.AllDirectories) : new string[0];
			foreach (string file in files.OrderBy(f => Path.GetFileNameWithoutExtension(f) == prefab.name ? 0 : 1))
			{
				path = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
				if (ReferenceEquals(Resources.Load<GameObject>(path), prefab)) return prefabPaths[prefab] = path;
			}
			return prefab.name;
		}

		public static void Destroy(SimpleNetworkedMonoBehavior obj)
		{
			if (obj == null) return;
			NetWorker s = obj.OwningNetWorker;
			if (s != null) s.DestroyObject(obj, null);
			else Object.Destroy(obj.netRoot != null ? obj.netRoot : obj.gameObject);
		}

		/// <summary>Asks the host for its player counts; pingReceived gets them (filled into host) and the round trip in ms.</summary>
		public static void Ping(HostInfo host)
		{
			string address = host.ipAddress;
			ushort port = host.port;
			Background(() => {
				int ms;
				int[] counts = Probe(address, port, out ms);
				if (counts == null) return;
				MainThreadManager.Run(() => {
					host.connectedPlayers = counts[0];
					host.maxPlayers = counts[1];
					if (pingReceived != null) pingReceived(host, ms);
				});
			});
		}

		/// <summary>Looks for a host on this machine's addresses that answers on the port and takes players.</summary>
		public static void LanDiscovery(ushort port)
		{
			Background(() => {
				List<IPAddress> addresses = new List<IPAddress>();
				try { addresses.AddRange(Dns.GetHostAddresses(Dns.GetHostName())); } catch (Exception) { }
				try { addresses.AddRange(Dns.GetHostAddresses("localhost")); } catch (Exception) { }
				foreach (IPAddress a in addresses.Distinct().OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1))
				{
					int ms;
					int[] counts = Probe(a.ToString(), port, out ms);
					if (counts == null || counts[1] <= 0) continue;
					IPEndPoint found = new IPEndPoint(a, port);
					MainThreadManager.Run(() => { if (lanEndPointFound != null) lanEndPointFound(found); });
					return;
				}
			});
		}

		static int[] Probe(string address, ushort port, out int ms)
		{
			Stopwatch watch = Stopwatch.StartNew();
			ms = 0;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					if (!client.ConnectAsync(address, port).Wait(2000)) return null;
					client.ReceiveTimeout = 5000;
					Conn c = new Conn(client);
					c.Send(Wire.Build(Msg.Ping, null));
					byte[] reply = c.Read();
					if (reply == null || reply[0] != (byte)Msg.Pong) return null;
					ms = (int)watch.ElapsedMilliseconds;
					return new[] { BitConverter.ToInt32(reply, 1), BitConverter.ToInt32(reply, 5) };
				}
			}
			catch (Exception) { return null; }
		}

		static void Background(Action work)
		{
			Thread t = new Thread(() => work());
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>No outside service can be asked here: a public address of this machine's own interfaces, else null.</summary>
		public static string GetExternalIPAddress()
		{
			try
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (ni.OperationalStatus != OperationalStatus.Up) continue;
					foreach (UnicastIPAddressInformation u in ni.GetIPProperties().UnicastAddresses)
					{
						byte[] b = u.Address.GetAddressBytes();
						if (u.Address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(u.Address)) continue;
						bool local = b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254) || (b[0] == 100 && b[1] >= 64 && b[1] < 128);
						if (!local) return u.Address.ToString();
					}
				}
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>Checks that the game's port can be opened on this machine and logs the outcome.</summary>
		public static void InitializeFirewallCheck(ushort port)
		{
			try
			{
				TcpListener l = TcpListener.Create(port);
				l.Start();
				l.Stop();
				Debug.Log("Firewall check: port " + port + " can be opened");
			}
			catch (SocketException e)
			{
				Debug.LogWarning("Firewall check: port " + port + " can't be opened: " + e.Message);
			}
		}
	}
}
