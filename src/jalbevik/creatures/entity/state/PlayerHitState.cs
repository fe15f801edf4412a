/*
 * Plays a hurt reaction on arms layer 1 with a hurt sound that follows the player. It returns to
 * Default after the clip has played and the layer transitions away.
 */
using UnityEngine;
using jalbevik.creatures.items;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerHitState : PlayerController.PlayerState
	{
		public static int hitState = Animator.StringToHash("Arms.Hit");
		bool animationPlayed = false;

		public PlayerHitState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;

			// At zero health the flinch clip is skipped, but the sound below still plays.
			if (controller.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health).CurrentValue > 0)
			{
				controller.animator.CrossFade(hitState, 0.1f, 1);
			}

			MasterAudio.PlaySound3DFollowTransformAndForget("PlayerHurt",controller.transform);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once layer 1 reaches the hit clip, so the finish test waits for it.
			animationPlayed |= hitState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != hitState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}

		/// <summary>
		/// Overridden empty, so a flinch while already in this state has no effect.
		/// </summary>
		public override void Flinch()
		{
		}
	}
}
