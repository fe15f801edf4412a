// Stand-in for UnityEngine.Object: identity, destroyed-as-null, Destroy (deferred), Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal string m_Name = "";
		[NonSerialized] int m_InstanceID;
		static int s_NextID;
		// live-object registry by concrete type (FindObjectsOfType)
		internal static readonly Dictionary<Type, HashSet<Object>> s_Live = new Dictionary<Type, HashSet<Object>>();
		struct Pending { public Object obj; public float time; }
		static readonly List<Pending> s_DestroyQueue = new List<Pending>();

		public Object() { InitIdentity(); }
		internal void InitIdentity() { m_InstanceID = ++s_NextID; Register(); }

		internal void Register()
		{
			HashSet<Object> set;
			if (!s_Live.TryGetValue(GetType(), out set)) s_Live[GetType()] = set = new HashSet<Object>(ReferenceEqualityComparer.Instance);
			set.Add(this);
		}
		internal void Unregister()
		{
			HashSet<Object> set;
			if (s_Live.TryGetValue(GetType(), out set)) set.Remove(this);
		}

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }
		public int GetInstanceID() { return m_InstanceID; }
		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { Object o = other as Object; return o == this || (other == null && IsNull(this)); }
		public override int GetHashCode() { return m_InstanceID; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- destruction ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			s_DestroyQueue.Add(new Pending { obj = obj, time = Time.time + t });
		}
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, while Unity refuses to destroy an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		internal virtual void DestroyNow() { m_Destroyed = true; Unregister(); }

		// runs the due entries of the Destroy queue (end of frame)
		internal static void ProcessDestroyQueue()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				List<Object> due = null;
				for (int i = 0; i < s_DestroyQueue.Count; i++)
				{
					if (s_DestroyQueue[i].time > Time.time && !IsNull(s_DestroyQueue[i].obj)) continue;
					(due = due ?? new List<Object>()).Add(s_DestroyQueue[i].obj);
					s_DestroyQueue.RemoveAt(i--);
				}
				if (due == null) return;
				foreach (Object o in due) if (!IsNull(o)) o.DestroyNow();
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// For a child object this stub moves the whole root into the DontDestroyOnLoad scene,
			// while Unity accepts only root GameObjects and warns otherwise.
			if (go != null) go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
		}

		// ---- finding ----
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			Array.Copy(all, r, all.Length);
			return r;
		}
		// every live object of the type, prefab assets included
		internal static List<Object> FindObjectsOfTypeAll(Type type)
		{
			List<Object> r = new List<Object>();
			foreach (KeyValuePair<Type, HashSet<Object>> kv in s_Live)
				if (type.IsAssignableFrom(kv.Key)) foreach (Object o in kv.Value) if (!o.m_Destroyed) r.Add(o);
			return r;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> r = new List<Object>();
			foreach (KeyValuePair<Type, HashSet<Object>> kv in s_Live)
			{
				if (!type.IsAssignableFrom(kv.Key)) continue;
				foreach (Object o in kv.Value)
				{
					if (o.m_Destroyed) continue;
					GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
					if (go != null && !go.activeInHierarchy) continue;
					if (go == null && (o is Component)) continue;
					r.Add(o);
				}
			}
			r.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
			return r.ToArray();
		}

		// ---- instantiate ----
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, false, t => { t.position = position; t.rotation = rotation; });
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, t => { t.position = position; t.rotation = rotation; });
		}
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null); }
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Cloner.Instantiate(original, parent, worldPositionStays, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		internal static void ResetRegistry()
		{
			s_DestroyQueue.Clear();
			s_Live.Clear();
		}
	}
}
