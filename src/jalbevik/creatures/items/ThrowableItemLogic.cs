/*
 * Throws the equipped item. Either button enters the Throw animation state, and the
 * Interact1Action callback spawns the item at the right hand and launches it. Button 1 throws at
 * full power and button 2 at half power. If the state finishes while a throw is still pending,
 * Finish drops the item at the player's velocity instead, so on the owner a started throw still
 * uses up the instance.
 */
using UnityEngine;
using jalbevik.creatures.entity;
using System;
using App = jalbevik.creatures.App;

namespace jalbevik.creatures.items
{
	public class ThrowableItemLogic : ItemLogic
	{
		
		protected GameObject itemPrefab;
		protected ItemEntity itemEntity;
		private bool throwingItem;
		
		protected float throwPower = 10f;
		protected float throwPowerModifier = 1f;
		/// <summary>
		/// Cached at equip time; spawned items start from this bone's position.
		/// </summary>
		private Transform rightHandBoneTransform;
		
		public ThrowableItemLogic (EquippedItemController controller) : base(controller)
		{
			itemPrefab = App.EntityFactory.ItemEntity;
		}

		public override void ItemEquipped ()
		{
			base.ItemEquipped ();
			if (playerController) {
				rightHandBoneTransform = playerController.animator.GetBoneTransform(HumanBodyBones.RightHand);
			}
		}

		public override void Interact1()
		{
			throwPowerModifier = 1f;
			InitiateThrow();
		}
		
		public override void Interact2()
		{
			throwPowerModifier = 0.5f;
			InitiateThrow();
		}
		
		private void InitiateThrow ()
		{
			if (playerController) {
				if (!playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Throw) {
					itemController.itemInUse = true;
					throwingItem = true;
					// Clearing the entity lets Finish tell whether an item was already spawned.
					itemEntity = null;
					playerController.SetActiveState(PlayerController.ControllerState.Throw);
				}
			}
		}
		
		public override void Interact1Action ()
		{
			if (playerController.IsOwner) {
				CreateInstance(() => 
				{
					Throw();
				});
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
				itemController.currentItem.id, 
				rightHandBoneTransform.position, 
				Quaternion.identity, 
				playerController, 
				itemPrefab,
				-1,
				-1,
				eAction
				);
		}
		
		private void Throw ()
		{
			Vector3 direction = playerController.Command.lookPos.normalized;
			var angle = Vector3.Angle(playerController.transform.forward, direction);
			if (!playerController.Command.FPSMode && angle > 70f) {
				playerController.FaceDirection(direction);
			}
			
			// Example: button 2 gives 10 × 0.5 = 5 units/s along the look direction, plus the
			// player's movement velocity.
			Vector3 throwVector = direction * throwPower * throwPowerModifier + playerController.motor.MovementVelocity;
			
			itemEntity.Throw(throwVector);
			// The inventory instance is removed only after the spawned entity has been thrown.
			itemController.RemoveInstance();
			throwingItem = false;
		}
		
		private void InterruptedDrop ()
		{
			//If the player did not get a swing off do not throw the item away
			itemEntity.Drop(playerController.Velocity);
			itemController.RemoveInstance();
			throwingItem = false;
		}

		public override void Finish ()
		{
			if (throwingItem && playerController.IsOwner) {
				// When no entity was spawned yet, one is created and then dropped from the
				// callback.
				if (itemEntity == null) {
					CreateInstance(() => 
					{
						InterruptedDrop();
					});
				} else {
					InterruptedDrop();
				}
			}
			// Cleared on every Finish so the next use starts fresh.
			throwingItem = false;

			base.Finish ();
		}
	}
}
