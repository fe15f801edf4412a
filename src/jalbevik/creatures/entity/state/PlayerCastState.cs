/*
 * Plays the cast end clip on arms layer 1 and runs the equipped item's second interaction when the
 * animation event fires. It returns to Default once the clip has played and layer 1 transitions
 * away, and finishes the item logic on exit.
 */
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerCastState : PlayerController.PlayerState
	{
		public static int castState = Animator.StringToHash("Arms.Cast.End");
		bool animationPlayed = false;

		public PlayerCastState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(castState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			controller.inventory.EquippedItem.ItemLogic.Interact2Action();
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
      // Set after the base update on every owner frame, so the player walks for the whole cast.
      controller.movementSpeed = Controller.MovementSpeed.Walking;
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			animationPlayed |= castState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != castState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
