/*
 * Lets a player attach the equipped item's matching life block to a creature targeted by the
 * strike beam. Equipping looks up that life block data and hands it to the beam. Each owner update
 * previews placement and ticks the beam. The first interaction enters the Place state, casts onto
 * the targeted creature, and consumes one item if the cast succeeds, clearing the busy flag a
 * quarter second later.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using UnityEngine;

namespace jalbevik.creatures.items
{
    public class CreatureAttachableItemLogic : StrikeItemLogic
    {
        /// <summary>
        /// Looked up again on every equip from the current item id; the beam is given the same data
        /// for its cast and preview.
        /// </summary>
        private LifeBlockData lifeblockData;

        public CreatureAttachableItemLogic(EquippedItemController controller) : base(controller)
        {
            beam.highlightPreview = false;
            noCursor = false;
            interactDistance = 3.2f;
            damage = 10f;
            InstructionalTextInteract1 = "Attach to creature";
            InstructionalTextInteract2 = "Attack / Remove item from creature";
        }

        public override void ItemEquipped()
        {
            base.ItemEquipped();
            lifeblockData = App.GameData.LifeBlockFactory.GetLifeBlockDataAssociatedWithItem(itemController.currentItem.id);
            beam.SetLifeBlockData(lifeblockData);
        }

        public override void OwnerUpdate()
        {
            base.OwnerUpdate();
            PreviewPlacement();
        }

        public override void Interact1()
        {
            if (playerController)
            {
                PlaceState();
            }
        }

        /// <summary>
        /// The busy flag is set before the cast, and the reset coroutine is started on the player
        /// controller.
        /// </summary>
        private void PlaceState()
        {
            playerController.SetActiveState(PlayerController.ControllerState.Place);
            itemController.itemInUse = true;
            AddToCreature();
            playerController.StartCoroutine(ResetItemInUse());
        }

        private System.Collections.IEnumerator ResetItemInUse()
        {
            yield return new WaitForSeconds(0.25f);
            itemController.itemInUse = false;
        }

        public override void Interact1Action()
        {
            // Override the actual method that creates the placement so it's 
            // handled in PlaceState()
        }

        private void AddToCreature()
        {
            if (playerController.IsOwner)
            {
                FaceLookDirection();
                // The cast is tried only on a live entity of creature type, and the item is
                // consumed only when AddLifeBlockCast reports success.
                if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController) && targetCreatureController.Entity.EntityType == EntityType.Creature
                    && beam.AddLifeBlockCast(targetCreatureController.Creature))
                {
                    itemController.RemoveInstance();
                }
            }
        }

        public override void Update()
        {
            base.Update();
            if (playerController && playerController.IsOwner)
            {
                // The beam is ticked only for the owning player.
                beam.Update();
            }
        }
    }
}
