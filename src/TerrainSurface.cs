/*
 * Picks a footstep sound group from the terrain texture underfoot. GetTextureMix reads the single
 * alphamap cell under the position from the terrain of the streamed scene there. GetMainTexture
 * takes the heaviest layer, and SoundGroupForTerrain maps that layer index to a name, returning
 * "Water" below App.WaterLevel.
 */
using UnityEngine;
using jalbevik.creatures;

public class TerrainSurface {

	public static float[] GetTextureMix(Vector3 worldPos)
	{
		SceneSplit scene = App.ChunkManager.TerrainStreamer.GetSceneAtPosition(worldPos);

		Terrain terrain = scene.sceneGo.GetComponentInChildren<Terrain>();
		TerrainData terrainData = terrain.terrainData;
		Vector3 terrainPos = terrain.transform.position;

		// Maps the world offset to an alphamap cell. For example, a terrain at x=0 with size 1000
		// and alphamap width 512 maps world x=500 to cell 256.
		int mapX = (int)(((worldPos.x-terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
		int mapZ = (int)(((worldPos.z-terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);

		float[,,] splatmapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
		
		// extract the 3D array data to a 1D array:
		float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];
		
		for(int n=0; n<cellMix.Length; n++)
		{
			cellMix[n] = splatmapData[ 0, 0, n ];
		}
		
		return cellMix;
	}

	public static int GetMainTexture( Vector3 worldPos )
	{
		float[] mix = GetTextureMix(worldPos);
		
		float maxMix = 0;
		int maxIndex = 0;
		
		// loop through each mix value and find the maximum
		for(int n=0; n<mix.Length; n++)
		{
			// The strict comparison keeps the lower index on ties, and an all-zero mix returns 0,
			// which maps to "Sand".
			if ( mix[n] > maxMix )
			{
				maxIndex = n;
				maxMix = mix[n];
			}
		}
		return maxIndex;
	}

	public static string SoundGroupForTerrain(Vector3 position) {
		if (position.y<App.WaterLevel) return "Water";
		int textureIndex = TerrainSurface.GetMainTexture(position);
		
		string soundGroup = null;
		// The index order must follow the terrain's layer order. Indexes above 5 return null.
		switch (textureIndex) {
			case 0:
				soundGroup = "Sand";
				break;
			case 1:
				soundGroup = "Leaves";
				break;
			case 2:
				soundGroup = "Grass";
				break;
			case 3:
				soundGroup = "Stone";
				break;
			case 4:
				soundGroup = "Dirt";
				break;
			case 5:
				soundGroup = "Dirt";
				break;
		}	
		return soundGroup;	
	}
}
