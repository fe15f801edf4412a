/*
 * Holds spawn points for players and for creatures, and returns a random one from either list. In
 * the editor, every point is drawn as a yellow sphere of radius 0.5.
 */
using UnityEngine;

public class SpawnPoints : MonoBehaviour
{
	public Transform[] spawnTransforms;
	public Transform[] creatureSpawnTransforms;

	public Transform GetRandomSpawn()
	{
		// The integer Random.Range excludes its upper bound, so every index from 0 to Length − 1
		// can be picked. An empty array makes the index access throw.
		return spawnTransforms[Random.Range(0, spawnTransforms.Length)];
	}

	public Transform GetCreatureSpawn()
	{
		return creatureSpawnTransforms[Random.Range(0, creatureSpawnTransforms.Length)];
	}

	void OnDrawGizmos()
	{
		foreach (var spawnTransform in spawnTransforms)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(spawnTransform.position, 0.5f);
		}

		foreach (var creatureSpawnTransform in creatureSpawnTransforms)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(creatureSpawnTransform.position, 0.5f);
		}
	}
}
