/*
 * Plays the swing clip on arms layer 1 and runs the equipped item's second interaction, the
 * strike, on the animation event, with a woosh on the sound event. It returns to Default after the
 * clip has played and the layer transitions away, and finishes the item logic on exit.
 */
using jalbevik.creatures.items;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerSwingState : PlayerController.PlayerState
	{
		public static int swingState = Animator.StringToHash("Arms.Swing");
		bool animationPlayed = false;

		public PlayerSwingState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(swingState, 0.1f, 1);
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

		public override void AnimationSoundEvent()
		{
			MasterAudio.PlaySound3DAtTransformAndForget("Woosh", controller.transform);
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once the clip is reached, so the entry cross-fade is not taken for the end.
			animationPlayed |= swingState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != swingState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
