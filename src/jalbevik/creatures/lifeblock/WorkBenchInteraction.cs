/*
 * Opens the crafting inventory in workbench mode when a player uses a workbench lifeblock, and
 * closes it once that player walks away.
 */
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using System.Collections;
using UnityEngine;

namespace jalbevik.creatures.lifeblock
{
    public class WorkBenchInteraction : LifeBlockHelper, IInteraction
    {
        private Creature creature;

        public override void OnCreatureAttachment(Creature creature)
        {
            this.creature = creature;
        }

        public bool ValidInteraction()
        {
            // Valid only after OnCreatureAttachment has stored a creature.
            return creature != null;
        }

        public bool AutoInteraction
        {
            get
            {
                return false;
            }
        }

        public string InteractionText
        {
            get
            {
                return "Press E to use workbench";
            }
        }

        public void Interact(IInteractionController sender)
        {
            if (!ValidInteraction())
            {
                return;
            }
            // The crafting mode and the secondary text are set before the inventory is toggled.
            App.UI.Crafting.ActiveMode = ItemRecipeDefinition.RequiredCraftingStructure.Workbench;
            App.UI.Inventory.SecondaryText = "Workbench";
            App.UI.Inventory.ToggleInventory(PlayerInventory.InventorySecondary.Crafting);
            // The distance check runs on the game loop's coroutine runner, not on this component.
            App.GameLoop.StartCoroutine(this.CheckWorkBenchDistance(sender));
            App.Onboarding.SetWorkbenchInventory();
        }

        /// <summary>
        /// Runs each frame while the sender exists, the creature is set and the inventory is
        /// visible; a distance over 3 units, such as 3.5, dismisses the inventory, and the loop
        /// ends once the inventory is no longer visible.
        /// </summary>
        private IEnumerator CheckWorkBenchDistance(IInteractionController sender)
        {
            while (!ObjectUtility.IsNullOrDestroyed(sender) && creature != null && App.UI.Inventory.Visible)
            {
                if (Vector3.Distance(base.transform.position, sender.NetworkedObject.transform.position) > 3f)
                {
                    App.UI.Inventory.Dismiss(false);
                }
                yield return null;
            }
            yield break;
        }

        Transform IInteraction.transform
        {
            get
            {
                return base.transform;
            }
        }
    }
}
