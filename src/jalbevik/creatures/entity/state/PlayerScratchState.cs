/*
 * Plays the scratch clip on arms layer 1 and runs the equipped item's first interaction on the
 * animation event. It returns to Default after the clip has played and the layer transitions away,
 * and finishes the item logic on exit.
 */
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerScratchState : PlayerController.PlayerState
	{
		public static int scratchState = Animator.StringToHash("Arms.Scratch");
		bool animationPlayed = false;

		public PlayerScratchState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(scratchState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			controller.inventory.EquippedItem.ItemLogic.Interact1Action();
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once the clip is reached, so the finish test ignores the entry blend.
			animationPlayed |= scratchState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			// Finished means the clip was reached and layer 1 is now transitioning to something
			// else.
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != scratchState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
