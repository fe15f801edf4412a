// Stand-in for UnityEngine.Terrain and UnityEngine.TerrainCollider: a height-map tile placed at its transform's
// position (no rotation or scale, as in Unity) and its collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		static readonly List<Terrain> s_All = new List<Terrain>();
		public TerrainData terrainData;
		public bool drawHeightmap = true;

		public static Terrain activeTerrain { get { Terrain[] a = activeTerrains; return a.Length > 0 ? a[0] : null; } }
		public static Terrain[] activeTerrains { get { s_All.RemoveAll(t => t.m_Destroyed); return s_All.FindAll(t => t.isActiveAndEnabled).ToArray(); } }

		public Vector3 GetPosition() { return transform.position; }

		// height of the surface at the position's x and z, relative to the terrain's own height (clamped to the tile)
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			Vector3 p = transform.position, s = terrainData.size;
			return terrainData.GetInterpolatedHeight((worldPosition.x - p.x) / s.x, (worldPosition.z - p.z) / s.z);
		}

		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
		{
			GameObject go = new GameObject("Terrain");
			go.AddComponent<Terrain>().terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return go;
		}

		internal override void OnEngineCreated() { s_All.Add(this); }
		internal override void OnEngineDestroyed() { s_All.Remove(this); }
	}

	public class TerrainCollider : Collider
	{
		public TerrainData terrainData;

		internal override Shape GetShape()
		{
			if (terrainData == null) return base.GetShape();
			return Shape.MakeHeight(terrainData, transform.position);
		}
	}
}
