/*
 * Fills the bucket when the nearest thing along the camera ray within 3 units is on layer 4; the
 * slot's item id then becomes Bucket Full, and its count stays the same.
 */
using jalbevik.creatures.entity;
using UnityEngine;
using System.Collections.Generic;

namespace jalbevik.creatures.items
{
	public class BucketItemLogic : ItemLogic
	{
		protected LayerMask layerMask;
		protected float interactDistance = 3.0f;

		public BucketItemLogic(EquippedItemController controller)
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
			InstructionalTextInteract1 = "Get water";
		}

		public override void Interact1()
		{
			// On success, the slot's id is replaced through the ItemId setter, which notifies the
			// inventory; the count is unchanged.
			if (FindWater())
			{
				Debug.Log("found water");
				/* swap bucket for bucket full */
				itemController.controllerInventory.inventoryItems[itemController.currentInventorySlot].ItemId = App.GameData.ItemManager.GetItemByName("Bucket Full").id;
			}
		}

		public override void Interact2()
		{

		}

		bool FindWater()
		{
			Ray ray = new Ray(playerController.transform.position + Vector3.up, playerController.CameraRotation * Vector3.forward);

			// Hits are sorted by distance and only the nearest one is checked, so any other layer
			// in front blocks filling.
			RaycastHit[] hits = Physics.RaycastAll(ray, interactDistance, layerMask.value);
			List<RaycastHit> hitList = new List<RaycastHit>(hits);
			hitList.Sort((RaycastHit r1, RaycastHit r2) =>
				{
					return r1.distance.CompareTo(r2.distance);
				});

			foreach (RaycastHit hit in hitList)
			{
				int layer = hit.collider.gameObject.layer;
				if (layer != 4)
				{
					return false;
				}

				return true;
			}

			return false;
		}
	}
}
