// Stand-in for UnityEngine.Time (driven by EngineLoop).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time, s_FixedTime, s_Unscaled, s_LevelLoad;
		internal static float s_Delta, s_UnscaledDelta, s_Smooth;
		internal static bool s_InFixed;
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();

		public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
		internal static double timeAsDouble { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 1f / 3f;
		public static float fixedTime { get { return (float)s_FixedTime; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float timeScale = 1f;
		public static int frameCount { get; internal set; }
		/// <summary>
		/// Counts from when this class's static fields are initialized, not from the start of the
		/// process as Unity's realtimeSinceStartup does.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
		public static float smoothDeltaTime { get { return s_Smooth; } }
		public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoad); } }

		internal static void Reset()
		{
			s_Time = s_FixedTime = s_Unscaled = s_LevelLoad = 0;
			s_Delta = s_UnscaledDelta = s_Smooth = 0f;
			s_InFixed = false;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
