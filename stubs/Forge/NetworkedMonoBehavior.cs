// Stands in for Forge Networking (a small working replacement): NetworkedMonoBehavior, which adds [NetSync] fields
// (sent by the owner when they change, with optional change callbacks) and the network transform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BeardedManStudios.Network
{
	public class NetworkedMonoBehavior : SimpleNetworkedMonoBehavior
	{
		/// <summary>A field the owner keeps in step on the other peers. The callback (a method without parameters) runs
		/// where NetworkCallers says when the value changes. Values are applied as they arrive (no interpolation).</summary>
		[AttributeUsage(AttributeTargets.Field)]
		public class NetSync : Attribute
		{
			public enum Interpolate { True, False }
			public readonly string callback;
			public readonly NetworkCallers callers = NetworkCallers.Everyone;
			public readonly Interpolate interpolate = Interpolate.True;

			public NetSync() { }
			public NetSync(string callback, NetworkCallers callers) { this.callback = callback; this.callers = callers; }
			public NetSync(Interpolate interpolate) { this.interpolate = interpolate; }
		}

		/// <summary>While set, the owner's position and rotation are sent when they change and the other peers follow.</summary>
		public bool UseNetworkTransform = true;

		class SyncField { public FieldInfo field; public MethodInfo callback; public NetworkCallers callers; }
		static readonly Dictionary<Type, SyncField[]> syncFields = new Dictionary<Type, SyncField[]>();
		SyncField[] fields;
		object[] sent;
		Vector3 sentPosition;
		Quaternion sentRotation;

		SyncField[] Fields
		{
			get
			{
				if (fields == null && !syncFields.TryGetValue(GetType(), out fields)) syncFields[GetType()] = fields = FieldsOf(GetType());
				return fields;
			}
		}

		static SyncField[] FieldsOf(Type type)
		{
			List<SyncField> list = new List<SyncField>();
			List<Type> chain = new List<Type>();
			for (Type t = type; t != typeof(NetworkedMonoBehavior); t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					NetSync a = f.GetCustomAttribute<NetSync>();
					if (a == null) continue;
					MethodInfo cb = null;
					for (Type k = type; a.callback != null && k != null && cb == null; k = k.BaseType)
						cb = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.FirstOrDefault(m => m.Name == a.callback && m.GetParameters().Length == 0);
					list.Add(new SyncField { field = f, callback = cb, callers = a.callers });
				}
			return list.ToArray();
		}

		internal override void OnSetup()
		{
			sent = Fields.Select(f => f.field.GetValue(this)).ToArray();
			sentPosition = transform.position;
			sentRotation = transform.rotation;
		}

		/// <summary>The given fields (all when null) as index/value pairs.</summary>
		internal void WriteSync(BinaryWriter w, List<int> which)
		{
			if (which == null) which = Enumerable.Range(0, Fields.Length).ToList();
			w.Write(which.Count);
			foreach (int i in which)
			{
				w.Write((short)i);
				Wire.WriteValue(w, Fields[i].field.GetValue(this));
			}
		}

		/// <summary>Applies received values; a changed value runs its callback here unless it is for the owner only.</summary>
		internal void ReadSync(BinaryReader r, bool callbacks)
		{
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				int i = r.ReadInt16();
				SyncField f = Fields[i];
				object old = f.field.GetValue(this);
				object value = Wire.Convert(Wire.ReadValue(r), f.field.FieldType);
				f.field.SetValue(this, value);
				sent[i] = value;
				if (callbacks && f.callback != null && f.callers != NetworkCallers.Owner && !Equals(old, value)) Call(f.callback);
			}
		}

		internal void ApplyTransform(Vector3 position, Quaternion rotation)
		{
			if (!UseNetworkTransform) return;
			transform.position = sentPosition = position;
			transform.rotation = sentRotation = rotation;
		}

		/// <summary>On the owner, after the frame's updates: sends what changed.</summary>
		internal override void LateTick()
		{
			NetWorker w = Live;
			if (w == null || sent == null) return;
			List<int> changed = null;
			for (int i = 0; i < Fields.Length; i++)
			{
				object v = Fields[i].field.GetValue(this);
				if (Equals(v, sent[i])) continue;
				sent[i] = v;
				if (changed == null) changed = new List<int>();
				changed.Add(i);
			}
			if (changed != null)
			{
				w.SendState(Wire.Build(Msg.Sync, x => { x.Write(NetworkedId); WriteSync(x, changed); }), true);
				foreach (int i in changed)
					if (Fields[i].callback != null && Fields[i].callers != NetworkCallers.Others) Call(Fields[i].callback);
			}
			if (UseNetworkTransform && (transform.position != sentPosition || transform.rotation != sentRotation))
			{
				sentPosition = transform.position;
				sentRotation = transform.rotation;
				w.SendState(Wire.Build(Msg.Transform, x => { x.Write(NetworkedId); Wire.WriteValue(x, sentPosition); Wire.WriteValue(x, sentRotation); }), false);
			}
		}

		void Call(MethodInfo callback)
		{
			try { callback.Invoke(this, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}
}
