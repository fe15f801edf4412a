/*
 * Moves a creature to a fixed position taken from a shared variable, and succeeds once its
 * NavMeshPosition is horizontally within arriveDistance of that point. Each tick it sets the nav
 * agent's destination and chooses walk or sprint. It looks at the position itself rather than at a
 * transform. UpdateMoveInput from the base class then turns the agent's desired velocity into move
 * and rotation commands.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;


namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN/Movement")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}MoveTowardsIcon.png")]
    [TaskDescription("Move towards the position.  Return success when close to target and null when target is null.")]
    public class MoveTowards : NavMeshAgentMovement
    {
        [Tooltip("The position that the agent is moving towards")]
        public SharedVector3 targetPosition;
        [Tooltip("The agent has arrived when the square magnitude is less than this value")]
        public SharedFloat arriveDistance = 0.1f;

        public bool walkOnly;
        public bool allowSprinting;
        public float sprintDistance = 6f;
        public float walkDistance = 4f;

        public override TaskStatus OnUpdate()
        {
            if (controller.PlayerControlled) {
                return TaskStatus.Running;
            }

            // The destination goes to the agent this task cached from its own GameObject, while
            // the distances below are read from controller.navMeshAgent.
            navMeshAgent.destination = targetPosition.Value;
            controller.Command.walk = controller.Command.sprint = false;

            // Use the magnitude to determine if the object is close to the target.
            var pos = controller.NavMeshPosition.transform.position;
            pos.y = targetPosition.Value.y; // Don't take into account height
            if (Vector3.Distance(pos, targetPosition.Value) < arriveDistance.Value) {
                return TaskStatus.Success;
            }

            if (walkOnly) {
                controller.Command.walk = true;
            }
            else {
                // dot is the cosine between the creature's facing and the direction to the agent's
                // next path position. Sprinting needs it above 0.5, roughly within 60 degrees, so
                // the creature does not sprint while turning.
                Vector3 dir = (controller.navMeshAgent.nextPosition - transform.position).normalized;
                float dot = Vector3.Dot(transform.forward, dir);
                if (controller.navMeshAgent.remainingDistance < walkDistance)
                {
                    controller.Command.walk = true;
                }
                else if (allowSprinting && controller.navMeshAgent.remainingDistance > sprintDistance && dot > 0.5f)
                {
                    controller.Command.sprint = true;
                }
            }
            // Clearing lookTransform leaves lookPos as the only look target.
            controller.lookTransform = null;
            controller.Command.lookPos = targetPosition.Value;
            controller.Command.jump = false;

            UpdateMoveInput();
            // The agent is currently moving towards the target position
            return TaskStatus.Running;
        }

        /// <summary>
        /// Returns NavMeshPosition to the controller's origin, so an offset such as Pursue's mouth
        /// shift does not carry into later arrival checks.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            controller.NavMeshPosition.transform.localPosition = Vector3.zero;
        }

        public override void OnReset()
        {
            base.OnReset();
            arriveDistance = 0.1f;
        }
    }
}
