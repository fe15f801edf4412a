/*
 * Fires a dart from the inventory. Interact1 checks for one Dart, marks the item in use and puts
 * the player into the BlowDart state. Interact1Action then, for the owner only, spawns a dart
 * entity, throws it, and spends one dart.
 */
using System.Collections.Generic;
using UnityEngine;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
	public class BlowpipeItemLogic : ItemLogic
	{
		int dartItemId;
		protected float throwPower = 30f;
		GameObject					itemPrefab;
		jalbevik.creatures.entity.ItemEntity             itemEntity;

		InventoryItem ammo;
		public BlowpipeItemLogic(EquippedItemController controller)
			: base(controller)
		{
			// The Dart id is resolved by name when the controller is built, so ItemManager must
			// already have loaded an item named Dart.
			dartItemId = App.GameData.ItemManager.GetItemByName("Dart").id;
			itemPrefab = App.EntityFactory.dartItemEntity;
			InstructionalTextInteract1 = "Attack";
		}

		bool FindAmmo() {
			Inventory inventory = itemController.controllerInventory;

			var amount = 1;
			List<int> ammoIds = new List<int>();
			ammoIds.Add(dartItemId);

			var ammoItem = inventory.GetMatchingItemsForRecipe(ammoIds, amount);
			if (ammoItem == null)
			{
				// With no dart, the in-use flag is cleared and nothing happens.
				itemController.itemInUse = false;
				return false;
			}
			ammo = ammoItem[0];

			return true;
		}

		public override void Interact1()
		{
			if (FindAmmo()) {
				InitiateThrow ();
			}
		}

		void InitiateThrow()
		{
			// The throw starts only when animator layer 1 is not transitioning and the player is
			// not already blowing a dart.
			if (playerController &&
				!playerController.animator.IsInTransition(1) &&
				playerController.ActiveState != PlayerController.ControllerState.BlowDart)
			{
				itemController.itemInUse = true;
				itemEntity = null;
				playerController.SetActiveState(PlayerController.ControllerState.BlowDart);
			}
		}

		public override void Interact1Action()
		{
			if (playerController.IsOwner)
			{
				CreateInstance(() => {
					Throw();
				});
			}
		}
		void CreateInstance(System.Action callback)
		{
			// Spawning is asynchronous; the throw runs in the callback once the entity exists.
			App.EntityFactory.InstantiateItem(dartItemId, itemController.characterGameObject.transform.position, Quaternion.identity, playerController, itemPrefab, -1, -1, (ent) => {
				itemEntity = ent;
				callback();
			});
		}

		void Throw()
		{
			Vector3 direction = playerController.Command.lookPos.normalized;
			float angle = Vector3.Angle(playerController.transform.forward, direction);
			if (!playerController.Command.FPSMode && angle > 70f)
			{
				playerController.FaceDirection(direction);
			}

			// Example: looking along (0, 0, 1) while moving at (2, 0, 0) gives a velocity of (2,
			// 0, 30).
			Vector3 throwVelocity = (direction * throwPower) + playerController.motor.MovementVelocity;

			itemEntity.Throw(throwVelocity);
			// The dart is spent from the slot found earlier, and that slot empties when its count
			// reaches zero.
			ammo.Instances--;
		}
	}
}
