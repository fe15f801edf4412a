// Stand-in for UnityEngine.MonoBehaviour (coroutines, Invoke*) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Started, m_EnabledActive;

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			System.Reflection.MethodInfo m = Messages.Find(GetType(), methodName, value != null ? 1 : 0);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
			return Coroutines.Start(this, e, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.m_MethodName == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
		/// <summary>
		/// A repeatRate of zero or below makes the entry fire only once in this stub, while Unity
		/// rejects such a rate with an exception.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Invokes.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
		public bool IsInvoking() { return Invokes.Has(this, null); }
		public bool IsInvoking(string methodName) { return Invokes.Has(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction
	{
		// other engine parts (AsyncOperation, WWW) override this
		internal virtual bool KeepWaiting { get { return false; } }
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Time, Fixed, EndOfFrame, Custom, Nested }
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_Frame;
		internal double m_Time;
		internal object m_Yielded;
		internal Coroutine m_Waiter;
		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_All.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.m_Done) return;
			bool more;
			try { more = co.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e, co.m_Owner); more = false; }
			if (co.m_Done) return;
			if (!more) { Finish(co); return; }
			object y = co.m_Routine.Current;
			co.m_Yielded = y;
			co.m_Frame = Time.frameCount + 1;
			co.m_Wait = Coroutine.Wait.Frame;
			if (y is WaitForSeconds) { co.m_Wait = Coroutine.Wait.Time; co.m_Time = Time.timeAsDouble + ((WaitForSeconds)y).m_Seconds; }
			else if (y is WaitForFixedUpdate) co.m_Wait = Coroutine.Wait.Fixed;
			else if (y is WaitForEndOfFrame) co.m_Wait = Coroutine.Wait.EndOfFrame;
			else if (y is Coroutine)
			{
				Coroutine inner = (Coroutine)y;
				if (!inner.m_Done) { inner.m_Waiter = co; co.m_Wait = Coroutine.Wait.Nested; }
			}
			else if (y is IEnumerator && !(y is CustomYieldInstruction))
			{
				Coroutine inner = Start(co.m_Owner, (IEnumerator)y, null);
				if (inner != null && !inner.m_Done && !co.m_Done) { inner.m_Waiter = co; co.m_Wait = Coroutine.Wait.Nested; }
			}
			else if (y is CustomYieldInstruction || y is YieldInstruction) co.m_Wait = Coroutine.Wait.Custom;
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			Coroutine w = co.m_Waiter;
			co.m_Waiter = null;
			if (w != null && !w.m_Done && Alive(w)) Step(w);
		}

		static bool Alive(Coroutine co)
		{
			if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; return false; }
			return true;
		}

		static bool Ready(Coroutine co)
		{
			switch (co.m_Wait)
			{
				case Coroutine.Wait.Frame: return co.m_Frame <= Time.frameCount;
				case Coroutine.Wait.Time: return Time.timeAsDouble >= co.m_Time;
				case Coroutine.Wait.Custom:
					CustomYieldInstruction c = co.m_Yielded as CustomYieldInstruction;
					try { return c != null ? !c.keepWaiting : !((YieldInstruction)co.m_Yielded).KeepWaiting; }
					catch (Exception e) { Debug.LogException(e); return true; }
			}
			return false;
		}

		// update pass: null, WaitForSeconds, custom instructions
		internal static void ResumeUpdate() { Resume(co => co.m_Wait != Coroutine.Wait.Fixed && co.m_Wait != Coroutine.Wait.EndOfFrame && Ready(co)); }
		internal static void ResumeFixed() { Resume(co => co.m_Wait == Coroutine.Wait.Fixed); }
		internal static void ResumeEndOfFrame() { Resume(co => co.m_Wait == Coroutine.Wait.EndOfFrame); }

		static void Resume(Predicate<Coroutine> due)
		{
			int n = s_All.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine co = s_All[i];
				if (co.m_Done || !due(co) || !Alive(co)) continue;
				Step(co);
			}
			s_All.RemoveAll(co => co.m_Done);
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_All) if (co.m_Owner == (object)owner && !co.m_Done && match(co)) co.m_Done = true;
		}
		internal static void Reset() { s_All.Clear(); }
	}

	internal static class Invokes
	{
		sealed class Entry { public MonoBehaviour owner; public string name; public double time; public float rate; public bool dead; }
		static readonly List<Entry> s_All = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string name, float time, float rate)
		{
			s_All.Add(new Entry { owner = owner, name = name, time = Time.timeAsDouble + time, rate = rate });
		}
		internal static void Cancel(MonoBehaviour owner, string name)
		{
			foreach (Entry e in s_All) if (e.owner == (object)owner && (name == null || e.name == name)) e.dead = true;
		}
		internal static bool Has(MonoBehaviour owner, string name)
		{
			foreach (Entry e in s_All) if (!e.dead && e.owner == (object)owner && (name == null || e.name == name)) return true;
			return false;
		}
		internal static void Run()
		{
			int n = s_All.Count;
			for (int i = 0; i < n; i++)
			{
				Entry e = s_All[i];
				if (e.dead || Time.timeAsDouble < e.time) continue;
				if (e.owner.m_Destroyed) { e.dead = true; continue; }
				if (e.rate > 0f) e.time += e.rate; else e.dead = true;
				if (!e.owner.gameObject.activeInHierarchy) continue;
				System.Reflection.MethodInfo m = Messages.Find(e.owner.GetType(), e.name, 0);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called."); continue; }
				Messages.Invoke(m, e.owner, null);
			}
			s_All.RemoveAll(e => e.dead);
		}
		internal static void Reset() { s_All.Clear(); }
	}
}
