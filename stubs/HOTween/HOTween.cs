// Stand-in for the HOTween tween engine (Holoville.HOTween, .Core): tweens fields and properties (float, Vector2/3/4,
// Quaternion, Color) of any object over time on the frame loop, through a hidden MonoBehaviour, and fires OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}
}

namespace Holoville.HOTween
{
	/// <summary>
	/// This stub has seven ease types; the real HOTween's EaseType also has quad, cubic, quart,
	/// expo, circ, elastic, back and bounce curves.
	/// </summary>
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuint, EaseOutQuint, EaseInOutQuint }

	/// <summary>
	/// Only Update and FixedUpdate are driven here; the real HOTween also has
	/// TimeScaleIndependentUpdate, which tweens while Time.timeScale is zero.
	/// </summary>
	public enum UpdateType { Update, FixedUpdate }

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType ease = EaseType.Linear;
		internal float delay;
		internal UpdateType updateType = Holoville.HOTween.UpdateType.Update;
		internal TweenDelegate.TweenCallback onComplete;

		public TweenParms Prop(string propertyName, object endValue) { props.Add(new KeyValuePair<string, object>(propertyName, endValue)); return this; }
		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms Delay(float seconds) { delay = seconds; return this; }
		public TweenParms UpdateType(UpdateType type) { updateType = type; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
	}

	public class Tweener
	{
		internal class Member
		{
			public string name; public FieldInfo field; public PropertyInfo prop; public object from, to;
			public object Get(object t) { return field != null ? field.GetValue(t) : prop.GetValue(t); }
			public void Set(object t, object v) { if (field != null) field.SetValue(t, v); else prop.SetValue(t, v); }
		}

		internal readonly object target;
		internal readonly float duration;
		internal readonly TweenParms parms;
		internal readonly List<Member> members = new List<Member>();
		internal float elapsed;
		internal bool started;
		public bool isComplete { get; internal set; }

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target; this.duration = duration; this.parms = parms;
			Type t = target.GetType();
			foreach (KeyValuePair<string, object> p in parms.props)
			{
				Member m = new Member { name = p.Key, to = p.Value };
				m.field = t.GetField(p.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m.field == null) m.prop = t.GetProperty(p.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m.field == null && m.prop == null) throw new ArgumentException("HOTween: " + t.Name + " has no field or property " + p.Key);
				members.Add(m);
			}
		}

		public void Kill() { HOTween.tweens.Remove(this); }

		internal bool TargetGone { get { UnityEngine.Object o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; } }

		// advances by dt; true when done
		internal bool Step(float dt)
		{
			elapsed += dt;
			if (elapsed < parms.delay) return false;
			if (!started)
			{
				started = true;
				foreach (Member m in members) m.from = m.Get(target);
				HOTween.Overwrite(this);
			}
			float p = duration > 0f ? Mathf.Clamp01((elapsed - parms.delay) / duration) : 1f;
			float e = Ease(parms.ease, p);
			foreach (Member m in members) m.Set(target, Lerp(m.from, m.to, e));
			return p >= 1f;
		}

		static float Ease(EaseType type, float p)
		{
			const float h = Mathf.PI / 2f;
			switch (type)
			{
				case EaseType.EaseInSine: return 1f - Mathf.Cos(p * h);
				case EaseType.EaseOutSine: return Mathf.Sin(p * h);
				case EaseType.EaseInOutSine: return 0.5f * (1f - Mathf.Cos(p * Mathf.PI));
				case EaseType.EaseInQuint: return p * p * p * p * p;
				case EaseType.EaseOutQuint: return 1f - Mathf.Pow(1f - p, 5f);
				case EaseType.EaseInOutQuint: return p < 0.5f ? 16f * p * p * p * p * p : 1f - Mathf.Pow(2f - 2f * p, 5f) / 2f;
				default: return p;
			}
		}

		static object Lerp(object a, object b, float t)
		{
			if (a is float) return (float)a + (Convert.ToSingle(b) - (float)a) * t;
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
			if (a is Vector4) return (Vector4)a + ((Vector4)b - (Vector4)a) * t;
			if (a is Quaternion) return Quaternion.Slerp((Quaternion)a, (Quaternion)b, t);
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * t;
			// Only float, Vector2/3/4, Quaternion and Color values can be tweened here; the real
			// HOTween also tweens int and Rect values, among others.
			throw new ArgumentException("HOTween: cannot tween a " + a.GetType().Name);
		}
	}

	public static class HOTween
	{
		internal static readonly List<Tweener> tweens = new List<Tweener>();
		static bool overwrite;
		static HOTweenRunner runner;

		/// <summary>
		/// All three flags are ignored in this stub, which always keeps its runner across scene
		/// loads; the real Init does that only when permanentInstance is true.
		/// </summary>
		public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManagerLogs) { Runner(); }

		public static void EnableOverwriteManager(bool logWarnings) { overwrite = true; }

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Runner();
			Tweener t = new Tweener(target, duration, parms);
			tweens.Add(t);
			return t;
		}

		public static bool IsLinkedTo(object target)
		{
			return tweens.Exists(t => t.target == target);
		}

		public static int Kill(object target)
		{
			return tweens.RemoveAll(t => t.target == target);
		}

		static void Runner()
		{
			if (runner != null) return;
			GameObject go = new GameObject("HOTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<HOTweenRunner>();
		}

		// a tween starting takes its properties from the running tweens of the same target
		internal static void Overwrite(Tweener starting)
		{
			if (!overwrite) return;
			foreach (Tweener t in tweens.ToArray())
			{
				if (t == starting || !t.started || t.target != starting.target) continue;
				t.members.RemoveAll(m => starting.members.Exists(s => s.name == m.name));
				if (t.members.Count == 0) tweens.Remove(t);
			}
		}

		internal static void Step(UpdateType type, float dt)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (t.parms.updateType != type || !tweens.Contains(t)) continue;
				if (t.TargetGone) { tweens.Remove(t); continue; }
				if (!t.Step(dt)) continue;
				tweens.Remove(t);
				t.isComplete = true;
				if (t.parms.onComplete != null) t.parms.onComplete();
			}
		}
	}

	class HOTweenRunner : MonoBehaviour
	{
		void Update() { HOTween.Step(UpdateType.Update, Time.deltaTime); }
		void FixedUpdate() { HOTween.Step(UpdateType.FixedUpdate, Time.fixedDeltaTime); }
	}
}
