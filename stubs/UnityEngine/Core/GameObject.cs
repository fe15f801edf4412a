// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), tags, layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] internal bool m_IsAsset;
		[NonSerialized] internal SceneData m_Scene;
		[NonSerialized] string m_Tag = "Untagged";
		[NonSerialized] int m_Layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		// asset = part of a loaded prefab (inert: no messages, not in the scene)
		internal GameObject(string name, bool asset, bool rect = false)
		{
			m_Name = name ?? "";
			m_IsAsset = asset;
			if (!asset) m_Scene = SceneManager.ActiveSceneData;
			m_Transform = rect ? new RectTransform() : new Transform();
			AttachComponent(m_Transform);
			if (!asset) Transform.s_Roots.Add(m_Transform);
		}

		internal bool IsAsset { get { return m_IsAsset; } }
		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is stored here and null becomes Untagged, whereas Unity throws when a tag
		/// that is not defined in the tag manager is set.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		/// <summary>
		/// Any integer is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error otherwise.
		/// </summary>
		public int layer { get { return m_Layer; } set { m_Layer = value; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }
		public bool isStatic { get; set; }
		public Scene scene { get { return new Scene(m_Transform.root.gameObject.m_Scene); } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_IsAsset || m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (activeInHierarchy != was) Lifecycle.ActivationChanged(this, !was);
		}

		// ---- components ----
		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return null;
			if (componentType == typeof(RectTransform))
			{
				if (m_Transform is RectTransform) return null;
				RectTransform rt = new RectTransform();
				m_Transform.ReplaceWith(rt);
				return rt;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			Serialization.FillDefaults(c);
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in ((RequireComponent)a).Types())
					if (t != null && GetComponent(t) == null) AddComponent(t);
			c.OnEngineCreated();
			if (activeInHierarchy) Lifecycle.Awaken(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public Component[] GetComponents(Type type)
		{
			List<Component> r = new List<Component>();
			Collect(type, r, false, false);
			return r.ToArray();
		}
		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform t in m_Transform.m_Children)
			{
				if (!includeInactive && !t.m_GameObject.m_ActiveSelf) continue;
				c = t.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			if (includeInactive || activeInHierarchy) Collect(type, r, true, includeInactive);
			return r.ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return Cast<T>(GetComponentsInChildren(typeof(T), false)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy) continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			List<Component> r = new List<Component>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy) t.m_GameObject.Collect(type, r, false, false);
			return r.ToArray();
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }

		void Collect(Type type, List<Component> r, bool children, bool includeInactive)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
			if (!children) return;
			foreach (Transform t in m_Transform.m_Children)
				if (includeInactive || t.m_GameObject.m_ActiveSelf) t.m_GameObject.Collect(type, r, true, includeInactive);
		}
		static T[] Cast<T>(Component[] a)
		{
			T[] r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
			return r;
		}

		// ---- finding ----
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name[0] == '/';
			string[] parts = name.TrimStart('/').Split('/');
			foreach (Transform root in Transform.s_Roots.ToArray())
			{
				GameObject r = rooted || parts.Length > 1 ? FindPath(root, parts) : FindDeep(root, name);
				if (r != null) return r;
			}
			if (!rooted && parts.Length > 1)
				foreach (GameObject go in AllSceneObjects())
				{
					GameObject r = FindPath(go.m_Transform, parts);
					if (r != null) return r;
				}
			return null;
		}
		static GameObject FindDeep(Transform t, string name)
		{
			if (!t.m_GameObject.m_ActiveSelf) return null;
			if (t.m_GameObject.m_Name == name) return t.m_GameObject;
			foreach (Transform c in t.m_Children)
			{
				GameObject r = FindDeep(c, name);
				if (r != null) return r;
			}
			return null;
		}
		static GameObject FindPath(Transform t, string[] parts)
		{
			if (t.m_GameObject.m_Name != parts[0] || !t.m_GameObject.activeInHierarchy) return null;
			for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
			return t != null && t.m_GameObject.activeInHierarchy ? t.m_GameObject : null;
		}
		internal static List<GameObject> AllSceneObjects()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (Transform root in Transform.s_Roots.ToArray()) root.CollectTree(r);
			return r;
		}
		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		/// <summary>
		/// A tag that is not defined yields an empty array here, and so null from FindWithTag,
		/// while Unity throws for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in AllSceneObjects()) if (go.m_Tag == tag && go.activeInHierarchy) r.Add(go);
			return r.ToArray();
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> all = new List<GameObject>();
			m_Transform.CollectTree(all);
			bool received = false;
			foreach (GameObject go in all) if (go.activeInHierarchy) received |= Messages.Send(go, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (t.m_GameObject.activeInHierarchy) received |= Messages.Send(t.m_GameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		internal override void DestroyNow() { Lifecycle.DestroyGameObject(this); }
	}
}
