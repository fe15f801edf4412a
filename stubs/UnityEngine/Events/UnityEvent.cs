// Stand-in for UnityEngine.Events: UnityAction, UnityEvent (and generic forms) with persistent listeners from prefab data.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	internal sealed class PersistentCall
	{
		internal Object target;
		internal string method;
		internal object arg;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<PersistentCall> m_Persistent = new List<PersistentCall>();
		[NonSerialized] internal List<Delegate> m_Runtime = new List<Delegate>();

		internal void AddPersistentListener(Object target, string method, object arg)
		{
			m_Persistent.Add(new PersistentCall { target = target, method = method, arg = arg });
		}
		public int GetPersistentEventCount() { return m_Persistent.Count; }
		public Object GetPersistentTarget(int index) { return m_Persistent[index].target; }
		public string GetPersistentMethodName(int index) { return m_Persistent[index].method; }
		public void RemoveAllListeners() { Runtime.Clear(); }

		internal List<Delegate> Runtime { get { return m_Runtime ?? (m_Runtime = new List<Delegate>()); } }
		protected void Add(Delegate d) { if (d != null) Runtime.Add(d); }
		protected void Remove(Delegate d) { Runtime.Remove(d); }

		protected void InvokeAll(params object[] args)
		{
			foreach (PersistentCall c in m_Persistent.ToArray())
			{
				if (c.target == null || string.IsNullOrEmpty(c.method)) continue;
				object[] callArgs;
				MethodInfo m = Pick(c.target.GetType(), c.method, c.arg, args, out callArgs);
				if (m == null) { Debug.LogError("UnityEvent: " + c.target.GetType().Name + " has no method " + c.method); continue; }
				try { m.Invoke(c.target, callArgs); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
			}
			foreach (Delegate d in Runtime.ToArray())
				try { d.DynamicInvoke(args); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
		}

		/// <summary>
		/// Binds by name again at every invoke, also matching a property setter. A stored arg goes
		/// to the first one-parameter overload it fits or converts to. With no arg, an overload
		/// taking the event's own arguments wins over a parameterless one. Unity instead binds each
		/// persistent call to the single signature that its listener mode names.
		/// </summary>
		static MethodInfo Pick(Type type, string name, object arg, object[] dynArgs, out object[] callArgs)
		{
			callArgs = null;
			MethodInfo none = null;
			foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != name && m.Name != "set_" + name) continue;
				ParameterInfo[] ps = m.GetParameters();
				if (arg != null && ps.Length == 1)
				{
					try { callArgs = new object[] { ps[0].ParameterType.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, ps[0].ParameterType) }; return m; }
					catch (Exception) { continue; }
				}
				if (arg == null && ps.Length == dynArgs.Length && ps.Length > 0) { callArgs = dynArgs; return m; }
				if (ps.Length == 0) none = m;
			}
			return none;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { InvokeAll(); }
	}
	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { InvokeAll(arg0); }
	}
	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokeAll(arg0, arg1); }
	}
	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(arg0, arg1, arg2); }
	}
}
