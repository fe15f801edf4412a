/*
 * Starts the death animation on the base layer and hands over to Dead once it is mostly done. It
 * switches to Dead at once when the player is mounted, fell, leaves the ground or is hit again.
 */
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerDyingState : PlayerController.PlayerState
	{
		public static int hitImpactFallBackDeathState = Animator.StringToHash("Base.Grounded.Die");

		public PlayerDyingState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Owner only. A mounted player is dismounted, and a fall or airborne death goes
			// straight to Dead. The message, motor stop, health-recharge stop and camera switch
			// still run after that request.
			if (controller.IsOwner)
			{
				if (controller.ControlledCreature != null)
        {
          controller.DismountCreature();
          controller.SetActiveState(PlayerController.ControllerState.Dead);
        }
        else if (controller.LastDamageFromFall || !controller.OnGround)
        {
				controller.SetActiveState(PlayerController.ControllerState.Dead);
        }
				App.UI.Messages.SendSystemMessage(controller.Name + " died");
				controller.motor.InputMoveVelocity = Vector3.zero;
				controller.motor.Reset(Vector3.zero);
				controller.attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, false);
				App.Cam.ToggleMode(false);
			}

			// Outside the owner check, so every copy of the player plays the fall.
			controller.animator.CrossFade(hitImpactFallBackDeathState, 0.05f, 0, 0);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void OwnerUpdate()
		{
			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Dead);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(0);

			// Counted as done past 75% of the clip on layer 0; a normalizedTime of 0.8 passes.
			if (hitImpactFallBackDeathState == stateInfo.fullPathHash && stateInfo.normalizedTime > 0.75f)
				return true;

			return false;
		}

		/// <summary>
		/// Leaving the ground cuts the animation short and goes to Dead.
		/// </summary>
		public override void Airbourne()
		{
			controller.SetActiveState(PlayerController.ControllerState.Dead);
		}

		public override void Land(float verticalSpeed)
		{
			LandedEffect();
		}

		public override void Flinch()
		{
			// A flinch while dying also skips the rest of the animation.
			controller.SetActiveState(PlayerController.ControllerState.Dead);
		}

		/// <summary>
		/// Overridden empty, so calling Die in this state does nothing.
		/// </summary>
		protected override void Die()
		{
		}
	}
}
