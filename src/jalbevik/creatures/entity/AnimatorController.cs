/*
 * Turns the animator's root motion into a velocity for the parent player's motor instead of moving
 * the transform directly, and forwards look-at IK and animation events to the PlayerController
 * found on a parent.
 */
using UnityEngine;

namespace jalbevik.creatures.entity
{
	public class AnimatorController : MonoBehaviour
	{
		private PlayerController controller;
		private Animator animator;

		private void Awake()
		{
			this.controller = base.GetComponentInParent<PlayerController>();
			this.animator = base.GetComponent<Animator>();
		}

		private void OnAnimatorMove()
		{
			if (!this.animator.enabled)
			{
				return;
			}
			// Runs only while grounded and with time running; a deltaTime of 0 would divide by
			// zero below.
			if (Time.deltaTime > 0f && this.animator.applyRootMotion && this.controller.motor.Grounded)
			{
				if (!this.controller.OverrideRotation && !App.Settings.FirstPersonModeActive)
				{
					this.controller.transform.rotation = this.animator.rootRotation;
				}
				// Example: 0.05 units of root motion over a 0.02 s frame gives 2.5 units/s; the
				// vertical part is taken from the motor so gravity and jumps are kept.
				Vector3 moveVelocity = this.animator.deltaPosition / Time.deltaTime;
				moveVelocity.y = this.controller.motor.MovementVelocity.y;
				float forwardVelocity = this.animator.GetFloat("ForwardVelocity");
				float lateralVelocity = this.animator.GetFloat("LateralVelocity");
				// Extra animator speeds are added in this object's local space, z forward and x
				// sideways, and then turned back into world space.
				if (forwardVelocity != 0f || lateralVelocity != 0f)
				{
					Vector3 localVelocity = base.transform.InverseTransformDirection(moveVelocity);
					localVelocity.z += forwardVelocity;
					localVelocity.x += lateralVelocity;
					moveVelocity = base.transform.TransformDirection(localVelocity);
				}
				this.controller.motor.InputMoveVelocity = moveVelocity;
			}
		}

		private void OnAnimatorIK(int layerIndex)
		{
			if (!this.controller.ikLook || !this.animator.enabled)
			{
				return;
			}
			this.animator.SetLookAtWeight(1f, 0.15f, 1f, 1f, 1f);
			Vector3 target = this.controller.Command.lookPos;
			this.animator.SetLookAtPosition(target);
		}

		public void InteractionEvent()
		{
			this.controller.AnimationInteractionEvent();
		}

		public void SoundEvent()
		{
			this.controller.AnimationSoundEvent();
		}
	}
}
