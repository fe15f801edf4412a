/*
 * Holds the player in a slingshot draw. Entering starts the draw clip on arms layer 1 and sets the
 * SlingshotPulled animator flag. The state lasts until something clears that flag, then returns to
 * Default and finishes the item logic.
 */
using jalbevik.creatures.items;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerSlingshotDrawState : PlayerController.PlayerState
	{
		public static int DrawState = Animator.StringToHash("Arms.DrawSlingshot");
		public static int SlingshotPulled = Animator.StringToHash("SlingshotPulled");

		public PlayerSlingshotDrawState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			controller.animator.CrossFade(DrawState, 0.1f, 1);
			controller.animator.SetBool(SlingshotPulled, true);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			// The item's first interaction fires from the animation event.
			controller.inventory.EquippedItem.ItemLogic.Interact1Action();
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}

		bool CheckIfAnimationFinished()
		{
			// Ends on the flag alone, not on clip progress, so the draw lasts as long as the flag
			// stays set.
			if (!controller.animator.GetBool(SlingshotPulled))
				return true;

			return false;
		}
	}
}
