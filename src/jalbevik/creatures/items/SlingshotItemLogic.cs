/*
 * Charges a slingshot while button 1 is held and fires a spawned rock when the button is released.
 * Each owner frame first makes sure a "Slingshot Rock" inventory item is cached as ammo, and
 * resets the charge if none is found. Holding the button grows power and keeps the pull animation
 * going. Releasing it asks the entity factory for a rock and throws that rock from the factory's
 * callback. Throw spends one ammo instance and resets power, pulling and both animators.
 */
using System;
using System.Collections.Generic;
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.creatures.utility;

namespace jalbevik.creatures.items
{
	public class SlingshotItemLogic : ItemLogic
	{
		/// <summary>
		/// Launch speed builds up while the button is held, growing by 20 per second up to 50, so a
		/// full pull takes 2.5 seconds.
		/// </summary>
		float power = 0f;
		float powerLimit = 50f;
		float speed = 20f;
		bool pulling = false;
		int smallRockItemId;
		GameObject itemPrefab;
		ItemEntity itemEntity;
		InventoryItem ammo;
		Animator slingshotAnimator;
		
		public SlingshotItemLogic (EquippedItemController controller) : base(controller)
		{
			smallRockItemId = App.GameData.ItemManager.GetItemByName("Slingshot Rock").id;
			itemPrefab = App.EntityFactory.SmallRockItemEntity;
			
			InstructionalTextInteract1 = "Hold to pull back / Release to fire";
		}

		public override void ItemEquipped ()
		{
			base.ItemEquipped ();
			slingshotAnimator = itemController.characterGameObject.GetComponentInChildren<Animator>();
		}
		
		public override void OwnerUpdate ()
		{
			// Make sure we have enough ammo (existing instance or inventory) to pull the sling shot, 
			// otherwise we can't pull it back
			if (ammo == null || ammo != null && ammo.ItemId != smallRockItemId)
			{
				Inventory itemInventory = itemController.controllerInventory;
				List<InventoryItem> matchingItems;
				var recipe = new List<int>();
				recipe.Add(smallRockItemId);

				matchingItems = itemInventory.GetMatchingItemsForRecipe(recipe, 1);
				
				// With no ammo, the charge and the in-use flag are cleared and the pull never
				// starts.
				if (matchingItems == null)
				{
					power = 0f;
					pulling = false;
					itemController.itemInUse = false;
					return;
				}
				
				ammo = matchingItems[0];
			}

			if (itemController.Interact1Held)
			{
				if (playerController)
				{
					if (!playerController.animator.IsInTransition(1))
					{
						if (playerController.ActiveState != PlayerController.ControllerState.PullSlingshot)
						{
							playerController.SetActiveState(PlayerController.ControllerState.PullSlingshot);
							slingshotAnimator.SetBool("Released", false);
							slingshotAnimator.CrossFade("Pull", 0.1f);
						}
					}
				}

				power += speed * Time.deltaTime;

				if (power > powerLimit) power = powerLimit;
				
				itemController.itemInUse = true;
				pulling = true;
				// The walk flag on the command is set on every frame of the pull.
				playerController.Command.walk = true;
			}
			else
			{
				// A release fires only after a pull that built up some power.
				if (power != 0f && pulling)
				{
					CreateInstance(() => 
					{
						Throw();
					});
				}
			}
		}
		
		private void CreateInstance(Action callback)
		{
			var factory = App.EntityFactory;
			Action<ItemEntity> eAction = delegate(ItemEntity ent) 
				{
					itemEntity = ent;
					callback();
				};
			
			factory.InstantiateItem(
				smallRockItemId, 
				itemController.characterGameObject.transform.position, 
				Quaternion.identity, 
				playerController, 
				itemPrefab,
				-1,
				-1,
				eAction
			);
		}

		
		private void Throw()
		{
			Vector3 direction = playerController.Command.lookPos.normalized;
			var angle = Vector3.Angle(playerController.transform.forward, direction);
			// Unlike the other throw paths there is no angle threshold here: outside FPS mode the
			// player always turns to the aim.
			if (!playerController.Command.FPSMode) {
				playerController.FaceDirection(direction);
			}

			// Example: a 1-second pull gives power 20, so the rock leaves at 20 units/s along the
			// look direction plus the player's movement velocity.
			Vector3 throwVector = direction * power + playerController.motor.MovementVelocity;
			itemEntity.Throw(throwVector);
			
			// Ammo is spent by lowering the instance count of the cached inventory item.
			ammo.Instances -= 1;
			power = 0f;
			pulling = false;
			itemController.itemInUse = false;
			playerController.animator.SetBool(jalbevik.creatures.entity.state.PlayerSlingshotDrawState.SlingshotPulled, false);
			slingshotAnimator.SetBool("Released", true);
		}

		public override void Interact2 ()
		{
			// Do nothing
		}


	}
}
