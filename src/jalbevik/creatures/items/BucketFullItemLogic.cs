/*
 * Empties the full bucket in front of the character. The splash puts out fire on every entity
 * within a sphere around the splash point, and the slot then turns back into an empty Bucket.
 */
using System.Collections.Generic;
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.creatures.client;
using jalbevik.creatures;

namespace jalbevik.creatures.items
{
	public class BucketFullItemLogic : ItemLogic
	{
		protected LayerMask layerMask;
		protected float interactDistance = 3.0f;

		public BucketFullItemLogic(EquippedItemController controller)
			: base(controller)
		{
			layerMask = LayerMaskExtensions.Create(
				App.Layers.Terrain,
				App.Layers.Water,
				App.Layers.BlockMove,
				App.Layers.NonblockMove,
				App.Layers.BlockMoveNoPlacement,
				App.Layers.TilledGround
			);
			InstructionalTextInteract1 = "Dump water";
		}

		public override void Interact1()
		{
			// Outside first-person mode, the character turns to face the look direction when it is
			// more than 70 degrees off.
			Vector3 dir = playerController.Command.lookPos.normalized;
			float angle = Vector3.Angle(playerController.transform.forward, dir);
			if (!playerController.Command.FPSMode && angle > 70f)
			{
				playerController.FaceDirection(dir);
			}

			// Example: at the origin looking along (0, 0, 1), the splash point is (0, 1.7, 0.5).
			Vector3 position = playerController.transform.position + dir * 0.5f + Vector3.up * 1.7f;
			DumpWater(position);
		}

		/// <summary>
		/// The secondary button does nothing for a full bucket.
		/// </summary>
		public override void Interact2()
		{

		}

		void DumpWater(Vector3 position)
		{
			float radius = 3f;

			App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.BucketWaterSplash, position, Quaternion.LookRotation(playerController.Command.lookPos.normalized, Vector3.up));

			// Gathers colliders within 3 units that sit on the mask's layers.
			Collider[] cols = Physics.OverlapSphere(position, radius, layerMask.value);

			// store distances between entities / terrain
			Dictionary<IEntity, float> entityDistances = new Dictionary<IEntity, float>();

			foreach (Collider col in cols)
			{
				IEntity ent = Entity.GetEntity(col.gameObject);

				if (ObjectUtility.IsNullOrDestroyed(ent))
				{
					continue;
				}

				Vector3 closest = col.ClosestPointOnBounds(position);
				float distance = Vector3.Distance(closest, position);

				// An entity with several colliders is kept only once, with its smallest distance.
				if (entityDistances.ContainsKey(ent))
				{
					if (entityDistances[ent] > distance)
					{
						entityDistances[ent] = distance;
					}
				}
				else
				{
					entityDistances.Add(ent, distance);
				}
			}

			foreach (IEntity item in entityDistances.Keys)
			{

				FireDamage[] fireArr = item.gameObject.GetComponentsInChildren<FireDamage>();
				if (fireArr != null && fireArr.Length > 0)
				{
					for (int i = 0; i < fireArr.Length; i++)
					{
						// Removing every FireDamage component in the entity's hierarchy is what
						// puts out its fire.
						GameObject.Destroy(fireArr[i]);
					}
				}
			}

			/* return bucket to empty slot */
			itemController.controllerInventory.inventoryItems[itemController.currentInventorySlot].ItemId = App.GameData.ItemManager.GetItemByName("Bucket").id;
		}
	}
}
