/*
 * Base for the movement tasks. It caches the nav agent and resolves the creature controller when a
 * task starts, and its UpdateMoveInput converts the controller agent's desired velocity into the
 * controller's move, rotation and jump commands.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.ai
{
    public abstract class NavMeshAgentMovement : Action
    {
        protected UnityEngine.NavMeshAgent navMeshAgent;
        public SharedCreatureController sharedController;
        protected CreatureController controller;
        public bool braking;
        public float brakingDistance = 3;

        public override void OnAwake()
        {
            navMeshAgent = gameObject.GetComponent<UnityEngine.NavMeshAgent>();
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subclasses read controller in OnUpdate, so they depend on this running first.
            controller = sharedController.Value;
        }

        public override void OnEnd()
        {
        }

        public override void OnReset()
        {
        }
        
        /// <summary>
        /// moveInput keeps the horizontal magnitude of the desired velocity unless braking scales
        /// it down.
        /// </summary>
        protected void UpdateMoveInput()
        {
            Vector3 destinationDirection = controller.navMeshAgent.desiredVelocity;
            destinationDirection.y = 0;
            Quaternion destinationRotation;
            // Ensure we have a valid quaternion.
            if (destinationDirection == Vector3.zero) {
                destinationRotation = Quaternion.LookRotation(controller.transform.forward, Vector3.up);
            }
            else {
                destinationRotation = Quaternion.LookRotation(destinationDirection, Vector3.up);   
            }

            // The braking zone grows with speed above 4. With brakingDistance 3, speed 8 gives
            // factor 2 and a 6-unit zone; with 3 units left, the input becomes a unit direction
            // times 0.5.
            float speedFactor = controller.motor.MovementVelocity.magnitude / 4.0f;
            if (speedFactor < 1) {
                speedFactor = 1;
            }
            float actualBrakingDistance = brakingDistance * speedFactor;
            if (braking && controller.navMeshAgent.remainingDistance < actualBrakingDistance) {
                destinationDirection = destinationDirection.normalized * (controller.navMeshAgent.remainingDistance / actualBrakingDistance);
            }
            controller.Command.moveInput = destinationDirection;
            controller.Command.rotation = destinationRotation;
            controller.Command.jump = false;
        }
    }
}
