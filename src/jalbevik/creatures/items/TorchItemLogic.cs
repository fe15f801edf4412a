/*
 * Drives a torch held by the local player. The first interact enters the lighting animation state.
 * The action step then lights the torch, but only while the character is above the water level, or
 * puts it out if it is already lit. While lit, each owner frame wears down the durability of the
 * current inventory slot and puts the torch out once the character drops below the water level.
 * Lit swings may attach a burning component to the struck entity before the normal damage runs.
 */
using System;
using jalbevik.creatures.ai;
using jalbevik.creatures.client;
using jalbevik.creatures.entity;
using jalbevik.creatures.networking;
using UnityEngine;

namespace jalbevik.creatures.items
{
	public class TorchItemLogic : StructureAttachableItemLogic
	{
		/// <summary>
		/// Set only by LightTorch and cleared by ExtinguishTorch and on equip; it gates ignition,
		/// burn-down and fire damage.
		/// </summary>
		bool torchLit;

		public TorchItemLogic(EquippedItemController controller) :base(controller)
		{
			interactDistance = 4f;
			damage = 10f;
			damageSoundFlesh = "AxeFleshHit";
			damageSoundEnvironment = "AxeWoodHit";

			allowRemoveSaddle = false;
			InstructionalTextInteract1 = "Light/Place";
			InstructionalTextInteract2 = "Swing";
		}

		public override void ItemEquipped()
		{
			base.ItemEquipped();

			// Resets the flag only; the light, effects object and fire sound are not touched here.
			torchLit = false;
		}

		public override void ItemUnequipped()
		{
			base.ItemUnequipped();

			// Turns off the light, the effects and the fire sound so nothing keeps burning after
			// the torch is put away.
			ExtinguishTorch();
		}

		//Preview placement
		public override void Interact1()
		{
			if (playerController)
			{
				if (!torchLit)
				{
					// The lighting state is not entered while animator layer 1 is mid-transition.
					if (!playerController.animator.IsInTransition(1))
					{
						itemController.itemInUse = true;
						if (playerController.ActiveState != PlayerController.ControllerState.LightTorch)
						{
							playerController.SetActiveState(PlayerController.ControllerState.LightTorch);
						}
					}
				}
				else if(!targetCreatureController.IsNullOrDestroyed())
				{
					beam.PreviewLifeBlockCastStructure(targetCreatureController.Creature);
					base.Interact1();
				}
			}
		}

		public override void Interact1Action()
		{
			if (!torchLit)
			{
				// Lighting is refused below App.WaterLevel; the same comparison in OwnerUpdate
				// puts out a lit torch.
				if (itemController.characterGameObject.transform.position.y > App.WaterLevel)
				{
					LightTorch();
				}
			}
			else 
			{
				ExtinguishTorch();
			}
		}
			
		protected override void PreviewPlacement()
		{
		}
			
		protected override bool Hurt(IEntity entity, Vector3 position)
		{
			if (!entity.IsNullOrDestroyed())
			{
				// Random.value lies in 0..1, so about 60% of lit hits ignite; an entity that
				// already carries FireDamage never gets a second one.
				if (torchLit &&
				    UnityEngine.Random.value > 0.4f && 
				    entity.gameObject.GetComponent<FireDamage>() == null)
				{
					var fd = entity.gameObject.AddComponent<FireDamage>();
					fd.aggressor = playerController;
				}

				base.Hurt(entity, position);
			}

			return false;
		}

		private void LightTorch()
		{
			torchLit = true;

			var flicker = itemController.characterGameObject.GetComponentInChildren<LightFlicker>();
			flicker.TurnOn();

			var fireEffects = itemController.characterGameObject.transform.FindDeepChild("Effects");
			fireEffects.gameObject.SetActive(true);

			DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransform("Fire", itemController.characterGameObject.transform, 0.25f);

		}

		private void ExtinguishTorch()
		{
			var flicker = itemController.characterGameObject.GetComponentInChildren<LightFlicker>();
			flicker.TurnOff();

			var fireEffects = itemController.characterGameObject.transform.FindDeepChild("Effects");
			fireEffects.gameObject.SetActive(false);

			torchLit = false;

			playerController.BlendLayer(PlayerController.RightArmLayer, 0f, 6f);

			DarkTonic.MasterAudio.MasterAudio.StopSoundGroupOfTransform(itemController.characterGameObject.transform, "Fire");

		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();

			if (torchLit)
			{
				// Scaled by deltaTime, so at 0.05 per second a torch lit for 20 seconds loses 1
				// durability at any frame rate.
				itemController.controllerInventory.inventoryItems[itemController.currentInventorySlot].Durability -= UnityEngine.Time.deltaTime * 0.05f;			

				if (itemController.characterGameObject != null)
				{
		            if (itemController.characterGameObject.transform.position.y < App.WaterLevel )
		            {
		                ExtinguishTorch();
		            }
		        }
			}
		}
	}
}
