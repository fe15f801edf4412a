// Stand-in for UnityEngine.TerrainData: a height map (normalised heights, scaled by size.y) and splat alphamaps.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a square height map of normalised 0..1 samples plus a layered splat alphamap; reads
	/// past the grid return the nearest edge sample, and writes past it are dropped.
	/// </summary>
	public sealed class TerrainData : Object
	{
		int m_HeightmapResolution = 33;
		Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
		float[] m_Heights = new float[33 * 33];           // row-major [z * resolution + x], 0..1
		int m_AlphamapResolution = 16, m_AlphamapLayers;
		float[] m_Alphamaps = new float[0];                // [(z * resolution + x) * layers + layer]
		[NonSerialized] bool m_RangeValid;
		[NonSerialized] float m_Min, m_Max;

		public int heightmapResolution
		{
			get { return m_HeightmapResolution; }
			// Takes any value of 2 or more as given, while Unity rounds the resolution to a power
			// of two plus one within 33..4097.
			set { m_HeightmapResolution = Math.Max(2, value); m_Heights = new float[m_HeightmapResolution * m_HeightmapResolution]; m_RangeValid = false; }
		}
		public Vector3 size { get { return m_Size; } set { m_Size = value; m_RangeValid = false; } }

		public int alphamapResolution
		{
			get { return m_AlphamapResolution; }
			set { m_AlphamapResolution = Math.Max(1, value); m_Alphamaps = new float[m_AlphamapResolution * m_AlphamapResolution * m_AlphamapLayers]; }
		}
		public int alphamapWidth { get { return m_AlphamapResolution; } }
		public int alphamapHeight { get { return m_AlphamapResolution; } }
		public int alphamapLayers { get { return m_AlphamapLayers; } }

		float Sample(int x, int z)
		{
			int n = m_HeightmapResolution;
			return m_Heights[Mathf.Clamp(z, 0, n - 1) * n + Mathf.Clamp(x, 0, n - 1)];
		}

		// world-unit height of a sample
		public float GetHeight(int x, int y) { return Sample(x, y) * m_Size.y; }

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] r = new float[height, width];
			// Out-of-range indices read the clamped edge sample here, while Unity throws for a
			// region outside the heightmap.
			for (int z = 0; z < height; z++) for (int x = 0; x < width; x++) r[z, x] = Sample(xBase + x, yBase + z);
			return r;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			int n = m_HeightmapResolution;
			for (int z = 0; z < heights.GetLength(0); z++)
				for (int x = 0; x < heights.GetLength(1); x++)
					if (xBase + x < n && yBase + z < n) m_Heights[(yBase + z) * n + xBase + x] = Mathf.Clamp01(heights[z, x]);
			m_RangeValid = false;
		}

		// bilinear height in world units at normalised coordinates (0..1)
		public float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (m_HeightmapResolution - 1), fz = Mathf.Clamp01(y) * (m_HeightmapResolution - 1);
			int ix = (int)fx, iz = (int)fz; float tx = fx - ix, tz = fz - iz;
			float h0 = Sample(ix, iz) + (Sample(ix + 1, iz) - Sample(ix, iz)) * tx;
			float h1 = Sample(ix, iz + 1) + (Sample(ix + 1, iz + 1) - Sample(ix, iz + 1)) * tx;
			return (h0 + (h1 - h0) * tz) * m_Size.y;
		}

		public Vector3 GetInterpolatedNormal(float x, float y)
		{
			float e = 1f / (m_HeightmapResolution - 1);
			float dx = (GetInterpolatedHeight(x + e, y) - GetInterpolatedHeight(x - e, y)) / (2f * e * m_Size.x);
			float dz = (GetInterpolatedHeight(x, y + e) - GetInterpolatedHeight(x, y - e)) / (2f * e * m_Size.z);
			return new Vector3(-dx, 1f, -dz).normalized;
		}

		internal void HeightRange(out float lo, out float hi)
		{
			if (!m_RangeValid)
			{
				m_Min = float.PositiveInfinity; m_Max = float.NegativeInfinity;
				foreach (float h in m_Heights) { m_Min = Math.Min(m_Min, h); m_Max = Math.Max(m_Max, h); }
				if (m_Heights.Length == 0) m_Min = m_Max = 0f;
				m_Min *= m_Size.y; m_Max *= m_Size.y; m_RangeValid = true;
			}
			lo = m_Min; hi = m_Max;
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			int n = m_AlphamapResolution, l = m_AlphamapLayers;
			float[,,] r = new float[height, width, l];
			for (int z = 0; z < height; z++)
				for (int i = 0; i < width; i++)
					for (int k = 0; k < l; k++)
						r[z, i, k] = m_Alphamaps[(Mathf.Clamp(y + z, 0, n - 1) * n + Mathf.Clamp(x + i, 0, n - 1)) * l + k];
			return r;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int n = m_AlphamapResolution, l = map.GetLength(2);
			if (l != m_AlphamapLayers) { m_AlphamapLayers = l; m_Alphamaps = new float[n * n * l]; }
			for (int z = 0; z < map.GetLength(0); z++)
				for (int i = 0; i < map.GetLength(1); i++)
					if (x + i < n && y + z < n)
						for (int k = 0; k < l; k++) m_Alphamaps[((y + z) * n + x + i) * l + k] = map[z, i, k];
		}
	}
}
