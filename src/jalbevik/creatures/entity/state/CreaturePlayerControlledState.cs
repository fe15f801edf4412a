/*
 * Lets the player steer a creature only while its AI emotion is Neutral or Happy and its eyes are
 * open, and the AI keeps ticking every tenth frame. Each owner frame re-evaluates control and
 * switches the look transform off while the player actively moves. On exit, control is released
 * and the look transform is turned back on.
 */
using jalbevik.creatures.ai;
using jalbevik.creatures.lifeblock;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class CreaturePlayerControlledState : CreatureState
	{
		private bool controlledByPlayer;
		private Transform oldLookTransform;

		public CreaturePlayerControlledState(CreatureController controller) : base(controller) {}

		public override void OnEnter ()
		{
            // A Happy creature is set back to Neutral on entry.
            if(controller.ai.CurrentEmotion == CreatureAI.EmotionalState.Happy)
            {
                controller.ai.SetActiveState(CreatureAI.EmotionalState.Neutral);
            }
		}

		public override void OnExit() {
            SetPlayerControl(false);
            controller.useLookTransform = true;
        }

		/// <summary>
		/// Does nothing when the requested state already matches, so the flags are written only on
		/// a change; losing control also turns FPS mode off.
		/// </summary>
		void SetPlayerControl(bool active)
		{
			if (active == controlledByPlayer) {
				return;
			}

            controlledByPlayer = active;

            if (controlledByPlayer) {
                controller.PlayerControlled = true;
            } else {
                controller.PlayerControlled = false;
                controller.Command.FPSMode = false;
            }
		}

		public override void OwnerUpdate() 
		{
            base.OwnerUpdate();

            // Control is lost as soon as the emotion leaves Neutral or Happy or the eyes close,
            // and it returns automatically when both conditions hold again.
            SetPlayerControl((controller.ai.CurrentEmotion == CreatureAI.EmotionalState.Neutral ||
                controller.ai.CurrentEmotion == CreatureAI.EmotionalState.Happy) &&
                controller.Creature.animationState != Creature.CreatureAnimationState.EYECLOSED);

		    // Movement input above 0.1 in magnitude counts as active steering and stops the
		    // controller from using its look transform.
		    if (controlledByPlayer && controller.Command.moveInput.magnitude > 0.1f)
		    {
		        controller.useLookTransform = false;
		    }
		    else
		    {
		        controller.useLookTransform = true;
		    }

            // Owner
            if (Time.frameCount % 10 == 0) {
                controller.ai.Tick();
            }
		}
	}
}
