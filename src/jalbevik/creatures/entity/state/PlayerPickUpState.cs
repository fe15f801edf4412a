/*
 * Plays the pickup clip on arms layer 1 and returns to Default once it has played and the layer
 * transitions away. The animation event and exit do nothing extra, and no item logic is finished.
 */
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerPickUpState : PlayerController.PlayerState
	{
		public static int pickupState = Animator.StringToHash("Arms.Pickup");
		bool animationPlayed = false;

		public PlayerPickUpState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(pickupState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void AnimationInteractionEvent()
		{
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once the clip is reached, so the entry cross-fade is not taken for the end.
			animationPlayed |= pickupState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != pickupState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
