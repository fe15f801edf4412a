/*
 * Chases a target entity by sending the nav agent to the target's position, pushed along the
 * target's last movement, and succeeds once the creature's NavMeshPosition is horizontally within
 * arriveDistance. Near the target, NavMeshPosition is shifted onto a mouth block, so arrival is
 * measured from the mouth rather than the body. That shift is refreshed at most every ten seconds
 * and cleared when the task ends, so other tasks see NavMeshPosition at the controller's origin.
 * Walk and sprint are chosen each tick, the look goes to the target position, and UpdateMoveInput
 * produces the steering commands.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using System.Collections.Generic;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
    [TaskDescription("Pursue the target.  Return success when close to target and null when target is null.")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}PursueIcon.png")]
    [TaskCategory("CHKN/Movement")]
    public class Pursue : NavMeshAgentMovement
    {
        [Tooltip("The entity that the agent is pursuing")]
        public SharedEntity targetEntity;
        [Tooltip("The agent has arrived when the square magnitude is less than this value")]
        public SharedFloat arriveDistance = 0.1f;

        [Tooltip("How far to predict the distance ahead of the target. Lower values indicate less distance should be predicated")]
        public SharedFloat targetDistPrediction = 5f;
        [Tooltip("Multiplier for predicting the look ahead distance")]
        public SharedFloat targetDistPredictionMult = 5f;
    public bool walkOnly;
    public bool allowSprinting;
    public float sprintDistance = 6f;
    public float walkDistance = 4f;

    private Vector3 targetPosition;
    private Vector3 mouthOffset;
    // If navmeshposition's localposition is set too many times, very bad performance
    private float transformChangedTime = -11;
    private bool hasTargetPosition;

        public override TaskStatus OnUpdate()
        {
        // Return a task status of failure if the target is null
            if (ObjectUtility.IsNullOrDestroyed(targetEntity.Value)) {
                return TaskStatus.Failure;
            }

            if (controller.PlayerControlled) {
                return TaskStatus.Running;
            }
            // After an offset is set, it is refreshed at most once per 10 seconds; while the
            // target is far away the time stays at -11, so the check reruns every tick.
            if (Time.time - transformChangedTime > 10) {
                RefreshTransformToUse();
            }

            navMeshAgent.destination = Target();
            controller.Command.walk = controller.Command.sprint = false;

            // Use the magnitude to determine if the object is close to the target.
            var pos = controller.NavMeshPosition.transform.position;
            pos.y = targetPosition.y; // Don't take into account height
            if (Vector3.Distance(pos, targetPosition) < arriveDistance.Value) {
                // On arrival the creature turns to face the target before the task succeeds.
                controller.FaceDirection(targetPosition - controller.transform.position, 0.3f);
                return TaskStatus.Success;
            }

            // Creature targets always sprint, ahead of walkOnly and the distance rules.
            if (targetEntity.Value.EntityType == EntityType.Creature)
            {
                controller.Command.sprint = true;
            }
            else if (walkOnly) {
                controller.Command.walk = true;
            }
            else
            {
                // Sprinting needs the next path position within about 41 degrees of facing (cosine
                // above 0.75), which is stricter than MoveTowards.
                Vector3 dir = (controller.navMeshAgent.nextPosition - transform.position).normalized;
                float dot = Vector3.Dot(transform.forward, dir);
                if (controller.navMeshAgent.remainingDistance < walkDistance)
                {
                    controller.Command.walk = true;
                }
                else if (allowSprinting && controller.navMeshAgent.remainingDistance > sprintDistance && dot > 0.75f)
                {
                    controller.Command.sprint = true;
                }
            }
            controller.lookTransform = null;
            controller.Command.lookPos = targetPosition;
            controller.Command.jump = false;

            UpdateMoveInput();
            // The agent is currently moving towards the target
            return TaskStatus.Running;
        }

        /// <summary>
        /// NavMeshPosition is supposed to be a more natural source of location/position then the
        /// model's transform. Correct NavMeshPosition to the creature's mouth block
        /// </summary>
        private void RefreshTransformToUse() {
            // An offset is applied only within 10 units and when the creature has at least one
            // mouth. The mouth list is copied before sorting, so the creature's own list keeps its
            // order.
            float distance = Vector3.Distance(targetEntity.Value.transform.position, controller.transform.position);
            if (distance < 10 && controller.Creature.mouthBlocks.Count > 0) {
                List<LifeBlock> blocks = new List<LifeBlock>(controller.Creature.mouthBlocks);
                LifeBlock.SortLifeblocksByDistance(ref blocks, targetEntity.Value.transform.position);
                float dist = 0;

                GameObject targetBlock = null;
                // blocks[0] is the first block after sorting by distance to the target; if its
                // model has a parent, the parent's lifeblock object is used instead.
                if (blocks[0].Model.parent != null) {
                    targetBlock = blocks[0].Model.parent.lifeBlock.gameObject;
                }
                else {
                    targetBlock = blocks[0].Model.lifeBlock.gameObject;
                }

                transformChangedTime = Time.time;
                // The block's world position, expressed in NavMeshPosition's parent space, is
                // assigned as its localPosition, and the timestamp starts the 10-second wait.
                controller.NavMeshPosition.transform.localPosition =
                    controller.NavMeshPosition.transform.parent.InverseTransformPoint(targetBlock.transform.position);
            }
            else {
                // When the target is far away or the creature has no mouth, the offset is cleared
                // and the time is reset so the next tick checks again.
                controller.NavMeshPosition.transform.localPosition = Vector3.zero;
                transformChangedTime = -11;
            }
        }

        /// <summary>
        /// Uses the same lead scheme as MoveIntoView, but measured to the target itself. With the
        /// reset values of 20, distance 8 and speed 2 give 2 &gt; 8 / 20, so distPrediction = 8 / 2
        /// * 20 = 80. A target that moved 0.05 since the last tick is then led by 4 units.
        /// </summary>
        private Vector3 Target()
        {
            float distance = Vector3.Distance(targetEntity.Value.transform.position,
                    controller.transform.position);
            float speed = controller.motor.MovementVelocity.magnitude;
            // Calculate if we should look ahead a specified amount of time or if we should assume the move time
            // is less than 1 second.
            // Arbitrary amount of time
            float distPrediction = 0;
            if (speed <= distance / targetDistPrediction.Value) {
                distPrediction = targetDistPrediction.Value;
            }
            else {
                distPrediction = distance / speed * targetDistPredictionMult.Value;
            }
            // The agent should move towards the target's predicted destination
            var past = hasTargetPosition ? targetPosition : targetEntity.Value.transform.position;
            hasTargetPosition = true;
            targetPosition = targetEntity.Value.transform.position;
            return targetPosition + (targetPosition - past) * distPrediction;

        }

        /// <summary>
        /// Clearing the offset here keeps the mouth shift from leaking into other tasks that read
        /// NavMeshPosition.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            hasTargetPosition = false;
            controller.NavMeshPosition.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// These reset values replace the field initializers (0.1, 5, 5) whenever the tree resets
        /// the task.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            arriveDistance = 0.1f;
            targetDistPrediction = 20;
            targetDistPredictionMult = 20;
        }
    }
}
