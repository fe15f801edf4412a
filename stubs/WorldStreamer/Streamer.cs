// Stand-in for the World Streamer asset (Streamer, SceneCollection, SceneSplit, WorldMover). The world is a grid of
// regions of sceneCollection.xSize by zSize; a streaming Streamer keeps loaded the regions within loadingRange
// (in regions) of its players (AddPlayer; before any, startingStreamingPosition) and unloads those beyond
// deloadingRange, firing ChunkLoaded / ChunkUnloaded. Regions exist inside the collection's limits, and outside them
// only with GenerateChunksIfNotFound. There are no split scenes here: a region's sceneGo is an empty holder, and for
// a Streamer with terrainTiles a flat blank terrain tile (Terrain + TerrainCollider, layer "Terrain") whose surface
// lies terrainHeightAboveWater above App.WaterLevel, except in the lake region (LakeX, LakeZ) beside the spawn region
// on its +z side: from that surface at its border its ground slopes down over LakeShore metres to LakeDepth below
// App.WaterLevel (the Game scene holds the water surface over it). GetSceneAtPosition gives the region last loaded at
// a position (an unloaded one stays mapped, so the game can still sort out what lay in it), null where none was.
// WorldMover: no floating origin here, the world is never shifted and currentMove stays zero.
using System;
using System.Collections.Generic;
using jalbevik.creatures;
using UnityEngine;

[Serializable]
public class SceneCollection
{
	public int xSize = 100, ySize = 100, zSize = 100;
	public int xLimitMin = -16, xLimitMax = 15, zLimitMin = -16, zLimitMax = 15;
}

public class SceneSplit
{
	public int posX, posY, posZ;
	public string sceneName;
	public GameObject sceneGo;
}

public class Streamer : MonoBehaviour
{
	public const string STREAMERTAG = "SceneStreamer";
	public const int LakeX = 0, LakeZ = 1;
	public const float LakeDepth = 4f, LakeShore = 15f;

	public SceneCollection sceneCollection = new SceneCollection();
	public Vector3 loadingRange = new Vector3(1, 0, 1);
	public Vector3 deloadingRange = new Vector3(2, 0, 2);
	public bool terrainTiles;
	public float terrainHeightAboveWater = 1f;
	public bool GenerateChunksIfNotFound;
	public Vector3 startingStreamingPosition;
	public WorldMover worldMover;

	public event Action<SceneSplit> ChunkLoaded;
	public event Action<SceneSplit, bool> ChunkUnloaded;

	readonly List<Transform> players = new List<Transform>();
	readonly Dictionary<long, SceneSplit> loaded = new Dictionary<long, SceneSplit>();
	readonly Dictionary<long, SceneSplit> cells = new Dictionary<long, SceneSplit>();
	bool streaming;

	static long Key(int x, int z) { return ((long)x << 32) ^ (uint)z; }
	int CellX(float x) { return Mathf.FloorToInt(x / sceneCollection.xSize); }
	int CellZ(float z) { return Mathf.FloorToInt(z / sceneCollection.zSize); }

	public void AddPlayer(Transform player) { if (!players.Contains(player)) players.Add(player); }
	public void RemovePlayer(Transform player) { players.Remove(player); }

	public void StartStreaming()
	{
		streaming = true;
		UpdateRegions();
	}

	public void StopStreaming() { streaming = false; }

	// unloads every region at once
	public void CleanupStreamer()
	{
		foreach (SceneSplit s in new List<SceneSplit>(loaded.Values)) Unload(s, false);
	}

	public SceneSplit GetSceneAtPosition(Vector3 position)
	{
		SceneSplit s;
		return cells.TryGetValue(Key(CellX(position.x), CellZ(position.z)), out s) ? s : null;
	}

	void Update()
	{
		if (streaming) UpdateRegions();
	}

	void UpdateRegions()
	{
		List<Vector3> centres = new List<Vector3>();
		players.RemoveAll(p => p == null);
		foreach (Transform p in players) centres.Add(p.position);
		if (centres.Count == 0) centres.Add(startingStreamingPosition);

		int rx = (int)loadingRange.x, rz = (int)loadingRange.z;
		foreach (Vector3 c in centres)
			for (int x = CellX(c.x) - rx; x <= CellX(c.x) + rx; x++)
				for (int z = CellZ(c.z) - rz; z <= CellZ(c.z) + rz; z++)
					if (!loaded.ContainsKey(Key(x, z)) && (GenerateChunksIfNotFound || (x >= sceneCollection.xLimitMin && x <= sceneCollection.xLimitMax && z >= sceneCollection.zLimitMin && z <= sceneCollection.zLimitMax)))
						Load(x, z);

		foreach (SceneSplit s in new List<SceneSplit>(loaded.Values))
		{
			bool keep = false;
			foreach (Vector3 c in centres)
				if (Mathf.Abs(s.posX - CellX(c.x)) <= (int)deloadingRange.x && Mathf.Abs(s.posZ - CellZ(c.z)) <= (int)deloadingRange.z) { keep = true; break; }
			if (!keep) Unload(s, true);
		}
	}

	void Load(int x, int z)
	{
		SceneSplit s = new SceneSplit { posX = x, posZ = z, sceneName = name + "_" + x + "_" + z };
		s.sceneGo = new GameObject(s.sceneName);
		s.sceneGo.transform.SetParent(transform, false);
		s.sceneGo.transform.position = new Vector3(x * sceneCollection.xSize, 0f, z * sceneCollection.zSize);
		if (terrainTiles) AddTerrain(s.sceneGo, x == LakeX && z == LakeZ);
		loaded[Key(x, z)] = cells[Key(x, z)] = s;
		if (ChunkLoaded != null) ChunkLoaded(s);
	}

	void Unload(SceneSplit s, bool overFrames)
	{
		loaded.Remove(Key(s.posX, s.posZ));
		if (ChunkUnloaded != null) ChunkUnloaded(s, overFrames);
		Destroy(s.sceneGo);
	}

	void AddTerrain(GameObject holder, bool lake)
	{
		const int resolution = 33;
		float surface = App.WaterLevel + terrainHeightAboveWater, bottom = App.WaterLevel - LakeDepth;
		TerrainData data = new TerrainData();
		data.heightmapResolution = resolution;
		data.size = new Vector3(sceneCollection.xSize, Mathf.Max(sceneCollection.ySize, surface * 2f), sceneCollection.zSize);
		float[,] heights = new float[resolution, resolution];
		for (int i = 0; i < resolution; i++)
			for (int j = 0; j < resolution; j++)
			{
				// metres to the nearest border of the region
				float shore = Mathf.Min(Mathf.Min(i, resolution - 1 - i) * data.size.z, Mathf.Min(j, resolution - 1 - j) * data.size.x) / (resolution - 1);
				heights[i, j] = (lake ? Mathf.Lerp(surface, bottom, shore / LakeShore) : surface) / data.size.y;
			}
		data.SetHeights(0, 0, heights);

		GameObject tile = new GameObject("Terrain");
		tile.layer = LayerMask.NameToLayer("Terrain");
		tile.transform.SetParent(holder.transform, false);
		tile.AddComponent<Terrain>().terrainData = data;
		tile.AddComponent<TerrainCollider>().terrainData = data;
	}
}

public class WorldMover : MonoBehaviour
{
	public Vector3 currentMove = Vector3.zero;
	readonly List<ObjectToMove> objectsToMove = new List<ObjectToMove>();

	public void AddObjectToMove(ObjectToMove objectToMove) { objectsToMove.Add(objectToMove); }
}
