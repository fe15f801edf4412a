// Stand-in for UnityEngine.Random (seeded pseudo-random numbers), written from the callers' use.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();
		static int s_Seed;

		public static int seed { get { return s_Seed; } set { InitState(value); } }
		/// <summary>
		/// A seed here drives System.Random, not Unity's own generator. The same seed therefore
		/// yields a different sequence than in the engine.
		/// </summary>
		public static void InitState(int seed) { s_Seed = seed; rng = new System.Random(seed); }

		// [0, 1], both ends included.
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		// [min, max) ; min when max <= min is (max, min].
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? rng.Next(min, max) : min - rng.Next(0, min - max);
		}
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v;
				do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f);
				return v.normalized;
			}
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 v;
				do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
		public static Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
				float a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
				return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
			}
		}
		public static Quaternion rotationUniform { get { return rotation; } }
	}
}
