/*
 * Lets a player lead nearby creatures, one creature per item instance in the stack. Attach and
 * unattach requests go out through App.GlobalRPC. Only the network callbacks change creatureRopes,
 * create or destroy rope renderers, and hook the player's fixed and late update events. While any
 * leash exists, the fixed step drops invalid leashes, pulls lagging creatures along and wears down
 * durability. The late step redraws each rope from the item's mount point to the creature's body.
 */
using jalbevik.creatures.client;
using jalbevik.creatures.entity;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using jalbevik.creatures.networking;

namespace jalbevik.creatures.items
{
    public class LeashItemLogic : ItemLogic
    {
        private Vector3 direction;
        private LayerMask layerMask;
        /// <summary>
        /// Each leashed creature mapped to its rope; the count is the number of active leashes.
        /// </summary>
        private Dictionary<CreatureController, LineRenderer> creatureRopes;
        private float leashDistance = 6f;
        /// <summary>
        /// Slot and item id captured on equip, so later updates can tell whether that slot still
        /// holds this leash item.
        /// </summary>
        private int slotIndex;
        private int itemId;

        public LeashItemLogic(EquippedItemController controller) : base(controller)
        {
            layerMask = LayerMaskExtensions.Create(App.Layers.Default, App.Layers.BlockMove, App.Layers.NonblockMove);
            creatureRopes = new Dictionary<CreatureController, LineRenderer>();
            InstructionalTextInteract1 = "Attach leash / Unattach leash";
            InstructionalTextInteract2 = "Unattach all leashes";
        }

        public override void ItemEquipped()
        {
            slotIndex = itemController.currentInventorySlot;
            itemId = itemController.currentItem.id;
        }

        public override void Interact1()
        {
            // Ignored while the arm layer is mid-transition or the player is already placing. The
            // action runs immediately, and the busy flag clears after a quarter second.
            if (playerController && !playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Place)
            {
                itemController.itemInUse = true;
                playerController.SetActiveState(PlayerController.ControllerState.Place);

                Interact1Action();

                playerController.StartCoroutine(ResetItemInUse());
            }
        }

        private IEnumerator ResetItemInUse()
        {
            yield return new WaitForSeconds(0.25f);
            itemController.itemInUse = false;
        }

        public override void Interact2()
        {
            if (playerController)
            {
                // Remove all leashes
				List<CreatureController> keys = new List<CreatureController>(creatureRopes.Keys);
				// Loops over a copy of the keys, because the unattach callback removes entries
				// from creatureRopes.
				foreach (CreatureController key in keys)
				{
					UnattachLeash(key);
				}
            }
        }

		/// <summary>
		/// The call to start Place animation comes from PlayerController.cs for PlayerController plus Interact1 and Interact2 buttons
		/// </summary>
        public override void Interact1Action()
        {
            direction = playerController.Command.lookPos.normalized;
            float angle = Vector3.Angle(playerController.transform.forward, direction);
            // Turns the body only in third person and only when the look is more than 70° off its
            // forward: looking back at 120° turns it, 45° does not.
            if (!playerController.Command.FPSMode && angle > 70f)
            {
                playerController.FaceDirection(direction, 0.3f);
            }
            
            CreatureController controller = GetCreatureUnderCrosshair();
            if (controller != null)
            {
                // The same button toggles, so a creature that is already leashed is released.
                if (creatureRopes.ContainsKey(controller))
                {
                    UnattachLeash(controller);
                }
                else
                {
                    // A new leash needs a spare instance: with three leashes in the stack and
                    // three ropes, nothing is attached.
                    if(itemController.ItemInstances > creatureRopes.Count)
                    {
                        AttachLeash(controller);
                    }
                }
            }
        }

        /// <summary>
        /// Runs in the late update so rope ends follow the final poses. Null creatures are skipped
        /// here and removed by the fixed step.
        /// </summary>
        private void LeashLateUpdate()
        {
            if (creatureRopes.Count > 0 && !ObjectUtility.IsNullOrDestroyed(playerController))
            {
                // Update rope positions
                foreach (CreatureController controller in creatureRopes.Keys)
                {
                    if (controller != null)
                    {
                        LineRenderer rope = creatureRopes[controller];
                        rope.SetPosition(0, playerController.inventory.EquippedItem.characterMountPoint.position);
                        rope.SetPosition(1, controller.Creature.rootBlock.bodyTransform.position);
                    }
                }
            }
        }

        private void LeashOwnerUpdate()
        {
            CheckItEquippedChanged();

            List<CreatureController> keys = new List<CreatureController>(creatureRopes.Keys);
            foreach (CreatureController controller in keys)
            {
                // A leash is dropped when the creature is gone, asleep, frozen or player-driven,
                // or when this player is controlling a creature.
                if(ObjectUtility.IsNullOrDestroyed(controller) || controller.Sleeping || controller.ActiveState == CreatureController.ControllerState.Frozen || controller.ActiveState == CreatureController.ControllerState.PlayerControlled
                    || playerController.ControlledCreature != null)
                {
                    UnattachLeash(controller);
                }
                else
                {
                    Vector3 delta = playerController.transform.position - controller.transform.position;
                    float maguitude = delta.magnitude;
                    // The creature is steered only beyond 5 units and sprints beyond 7. At 6 units
                    // it walks toward the player, at 8 it sprints, at 4 it moves freely.
                    controller.PlayerControlled = maguitude > 5f;
                    if (controller.PlayerControlled)
                    {
                        controller.Command.walk = controller.Command.sprint = false;
                        // Lerping at ten times the step time smooths the turn toward the player;
                        // rotation and look point follow the smoothed input.
                        controller.Command.moveInput = Vector3.Lerp(controller.Command.moveInput, delta.normalized, Time.deltaTime * 10f);
                        controller.Command.sprint = maguitude > 7f;
                        controller.Command.rotation = Quaternion.LookRotation(controller.Command.moveInput, Vector3.up);
                        controller.Command.lookPos = controller.Command.moveInput * 1000f;
                    }
                }

                // All leashes degrade
                if (itemController.currentItem.degrades)
                {
                    // Runs once per leashed creature, so two leashes wear the item twice as fast.
                    itemController.controllerInventory.inventoryItems[slotIndex].Durability -= Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Releases leashes while the remembered slot holds a different item, or holds fewer
        /// instances than there are ropes.
        /// </summary>
        private void CheckItEquippedChanged()
        {
            List<CreatureController> keys = new List<CreatureController>(creatureRopes.Keys);
            System.Collections.IEnumerator enumerator = keys.GetEnumerator();
            int remaining = creatureRopes.Count;
            // The enumerator over a key snapshot bounds the loop: each current leash is requested
            // at most once, then the loop breaks even if the map has not shrunk yet.
            while ((itemController.controllerInventory.GetItemAtSlot(slotIndex).ItemId != itemId && remaining > 0) || itemController.controllerInventory.GetItemAtSlot(slotIndex).Instances < remaining)
            {
                if (enumerator.MoveNext())
                {
                    CreatureController key = (CreatureController)enumerator.Current;
                    UnattachLeash(key);
                    remaining--;
                }
                else
                {
                    break;
                }
            }
        }

        #region Leash Updates

        private void SubscribeToUpdateLoop()
        {
            playerController.OnFixedUpdate += LeashOwnerUpdate;
            playerController.OnLateUpdate += LeashLateUpdate;
        }

        private void UnSubscribeFromUpdateLoop()
        {
            playerController.OnFixedUpdate -= LeashOwnerUpdate;
            playerController.OnLateUpdate -= LeashLateUpdate;
        }

        private LineRenderer CreateRope()
        {
            // Parented to the player at its origin, with two vertices for the two rope ends;
            // positions are rewritten every late update.
            GameObject go = new GameObject("Lead");
            go.transform.parent = playerController.transform;
            go.transform.localPosition = Vector3.zero;
            LineRenderer localRope = go.AddComponent<LineRenderer>();
            localRope.material = Resources.Load<Material>("Rough string pattern 03");
            localRope.SetWidth(0.05f, 0.05f);
            localRope.SetVertexCount(2);
            return localRope;
        }

        #endregion

        #region Attach / Unattach

        private void AttachLeash(CreatureController target)
        {
            // Only the owner sends the request; the rope appears when the network callback
            // arrives.
            if(playerController.IsOwner)
            {
                // Call command to server
                App.GlobalRPC.AttachLeash(playerController, target);
            }
        }

        /// <summary>
        /// Called from GlobalRPC to attach leash rope
        /// </summary>
        /// <param name="target"></param>
        public void AttachLeashNetworkCallback(CreatureController target)
        {
            // A repeated callback for a creature already leashed is ignored.
            if(!creatureRopes.ContainsKey(target))
            {
                creatureRopes.Add(target, CreateRope());
                // Hooks the update events only when the first rope is added; the unattach callback
                // unhooks them when the last rope goes.
                if (creatureRopes.Count == 1)
                {
                    SubscribeToUpdateLoop();
                }
                MasterAudio.PlaySound3DAtVector3("LeashAttached", target.transform.position);
            }
        }

        private void UnattachLeash(CreatureController target)
        {
            if (playerController.IsOwner)
            {
                // Call command to server
                App.GlobalRPC.UnattachLeash(playerController, target);
            }
        }

        /// <summary>
        /// Called from GlobalRPC to unattach leash rope
        /// </summary>
        /// <param name="target"></param>
        public void UnattachLeashNetworkCallback(CreatureController target)
        {
            // Unknown targets return early, so a repeated unattach has no effect.
            if(!creatureRopes.ContainsKey(target))
            {
                return;
            }

            // The rope is destroyed even if the creature is already gone; only a live creature is
            // released from player control and plays the sound.
            Object.Destroy(creatureRopes[target].gameObject);
            if(target != null)
            {
                target.PlayerControlled = false;
                MasterAudio.PlaySound3DAtVector3("LeashAttached", target.transform.position);
            }

            creatureRopes.Remove(target);
            if (creatureRopes.Count == 0)
            {
                UnSubscribeFromUpdateLoop();
            }
        }

        private CreatureController GetCreatureUnderCrosshair()
        {
            // Target raycast
            RaycastHit raycastHit;
            // Casts up to leashDistance along the camera forward; a live creature is returned,
            // anything else gives null.
            IEntity entity = Entity.GetEntityAtCameraForward(playerController, layerMask, out raycastHit, leashDistance, itemController.controllerInventory.thisEntity);
            if (!ObjectUtility.IsNullOrDestroyed(entity) && entity.EntityType == EntityType.Creature)
            {
                return (CreatureController)entity;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Called from Player.Update()
        /// </summary>
        public override void Update()
        {
            // Owner-only crosshair feedback: it grows whenever a creature within leash range is
            // under it.
            if (playerController && playerController.IsOwner)
            {
                CreatureController controller = GetCreatureUnderCrosshair();
                if (controller != null)
                {
                    App.UI.Crosshair.ExpandSize();
                }
                else
                {
                    App.UI.Crosshair.NormalSize();
                }
            }
        }
    }
}
