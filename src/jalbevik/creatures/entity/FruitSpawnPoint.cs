/*
 * Asks the server to add a fruit life block to the tree of the parent life block, at this point's
 * position. Fruit can be requested again after a delay or knocked off by heavy damage.
 */
using UnityEngine;

using System.Collections;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity
{

public class FruitSpawnPoint : MonoBehaviour
{
	private jalbevik.creatures.lifeblock.LifeBlock lifeblock;
	public int breakableId;

	private BreakableEntityController fruit;

	void OnEnable()
	{

	}

	void SpawnFruit()
	{
		lifeblock = GetComponentInParent<jalbevik.creatures.lifeblock.LifeBlock>();
		// Only spawns on a life block that belongs to a creature tree.
		if (lifeblock != null && lifeblock.creature != null)
		{
			// Uses coordinates local to the life block, so the new fruit sits at this point
			// relative to the tree.
			var pos = lifeblock.transform.InverseTransformPoint(transform.position);

			App.GlobalRPC.CreatureAddTreeLifeBlock(lifeblock.creature.controller.Entity.NetworkedObject.NetworkedId, lifeblock.Model.index, breakableId, 0, pos, 0, lifeblock.creature.treeIndex);
		}
	}

	void FruitPicked()
	{
		SpawnFruitAfterTime(60, 300);
	}

	void SpawnFruitAfterTime(float min, float max)
	{
		StartCoroutine(SpawnFruitAfterTime_CR(min, max));
	}

	IEnumerator SpawnFruitAfterTime_CR(float min, float max)
	{
		// Waits a random time between min and max seconds before spawning.
		yield return new WaitForSeconds(Random.Range(min, max));

		SpawnFruit();
	}

	public void DropFruit()
	{
		if (fruit != null)
		{
			// Deals 1000 damage to the breakable to knock the fruit off.
			fruit.TakeDamage(null, 1000.0f);
		}
	}


	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(transform.position, 0.1f);
	}

}

}
