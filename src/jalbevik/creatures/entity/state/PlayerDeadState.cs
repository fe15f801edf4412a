/*
 * Handles the corpse phase: ragdolls the body and disables control. For the owner it also
 * schedules a respawn, drops or clears the inventory and reports the death. In Adventure mode, a
 * non-empty inventory moves into a spawned Sack; otherwise the items are simply cleared. Leaving
 * undoes the ragdoll, re-enables control and restores the idle pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeardedManStudios.Network;
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerDeadState : PlayerController.PlayerState
	{
		public PlayerDeadState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			controller.ragdoll.ragdolled = true;
			controller.SetControllerActive(false);
			if (controller.IsOwner)
			{
				// Runs on the controller's coroutine runner and switches to Spawn after 7 seconds.
				controller.StartCoroutine(Respawn());

        // A slot counts as empty when its ItemId equals the default byte, so any other id means
        // there is something to drop.
        bool isEmpty = true;
        foreach (var item in controller.inventory.inventoryItems)
        {
          if (item.ItemId != default(byte))
            { 
              isEmpty = false;
              break;
            }
        }
        if (App.GameplayMode == App.GameplayType.Adventure && !isEmpty)
        {
          // Runs once the Sack exists: it copies the inventory into the sack first and only then
          // clears the player's items.
          Action<ItemEntity> setChestInventory = (item) => 
          {
            ChestEntity chest = (ChestEntity)item;
            chest.SetupInventory(controller.inventory.inventoryItems);
            controller.inventory.ClearItems(0);
          };
          App.EntityFactory.InstantiateItem(App.GameData.ItemManager.GetItemByName("Sack").id, controller.transform.position, Quaternion.identity, controller, App.EntityFactory.SackEntity, -1, -1, setChestInventory);
        }
        else
        {
          controller.inventory.ClearItems();
        }
				string killerID = "None";
				if (controller.HostileEntity != null)
				{
					killerID = controller.HostileEntity.EntityType.ToString();
				}
				Analytics.Track("playerDied", new Dictionary<string, object>()
				{
					{"worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z}
					, {"actionCount",  controller.playerAnalytics.playerDiedCount++}
					, {"gameMode", App.GameplayTypeInt}
					, {"gameTime",  Mathf.RoundToInt(Time.time - App.GameStartedTime)}
					, {"killerID", killerID}
				});
			}

			// Edit mode is switched off only where this peer is the server and an edit orb exists.
			if (Networking.PrimarySocket.IsServer && controller.editOrb != null)
			{
				controller.editOrb.SetEditModeActive(false);
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.ragdoll.ragdolled = false;
			controller.SetControllerActive(true);
			controller.animator.Play(PlayerController.groundedIdleState);
			if (controller.IsOwner)
			{
				// Restores the camera to the player's first-person setting after the dying state
				// forced it off.
				App.Cam.ToggleMode(App.Settings.FirstPersonModeActive);
			}
		}

		IEnumerator Respawn()
		{
			yield return new WaitForSeconds(7);
			controller.SetActiveState(PlayerController.ControllerState.Spawn);
		}

		public override void Airbourne()
		{
		}

		public override void Land(float verticalSpeed)
		{
			LandedEffect();
		}

		public override void OwnerUpdate()
		{
		}

		public override void LateUpdate()
		{
		}

		public override void Flinch()
		{
		}
	}
}
