/*
 * Base for every equipped item behaviour. Input, animation callbacks and update calls reach an
 * item through these virtual hooks, which do nothing unless overridden. The player controller is
 * resolved once at construction. The controller's itemInUse flag is the shared busy marker:
 * subclasses set it on use, and Finish or Drop clears it. Subclass constructors fill the
 * instructional text fields, which are read through the getters.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.client;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Linq;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.networking;
using DarkTonic;
using System;

namespace jalbevik.creatures.items
{
	public abstract class ItemLogic  
	{
		public EquippedItemController itemController;
		public PlayerController playerController;
		protected string InstructionalTextInteract1;
		protected string InstructionalTextInteract2;
		protected string InstructionalTextInteract3;

		public ItemLogic(EquippedItemController itemController)
		{
            this.itemController = itemController;
            // Only player owners get a playerController; for any other owner it stays null, and
            // subclasses test it before use.
            if (itemController.controllerInventory.thisEntity.EntityType == EntityType.Player)
            {
                this.playerController = (PlayerController)itemController.controllerInventory.thisEntity;
            }
		}

        public virtual void ItemEquipped()
		{

		}

        public virtual void ItemUnequipped()
        {

        }

        public virtual void Interact1()
        {
            
        }

        public virtual void Interact2()
        {

        }

		/// <summary>
		/// Called from Player.Update() only if we are the owner.
		/// </summary>
        public virtual void OwnerUpdate()
        {
            
        }

		/// <summary>
		/// Called from FixedUpdate()
		/// </summary>
        public virtual void FixedUpdate()
        {

        }

		/// <summary>
		/// Called from Player.LateUpdate()
		/// </summary>
        public virtual void LateUpdate()
		{
			
		}

		/// <summary>
		/// Called from Item.Update()
		/// </summary>
		public virtual void Update()
		{
			
		}

        /// <summary>
        /// Called from OnAnimatorStateFinish() in PlayerController.cs to begin an item's action
        /// </summary>
        public virtual void Interact1Action()
        {

        }

        public virtual void Interact2Action()
        {

        }

		/// <summary>
		/// Clears the busy flag so the item can take the next use.
		/// </summary>
		public virtual void Finish()
		{
            itemController.itemInUse = false;
		}

		/// <summary>
		/// Called from Adventure.ToggleEditMode()
		/// </summary>
		public virtual void EditMode(bool active)
		{

		}

        /// <summary>
        /// Only the owning client spawns the dropped item. The busy flag stays set until the
        /// factory callback has removed the inventory instance.
        /// </summary>
        public virtual void Drop()
        {
            if (playerController.IsOwner)
            {
                itemController.itemInUse = true;

                EntityFactory factory = App.EntityFactory;

                // The item spawns 0.75 units above the player's pivot with the player's facing.
                // The callback passes the player's velocity on, so the dropped item keeps the
                // player's motion.
                Vector3 position = playerController.transform.position + Vector3.up * 0.75f;
                Quaternion rotation = playerController.transform.rotation;

                Action<ItemEntity> callback = (ItemEntity itemEntity) =>
                {
                    itemEntity.Drop(playerController.Velocity);

                    // Remove item from inventory
                    itemController.RemoveInstance();
                    itemController.itemInUse = false;
                };

                factory.InstantiateItem(itemController.currentItem.id, position, rotation, playerController, null, -1, -1, callback);
            }
        }

		public string GetInstructionalText_Interact1
		{
			get
			{
				return InstructionalTextInteract1;
			}
        }

        public string GetInstructionalText_Interact2
        {
            get
            {
                return InstructionalTextInteract2;
            }
        }

        public string GetInstructionalText_Interact3
        {
            get
            {
                return InstructionalTextInteract3;
            }
        }
	}
}
