/*
 * Drives a creature toward a point five units in front of a target entity, and pushes that point
 * further along the target's last movement so the agent heads for where the target will be. Each
 * tick sets the agent's destination through Target(), then checks horizontal arrival against the
 * point Target() just stored. It then picks walk or sprint flags, aims the look at the target, and
 * hands steering to UpdateMoveInput from the base class. Player control suspends the task without
 * changing any command.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN/Movement")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}MoveTowardsIcon.png")]
    [TaskDescription("Approach the target.")]
    public class MoveIntoView : NavMeshAgentMovement
    {
        [Tooltip("The entity that the agent is pursuing")]
        public SharedEntity targetEntity;
        [Tooltip("The agent has arrived when the square magnitude is less than this value")]
        public SharedFloat arriveDistance = 3;
        [Tooltip("How far to predict the distance ahead of the target. Lower values indicate less distance should be predicated")]
        public SharedFloat targetDistPrediction = 5f;
        [Tooltip("Multiplier for predicting the look ahead distance")]
        public SharedFloat targetDistPredictionMult = 5f;
    public bool walkOnly;
    public bool allowSprinting;
    public float sprintDistance = 6f;
    public float walkDistance = 4f;

    private Vector3 targetPosition;
    private bool hasTargetPosition;

    public override void OnStart()
    {
        base.OnStart();
        hasTargetPosition = false;
    }

    public override TaskStatus OnUpdate()
    {
        // Return a task status of failure if the target is null
        if (ObjectUtility.IsNullOrDestroyed(targetEntity.Value)) {
            return TaskStatus.Failure;
        }

        // While a player steers, the task keeps Running and leaves the destination and commands
        // untouched, so the tree stays in this branch until control returns.
        if (controller.PlayerControlled) {
            return TaskStatus.Running;
        }

        // This must run before the arrival test, because Target() refreshes targetPosition and the
        // test reads it.
        controller.navMeshAgent.destination = Target();

        // Use the magnitude to determine if the object is close to the target.
        var pos = controller.transform.position;
        pos.y = targetPosition.y; // Don't take into account height
        // The comparison uses plain horizontal distance, not a squared magnitude, with both points
        // at the target point's height.
        if (Vector3.Distance(pos, targetPosition) < arriveDistance.Value) {
            return TaskStatus.Success;
        }

        // Both flags are cleared every tick so last tick's choice does not persist; if no branch
        // below matches, the creature moves with neither flag set.
        controller.Command.walk = controller.Command.sprint = false;
        // Creature targets always trigger sprinting, ahead of walkOnly and the distance
        // thresholds.
        if (targetEntity.Value.EntityType == EntityType.Creature)
        {
            controller.Command.sprint = true;
        }
        else if (walkOnly)
        {
            controller.Command.walk = true;
        }
        else if (controller.navMeshAgent.remainingDistance < walkDistance)
        {
            controller.Command.walk = true;
        }
        else if (allowSprinting && controller.navMeshAgent.remainingDistance > sprintDistance) {
            controller.Command.sprint = true;
        }

        controller.lookTransform = targetEntity.Value.transform;
        UpdateMoveInput();
        // The agent is currently moving towards the target
        return TaskStatus.Running;
    }

    /// <summary>
    /// The point five units ahead of the target is compared with last tick's point, and their
    /// difference times distPrediction is added as a lead. With the reset values of 20, distance 40
    /// and speed 1 give 1 &lt;= 2, so distPrediction is 20 and a 0.1 shift leads by 2 units. Speed
    /// 4 gives 40 / 4 * 20 = 200, a 20-unit lead.
    /// </summary>
    private Vector3 Target()
    {
        // Determine where to move the agent. This allows the predicted target position
        // to become more accurate the closer the agent gets to the target.
        Vector3 pointAheadOfTarget = targetEntity.Value.transform.position + targetEntity.Value.transform.forward * 5;
        float distance = (pointAheadOfTarget - controller.transform.position).magnitude;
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
        var past = hasTargetPosition ? targetPosition : pointAheadOfTarget;
        targetPosition = pointAheadOfTarget;
        hasTargetPosition = true;
        return targetPosition + (targetPosition - past) * distPrediction;
    }

    /// <summary>
    /// The reset values differ from the field initializers (3, 5, 5), and a tree reset restores
    /// these instead.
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
