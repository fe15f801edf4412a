/*
 * Lets a player mount the creature that a saddle lifeblock is attached to: OnCreatureAttachment
 * stores that creature's controller, and Interact mounts the sender when the creature is awake and
 * not already player-controlled.
 */
using jalbevik.creatures.entity;
using UnityEngine;

namespace jalbevik.creatures.lifeblock
{
    public class SaddleInteraction : LifeBlockHelper, IInteraction
    {
        public CreatureController controller;

        public override void OnCreatureAttachment(Creature creature)
        {
            controller = (CreatureController)creature.controller;
        }

        public bool ValidInteraction()
        {
            // False before attachment, while a player controls the creature, or while it sleeps.
            return controller != null && controller.ActiveState != CreatureController.ControllerState.PlayerControlled && !controller.Sleeping;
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
                return "Press E to mount creature";
            }
        }

        public void Interact(IInteractionController sender)
        {
            if (!ValidInteraction())
            {
                return;
            }
            // The sender is cast to PlayerController; in edit mode nothing happens, otherwise this
            // object's LifeBlock is passed along with the controller.
            PlayerController playerController = (PlayerController)sender;
            if (playerController.editMode)
            {
                return;
            }
            playerController.MountCreature(controller, base.GetComponent<LifeBlock>());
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
