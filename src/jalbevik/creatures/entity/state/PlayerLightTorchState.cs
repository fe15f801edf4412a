/*
 * Plays the torch-lighting clip on arms layer 1 with a slower 0.3 second blend. It runs the item's
 * first interaction on the animation event and returns to Default after the clip has played and
 * the layer transitions away.
 */
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerLightTorchState : PlayerController.PlayerState
	{
    public static int lightState = Animator.StringToHash("Arms.LightTorch");
    public static int torchIdle = Animator.StringToHash("RightArm.TorchIdle");
    bool animationPlayed = false;

    public PlayerLightTorchState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(lightState, 0.3f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			// Only if the lighting clip was actually reached does the right arm switch to the
			// torch-held idle and blend its layer in; an interrupted entry leaves the arm as it
			// was.
			if (animationPlayed)
			{
				controller.animator.CrossFade(torchIdle, 0.1f, PlayerController.RightArmLayer);
				controller.BlendLayer(PlayerController.RightArmLayer, 1, 100);
			}
			// Runs whether or not the clip was reached.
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
			animationPlayed |= lightState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != lightState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
