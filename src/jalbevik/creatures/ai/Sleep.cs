/*
 * Puts a tired creature to sleep and keeps it there until rested. While the creature is awake, the
 * task fails quickly so the tree moves on. Once rest falls below tiredAmount, the creature kneels,
 * rest switches from draining to recharging, energy decay halves, the eyes close, movement stops
 * and riders are dismounted; the task then returns Running and snores every four seconds. WakeUp
 * undoes those changes when rest passes 90%, when something collides with the creature, or when
 * the behavior completes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN")]
    [TaskDescription("Sleep")]
    public class Sleep : Action
    {
        public SharedCreatureController sharedController;
        private CreatureController controller;
        // fall asleep when below this value and wake up when its above 90%
        public float tiredAmount = 0.1f;

        // The old value when waking up
        private float oldHungerDecay;
        // Snore every 4 seconds while sleeping
        private float lastTimeSnored;

        public override void OnStart()
        {
            base.OnStart();
            controller = sharedController.Value;
            // Sleeping is cleared at the start, so each run begins awake.
            controller.Sleeping = false;
            // The collision handler is attached here and removed in OnEnd, so bumps wake the
            // creature only while this task runs.
            controller.OnControllerCollision += OnCollision;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            if (controller.Sleeping) {
                WakeUp();
            }
            controller.OnControllerCollision -= OnCollision;
        }

        /// <summary>
        /// This restores oldHungerDecay, so it relies on the fall-asleep step having saved that
        /// rate earlier in the run.
        /// </summary>
        private void WakeUp() {
            controller.Sleeping = false;
            // Get back up
            controller.SetKneeling(false);

            // Get rest amount back. It should already be sufficient though?
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, true);
            controller.attributeSystem.SetRecharge(AttributeSystem.AttributeType.Rest, false);
            // Get hungry again
            controller.attributeSystem.SetDecayPerSecond(AttributeSystem.AttributeType.Energy, oldHungerDecay);
            // Not asleep anymore
            controller.SetCreatureEmotion(Creature.CreatureAnimationState.NEUTRAL);
        }

        public override TaskStatus OnUpdate()
        {
            // Fall asleep from a random event (like collisions) but only wake
            // up when rested
            if (!controller.Sleeping) {
                // sleep is an event that will end quickly, so travel onto next path if not asleep. Return fail
                // so the event can possibly happen
                if (controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Rest) > tiredAmount ||
                    Time.time < lastTimeSnored + 16) {
                    // lastTimeSnored doubles as a cooldown: a creature that last snored at t=98
                    // cannot fall asleep again before t=114.
                    return TaskStatus.Failure;
                }
            }

            // wake up?
            if (controller.Sleeping && controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Rest) > 0.9f) {
                // Rest above 0.9 ends sleep, and the task succeeds.
                WakeUp();
                return TaskStatus.Success;
            }

            if (!controller.Sleeping && controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Rest) < tiredAmount) {
                // Time to sleep
                controller.Sleeping = true;
                // Kneel down
                controller.SetKneeling(true);
                // No longer tired
                controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, false);
                // Start resting
                controller.attributeSystem.SetRecharge(AttributeSystem.AttributeType.Rest, true);
                // Want to decrease hunger when sleeping, but want to come back when waking up
                oldHungerDecay = controller.attributeSystem.GetDecayPerSecond(AttributeSystem.AttributeType.Energy);
                // Energy decay halves while asleep, for example from 0.02 per second to 0.01, and
                // the saved rate returns on waking.
                controller.attributeSystem.SetDecayPerSecond(AttributeSystem.AttributeType.Energy, oldHungerDecay * 0.5f);
                // If sleeping, make sure the creature doesn't hop around
                controller.motor.inputJump = false;
                // It likes sleeping
                controller.SetCreatureEmotion(Creature.CreatureAnimationState.EYECLOSED);
                controller.Command.moveInput = Vector3.zero;
                controller.Command.jump = false;

                // Look down please
                var lookPos = controller.transform.position + Vector3.down * 1000 + Vector3.forward * 5;
                controller.Command.lookPos = lookPos;
                controller.AnimationFreq = 0;
                controller.lookTransform = null;
                // Any player riding one of the creature's blocks is dismounted before sleep.
                foreach (var block in controller.Creature.blocks) {
                    if (block.AttachedPlayer != null) {
                        block.AttachedPlayer.DismountCreature();
                    }
                }
            }

            // Snores at most every four seconds. The time is stored even when there is no mouth,
            // and it feeds the 16-second cooldown above.
            if (controller.Sleeping && Time.time > lastTimeSnored + 4) {
                lastTimeSnored = Time.time;
                var mouth = controller.Creature.GetRandomMouth();
                if (mouth != null) {
                    mouth.PlaySound(LifeBlock.CreatureSoundType.Sleeping);
                }
            }

            return TaskStatus.Running;
        }

        /// <summary>
        /// Called when the creature is pushed around
        /// </summary>
        private void OnCollision(IEntity otherEntity)
        {
            if (controller.Sleeping) {
                WakeUp();
            }
        }

        /// <summary>
        /// Wakes a still-sleeping creature when the tree finishes, so kneeling, recharging rest and
        /// halved decay do not persist.
        /// </summary>
        public override void OnBehaviorComplete() {
            if (controller != null && controller.Sleeping) {
                WakeUp();
            }
        }
    }
}
