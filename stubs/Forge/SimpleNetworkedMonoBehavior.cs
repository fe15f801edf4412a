// Stands in for Forge Networking (a small working replacement): SimpleNetworkedMonoBehavior, a behaviour with a
// network id, an owner and remote procedure calls ([BRPC] methods called by name), and its hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BeardedManStudios.Network
{
	public class SimpleNetworkedMonoBehavior : MonoBehaviour
	{
		[AttributeUsage(AttributeTargets.Method)]
		public class BRPC : Attribute { }

		/// <summary>Set on a player's prefab: spawned through Networking.Instantiate, it becomes its owner's PlayerObject.</summary>
		public bool isPlayer;

		internal NetWorker worker;
		internal GameObject netRoot;
		internal string prefabPath;
		internal bool sceneObject, started;
		bool isOwner = true;
		static readonly Dictionary<string, MethodInfo> rpcMethods = new Dictionary<string, MethodInfo>();

		public ulong NetworkedId { get; private set; }
		public ulong OwnerId { get; protected set; }
		/// <summary>Offline everything is owned here; scene objects belong to the host.</summary>
		public bool IsOwner
		{
			get
			{
				if (!sceneObject) return isOwner;
				NetWorker w = OwningNetWorker;
				return w == null || w.IsServer;
			}
			protected set { isOwner = value; }
		}
		public bool IsServerOwner { get { return OwnerId == 0; } }
		public NetWorker OwningNetWorker { get { return sceneObject ? Networking.PrimarySocket : worker; } }
		public NetworkingPlayer OwningPlayer { get { NetWorker w = OwningNetWorker; return w == null ? null : w.PlayerById(OwnerId); } }
		internal NetWorker Live { get { NetWorker w = OwningNetWorker; return w != null && w.Connected ? w : null; } }

		public static SimpleNetworkedMonoBehavior Locate(ulong id)
		{
			NetWorker w = Networking.PrimarySocket;
			return w == null ? null : w.Find(id);
		}

		#region hooks
		/// <summary>On every peer, once the object has its network id and owner.</summary>
		protected virtual void NetworkStart() { }
		/// <summary>After NetworkStart, the initial NetSync values and the instantiate callback.</summary>
		protected virtual void NetworkInitialized() { }
		/// <summary>Instead of NetworkStart, when the object starts with no network.</summary>
		public virtual void OfflineStart() { }
		protected virtual void OwnerUpdate() { }
		protected virtual void OwnerFixedUpdate() { }
		/// <summary>A player's object, when this peer's socket closes or (on the host) its player leaves: it goes away.</summary>
		public virtual void Disconnect() { Networking.Destroy(this); }
		protected virtual void OnDestroy() { Networking.ForgetObject(this); }
		#endregion

		#region remote procedure calls
		public void RPC(string methodName, params object[] arguments) { Call(methodName, NetworkReceivers.All, null, false, true, arguments); }
		public void RPC(string methodName, NetworkReceivers receivers, params object[] arguments) { Call(methodName, receivers, null, false, true, arguments); }
		/// <summary>An unreliable call: the packet-drop simulation may lose it.</summary>
		public void URPC(string methodName, NetworkReceivers receivers, params object[] arguments) { Call(methodName, receivers, null, false, false, arguments); }
		/// <summary>A call for one player only (the host too when runOnServer).</summary>
		public void AuthoritativeRPC(string methodName, NetWorker socket, NetworkingPlayer player, bool runOnServer, params object[] arguments)
		{
			if (player == null) return;
			if (socket == null || !socket.Connected) InvokeRpc(methodName, arguments);
			else socket.SendRpc(this, methodName, NetworkReceivers.Server, player, runOnServer, true, arguments);
		}

		void Call(string method, NetworkReceivers receivers, NetworkingPlayer target, bool runOnServer, bool reliable, object[] args)
		{
			NetWorker w = Live;
			if (w != null) w.SendRpc(this, method, receivers, target, runOnServer, reliable, args);
			else if (receivers != NetworkReceivers.Others && receivers != NetworkReceivers.OthersBuffered && receivers != NetworkReceivers.OthersProximity)
				InvokeRpc(method, args);
		}

		internal void InvokeRpc(string method, object[] args)
		{
			if (this == null) return;
			MethodInfo m = FindRpc(GetType(), method);
			if (m == null)
			{
				Debug.LogError("No [BRPC] method " + method + " on " + GetType().FullName);
				return;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] a = new object[ps.Length];
			for (int i = 0; i < a.Length && i < args.Length; i++) a[i] = Wire.Convert(args[i], ps[i].ParameterType);
			try { m.Invoke(this, a); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static MethodInfo FindRpc(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (rpcMethods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.IsDefined(typeof(BRPC), true));
			return rpcMethods[key] = m;
		}
		#endregion

		#region ownership
		/// <summary>The owner hands the object to another player (0 is the host).</summary>
		public void ChangeOwner(ulong newOwnerId)
		{
			NetWorker w = Live;
			if (w != null) w.SetOwner(this, newOwnerId, null);
		}

		public void ServerChangeOwner(ulong ownerId)
		{
			NetWorker w = Live;
			if (w != null && w.IsServer) w.SetOwner(this, ownerId, null);
		}

		internal void ApplyOwner(ulong owner, ulong me)
		{
			OwnerId = owner;
			isOwner = owner == me;
		}
		#endregion

		#region driven by NetWorker and MainThreadManager
		internal void Setup(NetWorker w, ulong id, ulong owner, GameObject root, string path)
		{
			worker = w;
			NetworkedId = id;
			netRoot = root;
			prefabPath = path;
			ApplyOwner(owner, w.Me.NetworkId);
			OnSetup();
		}

		internal void SetupScene(ulong id)
		{
			sceneObject = true;
			NetworkedId = id;
			OwnerId = 0;
			OnSetup();
		}

		internal virtual void OnSetup() { }
		internal virtual void LateTick() { }

		internal void CallNetworkStart() { started = true; Guard(NetworkStart); }
		internal void CallNetworkInitialized() { Guard(NetworkInitialized); }
		internal void CallOfflineStart() { started = true; Guard(OfflineStart); }

		static void Guard(Action hook)
		{
			try { hook(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>Phase 0 Update, 1 FixedUpdate, 2 LateUpdate: starts offline objects and runs the owner's updates.</summary>
		internal void Tick(int phase)
		{
			if (!isActiveAndEnabled) return;
			NetWorker prev = Networking.current;
			if (worker != null) Networking.current = worker;
			try
			{
				if (!started) CallOfflineStart();
				if (!IsOwner) return;
				if (phase == 0) OwnerUpdate();
				else if (phase == 1) OwnerFixedUpdate();
				else LateTick();
			}
			catch (Exception e) { Debug.LogException(e); }
			finally { Networking.current = prev; }
		}
		#endregion
	}
}
