/*
 * Food that is thrown at power 10 or eaten. Eating takes two steps: Interact2 marks the item busy
 * and switches to the Eat state. Later, Interact2Action adds the item's hungerRestored to the
 * player and consumes one instance.
 */
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
    public class FoodItemLogic : ThrowableItemLogic
    {
        public FoodItemLogic(EquippedItemController controller) : base(controller)
        {
            throwPower = 10f;
            InstructionalTextInteract1 = "Throw ";
            InstructionalTextInteract2 = "Eat ";
        }

        public override void Interact2()
        {
            // The press is ignored while the arm layer is mid-transition or the player is already
            // eating.
            if (playerController && !playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Eat)
            {
                itemController.itemInUse = true;
                playerController.SetActiveState(PlayerController.ControllerState.Eat);
            }
        }

        public override void Interact2Action()
        {
            // Actual logic handled in PlayerController on animation call back in OnAnimatorStateFinish() (look in PlayerController.cs for "Eat")
            if (App.GameplayMode == App.GameplayType.Adventure)
            {
                // Adventure mode restores energy; every other mode restores health by the same
                // amount.
                playerController.attributeSystem.Increase(AttributeSystem.AttributeType.Energy, itemController.currentItem.hungerRestored);
            }
            else
            {
                playerController.attributeSystem.Increase(AttributeSystem.AttributeType.Health, itemController.currentItem.hungerRestored);
            }
            
            itemController.RemoveInstance();
        }
    }
}
