// Stand-in for UnityEngine.Light, ParticleSystem, Gizmos (no-ops), Profiler and UnityEngine.Rendering enums.
using System;

namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f, range = 10f, spotAngle = 30f;
		public LightShadows shadows = LightShadows.None;
	}

	// Holds its play state; nothing is simulated.
	public class ParticleSystem : Component
	{
		public bool playOnAwake = true, loop = true;
		public float duration = 5f;
		[NonSerialized] bool m_Playing;
		[NonSerialized] int m_Count;

		internal override void OnEngineCreated() { if (playOnAwake && !gameObject.IsAsset && gameObject.activeInHierarchy) m_Playing = true; }

		public bool isPlaying { get { return m_Playing; } }
		public bool isStopped { get { return !m_Playing; } }
		public int particleCount { get { return m_Count; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_Playing = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_Playing = false; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_Count = 0; }
		/// <summary>
		/// This only raises the count, which stays until Clear is called, while in Unity emitted
		/// particles die when their lifetime ends.
		/// </summary>
		public void Emit(int count) { m_Count += count; }
		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
		/// <summary>
		/// This records nothing here, unlike Unity, whose profiler marks these samples in its
		/// capture.
		/// </summary>
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
