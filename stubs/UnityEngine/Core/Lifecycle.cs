// Stand-in for Unity's message dispatch: lookup of messages by name, activation, destruction, per-frame calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Find = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<(Type, string), Func<object, object>> s_Fast = new Dictionary<(Type, string), Func<object, object>>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// a method by name on the most-derived type, any access; maxArgs 0 = parameterless only, 1 = zero or one parameter
		internal static MethodInfo Find(Type type, string name, int maxArgs)
		{
			MethodInfo r;
			if (s_Find.TryGetValue((type, name, maxArgs), out r)) return r;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && r == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxArgs && (r == null || m.GetParameters().Length > r.GetParameters().Length)) r = m;
			return s_Find[(type, name, maxArgs)] = r;
		}

		// compiled parameterless call of a message, or null when the type has none
		internal static Func<object, object> Fast(Type type, string name)
		{
			Func<object, object> f;
			if (s_Fast.TryGetValue((type, name), out f)) return f;
			MethodInfo m = Find(type, name, 0);
			if (m != null)
			{
				ParameterExpression p = Expression.Parameter(typeof(object));
				Expression call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
				Expression body = m.ReturnType == typeof(void) ? (Expression)Expression.Block(call, Expression.Constant(null)) : Expression.Convert(call, typeof(object));
				f = Expression.Lambda<Func<object, object>>(body, p).Compile();
			}
			return s_Fast[(type, name)] = f;
		}

		// calls a parameterless message if the object has it; exceptions are logged; an IEnumerator result runs as a coroutine
		internal static void Call(Object target, string name)
		{
			Func<object, object> f = Fast(target.GetType(), name);
			if (f == null) return;
			object r;
			try { r = f(target); }
			catch (Exception e) { Debug.LogException(e, target); return; }
			IEnumerator en = r as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			// Here any parameterless message that returns an IEnumerator is started as a
			// coroutine, Awake and OnEnable included. Unity does not run Awake or OnEnable as
			// coroutines.
			if (en != null && mb != null) mb.StartCoroutine(en);
		}

		internal static object Invoke(MethodInfo m, object target, object arg)
		{
			try { return m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { arg } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
			catch (ArgumentException e) { Debug.LogException(e, target as Object); }
			return null;
		}

		// SendMessage on one GameObject: every MonoBehaviour that has the method (0 or 1 parameter)
		internal static bool Send(GameObject go, string name, object arg)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo m = Find(c.GetType(), name, 1);
				if (m == null) continue;
				received = true;
				object r = Invoke(m, c, arg);
				if (r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			}
			return received;
		}
	}

	internal static class Lifecycle
	{
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

		// Awake (first time) and OnEnable of one component of an active GameObject
		internal static void Awaken(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				s_Behaviours.Add(mb);
				Messages.Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_EnabledActive && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) SetEnabledActive(mb, true);
		}

		internal static void SetEnabledActive(MonoBehaviour mb, bool on)
		{
			if (mb.m_EnabledActive == on) return;
			mb.m_EnabledActive = on;
			Messages.Call(mb, on ? "OnEnable" : "OnDisable");
		}

		// the GameObject's activeInHierarchy changed: propagate to the subtree
		internal static void ActivationChanged(GameObject go, bool active)
		{
			Physics.s_ActiveDirty = true;
			List<GameObject> tree = new List<GameObject>();
			Collect(go.m_Transform, tree);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_Destroyed) continue;
					if (active) { if (g.activeInHierarchy) Awaken(mb); }
					else
					{
						Coroutines.Stop(mb, co => true);
						if (!g.activeInHierarchy) SetEnabledActive(mb, false);
					}
				}
			}
		}
		static void Collect(Transform t, List<GameObject> r)
		{
			r.Add(t.m_GameObject);
			foreach (Transform c in t.m_Children) if (c.m_GameObject.m_ActiveSelf) Collect(c, r);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				SetEnabledActive(mb, false);
				if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
				Coroutines.Stop(mb, co => true);
				Invokes.Cancel(mb, null);
			}
			try { c.OnEngineDestroyed(); } catch (Exception e) { Debug.LogException(e, c); }
			c.m_Destroyed = true;
			c.Unregister();
			if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed || go.m_Transform.m_Destroying) return;
			List<GameObject> tree = new List<GameObject>();
			go.m_Transform.CollectTree(tree);
			foreach (GameObject g in tree) g.m_Transform.m_Destroying = true;
			if (go.activeInHierarchy)
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
						if (c is MonoBehaviour) SetEnabledActive((MonoBehaviour)c, false);
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Messages.Call(mb, "OnDestroy");
				}
			go.m_Transform.Detach();
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c.m_Destroyed) continue;
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) { Coroutines.Stop(mb, co => true); Invokes.Cancel(mb, null); }
					try { c.OnEngineDestroyed(); } catch (Exception e) { Debug.LogException(e, c); }
					c.m_Destroyed = true;
					c.Unregister();
				}
				g.m_Destroyed = true;
				g.Unregister();
			}
		}

		// ---- per-frame calls ----
		internal static void RunStarts()
		{
			for (int i = 0; i < s_Behaviours.Count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
				mb.m_Started = true;
				Messages.Call(mb, "Start");
			}
		}

		internal static void Run(string message)
		{
			int n = s_Behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (!mb.m_Started || mb.m_Destroyed || Messages.Fast(mb.GetType(), message) == null || !mb.isActiveAndEnabled) continue;
				Messages.Call(mb, message);
			}
		}

		// a message to every live behaviour (OnApplicationQuit, OnLevelWasLoaded)
		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed) continue;
				MethodInfo m = Messages.Find(mb.GetType(), message, 1);
				if (m != null) Messages.Invoke(m, mb, arg);
			}
		}

		internal static void Sweep() { s_Behaviours.RemoveAll(b => b.m_Destroyed); }
	}
}
