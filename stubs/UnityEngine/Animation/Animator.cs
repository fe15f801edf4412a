// Stand-in for UnityEngine.Animator: keeps parameters, plays the states of its controller data (see
// AnimatorControllerData.cs), follows transitions, fires animation events by SendMessage, and calls
// OnAnimatorMove / OnAnimatorIK(layer) each frame after Update. Clips hold no curves: the humanoid bones named in the
// data are written back to their rest pose each frame, as an animation would pose them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public struct AnimatorStateInfo
	{
		internal int m_FullPath, m_ShortName, m_Name, m_Tag;
		internal float m_NormalizedTime, m_Length, m_Speed;
		internal bool m_Loop;

		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_ShortName; } }
		public int nameHash { get { return m_FullPath; } }
		public int tagHash { get { return m_Tag; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		public bool loop { get { return m_Loop; } }
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_ShortName || h == m_Name; }
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
	}

	public class Animator : Behaviour
	{
		class LayerRun
		{
			public RuntimeAnimatorController.Layer def;
			public RuntimeAnimatorController.State cur, next;
			public float curTime, nextTime, duration, elapsed, weight;
		}
		class ParamRun { public AnimatorControllerParameterType type; public float value, velocity; }

		static readonly List<Animator> s_Animators = new List<Animator>();

		RuntimeAnimatorController m_Controller;
		/// <summary>
		/// applyRootMotion, cullingMode and updateMode are only held here: nothing produces root
		/// motion, culling never stops the update, and UnscaledTime still advances by
		/// Time.deltaTime, unlike Unity.
		/// </summary>
		public bool applyRootMotion;
		public float speed = 1f;
		public AnimatorCullingMode cullingMode;
		public AnimatorUpdateMode updateMode;
		[NonSerialized] RuntimeAnimatorController m_Built;
		[NonSerialized] bool m_IsBuilt, m_Off;
		[NonSerialized] LayerRun[] m_Layers = new LayerRun[0];
		[NonSerialized] Dictionary<int, ParamRun> m_Params = new Dictionary<int, ParamRun>();
		[NonSerialized] Dictionary<HumanBodyBones, Transform> m_Bones = new Dictionary<HumanBodyBones, Transform>();
		[NonSerialized] List<(Transform t, Vector3 p, Quaternion r)> m_Rest = new List<(Transform, Vector3, Quaternion)>();
		[NonSerialized] Vector3 m_LookAtPosition;
		[NonSerialized] float[] m_LookAtWeights = new float[5];

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; m_IsBuilt = false; } }

		internal override void OnEngineCreated()
		{
			if (!s_Animators.Contains(this)) s_Animators.Add(this);
			EngineLoop.UpdateEnded -= UpdateAll;
			EngineLoop.UpdateEnded += UpdateAll;
		}
		internal override void OnEngineDestroyed() { s_Animators.Remove(this); }

		static void UpdateAll()
		{
			foreach (Animator a in s_Animators.ToArray())
				if (a != null && !a.gameObject.IsAsset)
				{
					if (a.isActiveAndEnabled) a.Tick(Time.deltaTime); else a.m_Off = true;
				}
		}

		// Builds the runtime state from the controller data when the controller (re)appears.
		void Build()
		{
			// like Unity, an animator that was disabled or inactive starts again from its default states
			if (m_Off && isActiveAndEnabled)
			{
				m_Off = false;
				foreach (LayerRun r in m_Layers) { r.cur = r.def.defaultState; r.curTime = 0f; r.next = null; }
			}
			if (m_IsBuilt && m_Built == m_Controller) return;
			m_Built = m_Controller; m_IsBuilt = true;
			m_Bones.Clear();
			m_Rest.Clear();
			if (m_Controller == null) { m_Layers = new LayerRun[0]; return; }
			foreach (string path in m_Controller.bones.Values)
			{
				Transform b = transform.Find(path);
				if (b != null) m_Rest.Add((b, b.localPosition, b.localRotation));
			}
			m_Layers = new LayerRun[m_Controller.layers.Count];
			for (int i = 0; i < m_Layers.Length; i++)
			{
				RuntimeAnimatorController.Layer l = m_Controller.layers[i];
				m_Layers[i] = new LayerRun { def = l, cur = l.defaultState, weight = l.weight };
			}
			foreach (RuntimeAnimatorController.Param p in m_Controller.parameters)
				m_Params[StringToHash(p.name)] = new ParamRun { type = p.type, value = p.value };
		}

		void Tick(float dt)
		{
			Build();
			if (m_Controller == null) return;
			foreach (var b in m_Rest) if (b.t != null) { b.t.localPosition = b.p; b.t.localRotation = b.r; }
			for (int i = 0; i < m_Layers.Length; i++)
			{
				LayerRun l = m_Layers[i];
				if (l.cur == null) continue;
				Advance(l.cur, ref l.curTime, dt);
				if (l.next != null)
				{
					Advance(l.next, ref l.nextTime, dt);
					if ((l.elapsed += dt) >= l.duration) { l.cur = l.next; l.curTime = l.nextTime; l.next = null; }
				}
				else FollowTransitions(l);
			}
			SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
			for (int i = 0; i < m_Layers.Length; i++)
				if (m_Layers[i].def.ikPass) SendMessage("OnAnimatorIK", i, SendMessageOptions.DontRequireReceiver);
		}

		void Advance(RuntimeAnimatorController.State s, ref float time, float dt)
		{
			float prev = time;
			time += dt * s.speed * speed / s.length;
			foreach (RuntimeAnimatorController.Evt e in s.events)
			{
				bool hit = s.loop ? Math.Ceiling(time - e.time) > Math.Ceiling(prev - e.time) : prev <= e.time && e.time < time;
				if (!hit) continue;
				if (e.arg == null) SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
				else SendMessage(e.function, e.arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		void FollowTransitions(LayerRun l)
		{
			foreach (RuntimeAnimatorController.Transition t in l.def.transitions)
			{
				if (t.from != null ? t.from != l.cur : t.to == l.cur) continue;
				if (t.exitTime < 0f && t.conditions.Count == 0) continue;
				if (t.exitTime >= 0f && l.curTime < t.exitTime) continue;
				if (!t.conditions.TrueForAll(Holds)) continue;
				foreach (RuntimeAnimatorController.Cond c in t.conditions)
				{
					ParamRun p;
					if (m_Params.TryGetValue(c.parameter, out p) && p.type == AnimatorControllerParameterType.Trigger) p.value = 0f;
				}
				StartTransition(l, t.to, t.duration, 0f);
				return;
			}
			if (!l.cur.loop && l.cur.exit && !l.cur.hasOut && l.curTime >= 1f && l.cur != l.def.defaultState && l.def.defaultState != null)
				StartTransition(l, l.def.defaultState, l.def.exitDuration, 0f);
		}

		bool Holds(RuntimeAnimatorController.Cond c)
		{
			ParamRun p;
			float v = m_Params.TryGetValue(c.parameter, out p) ? p.value : 0f;
			switch (c.mode)
			{
				case "If": return v != 0f;
				case "IfNot": return v == 0f;
				case "Greater": return v > c.threshold;
				case "Less": return v < c.threshold;
				case "Equals": return v == c.threshold;
				case "NotEqual": return v != c.threshold;
				default: return false;
			}
		}

		static void StartTransition(LayerRun l, RuntimeAnimatorController.State to, float duration, float normalizedTime)
		{
			if (duration <= 0f) { l.cur = to; l.curTime = normalizedTime; l.next = null; return; }
			l.next = to; l.nextTime = normalizedTime; l.duration = duration; l.elapsed = 0f;
		}

		// ---- states ----
		LayerRun Find(int stateHash, ref int layer, out RuntimeAnimatorController.State state)
		{
			Build();
			state = null;
			for (int i = 0; i < m_Layers.Length && state == null; i++)
				if (layer < 0 || layer == i) { state = m_Controller.FindState(i, stateHash); if (state != null) layer = i; }
			if (state == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return null; }
			return m_Layers[layer];
		}
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			RuntimeAnimatorController.State s;
			LayerRun l = Find(stateNameHash, ref layer, out s);
			if (l == null) return;
			if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = l.cur == s ? l.curTime : 0f;
			l.cur = s; l.curTime = normalizedTime; l.next = null;
		}
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			CrossFade(StringToHash(stateName), transitionDuration, layer, normalizedTime);
		}
		// The duration is a fraction of the current state's length.
		public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			CrossFadeInFixedTime(stateNameHash, transitionDuration, layer, normalizedTime, true);
		}
		public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f)
		{
			CrossFadeInFixedTime(StringToHash(stateName), transitionDuration, layer, normalizedTime, false);
		}
		public void CrossFadeInFixedTime(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = 0f)
		{
			CrossFadeInFixedTime(stateNameHash, transitionDuration, layer, normalizedTime, false);
		}
		void CrossFadeInFixedTime(int hash, float duration, int layer, float normalizedTime, bool relative)
		{
			RuntimeAnimatorController.State s;
			LayerRun l = Find(hash, ref layer, out s);
			if (l == null || l.next == s) return;
			if (relative && l.cur != null) duration *= l.cur.length;
			StartTransition(l, s, duration, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		static AnimatorStateInfo Info(RuntimeAnimatorController.State s, float time)
		{
			if (s == null) return new AnimatorStateInfo();
			return new AnimatorStateInfo { m_FullPath = s.fullPathHash, m_ShortName = s.shortNameHash, m_Name = s.nameHash, m_Tag = s.tagHash, m_NormalizedTime = time, m_Length = s.length, m_Speed = s.speed, m_Loop = s.loop };
		}
		// a disabled or inactive animator plays nothing: its layers read as empty
		LayerRun Layer(int layer) { Build(); return isActiveAndEnabled && layer >= 0 && layer < m_Layers.Length ? m_Layers[layer] : null; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { LayerRun l = Layer(layerIndex); return l == null ? new AnimatorStateInfo() : Info(l.cur, l.curTime); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { LayerRun l = Layer(layerIndex); return l == null ? new AnimatorStateInfo() : Info(l.next, l.nextTime); }
		public bool IsInTransition(int layerIndex) { LayerRun l = Layer(layerIndex); return l != null && l.next != null; }

		// ---- layers ----
		public int layerCount { get { Build(); return m_Layers.Length; } }
		public string GetLayerName(int layerIndex) { LayerRun l = Layer(layerIndex); return l == null ? null : l.def.name; }
		public int GetLayerIndex(string layerName) { Build(); for (int i = 0; i < m_Layers.Length; i++) if (m_Layers[i].def.name == layerName) return i; return -1; }
		public float GetLayerWeight(int layerIndex) { LayerRun l = Layer(layerIndex); return l == null ? 0f : l.weight; }
		public void SetLayerWeight(int layerIndex, float weight) { LayerRun l = Layer(layerIndex); if (l != null) l.weight = weight; }

		// ---- parameters (a parameter the controller lacks is kept too) ----
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name ?? "")
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}
		ParamRun Param(int id, AnimatorControllerParameterType type)
		{
			Build();
			ParamRun p;
			if (!m_Params.TryGetValue(id, out p)) m_Params[id] = p = new ParamRun { type = type };
			return p;
		}
		float Get(int id) { Build(); ParamRun p; return m_Params.TryGetValue(id, out p) ? p.value : 0f; }

		public float GetFloat(string name) { return Get(StringToHash(name)); }
		public float GetFloat(int id) { return Get(id); }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { Param(id, AnimatorControllerParameterType.Float).value = value; }
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }
		public void SetFloat(int id, float value, float dampTime, float deltaTime)
		{
			ParamRun p = Param(id, AnimatorControllerParameterType.Float);
			p.value = Mathf.SmoothDamp(p.value, value, ref p.velocity, dampTime, Mathf.Infinity, deltaTime);
		}
		public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
		public bool GetBool(int id) { return Get(id) != 0f; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Param(id, AnimatorControllerParameterType.Bool).value = value ? 1f : 0f; }
		public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
		public int GetInteger(int id) { return (int)Get(id); }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { Param(id, AnimatorControllerParameterType.Int).value = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { Param(id, AnimatorControllerParameterType.Trigger).value = 1f; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Param(id, AnimatorControllerParameterType.Trigger).value = 0f; }

		// ---- body ----
		public Transform GetBoneTransform(HumanBodyBones humanBoneId)
		{
			Build();
			Transform t;
			if (m_Bones.TryGetValue(humanBoneId, out t) && t != null) return t;
			string path;
			if (m_Controller == null || !m_Controller.bones.TryGetValue(humanBoneId.ToString(), out path)) return null;
			return m_Bones[humanBoneId] = transform.Find(path);
		}
		/// <summary>
		/// Always no motion here, because clips carry no curves; Unity reports the root motion that
		/// the clips produced in the last evaluation.
		/// </summary>
		public Vector3 deltaPosition { get { return Vector3.zero; } }
		public Quaternion deltaRotation { get { return Quaternion.identity; } }
		public Vector3 rootPosition { get { return transform.position; } }
		public Quaternion rootRotation { get { return transform.rotation; } }
		/// <summary>
		/// The look-at target and weights are stored but never applied, so no bone turns; Unity
		/// turns the head, body and eyes toward the target during the IK pass.
		/// </summary>
		public void SetLookAtPosition(Vector3 lookAtPosition) { m_LookAtPosition = lookAtPosition; }
		public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
		{
			m_LookAtWeights = new[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
		}
	}

	public enum HumanBodyBones
	{
		Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
		LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
		LeftToes, RightToes, LeftEye, RightEye, Jaw,
		LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
		LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
		LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
		RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
		RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
		RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
		LastBone
	}
}
