/*
 * Plays the cast start clip on arms layer 1 at walking pace, then hands over to Cast once the clip
 * has played and the layer transitions away. The item logic is left running for Cast to finish.
 */
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerWarmupCastState : PlayerController.PlayerState
	{
		public static int warmupCastState = Animator.StringToHash("Arms.Cast.Start");
		bool animationPlayed = false;

		public PlayerWarmupCastState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(warmupCastState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			controller.movementSpeed = Controller.MovementSpeed.Walking;
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			animationPlayed |= warmupCastState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Cast);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != warmupCastState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
