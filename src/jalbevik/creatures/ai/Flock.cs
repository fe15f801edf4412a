/*
 * Walks a creature toward a point that blends cohesion toward its friends' centre, separation from
 * each friend and alignment with their velocities, each scaled by a shared weight. It fails when
 * there are no friends or the path is invalid, and otherwise keeps running; player-controlled
 * creatures are not moved. FlockPosition projects CalculateDirection ahead by the look-ahead
 * distance, scaled by sprint speed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Flock")]
	[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}FlockIcon.png")]
	[TaskCategory("CHKN/Movement")]
	public class Flock : NavMeshAgentMovement
	{
		[Tooltip("The greater the alignmentWeight is the more likely it is that the agents will be facing the same direction")]
		public SharedFloat alignmentWeight = 1;
		[Tooltip("The greater the cohesionWeight is the more likely it is that the agents will be moving towards a common position")]
		public SharedFloat cohesionWeight = 1;
		[Tooltip("The greater the separationWeight is the more likely it is that the agents will be separated")]
		public SharedFloat separationWeight = 50;
		[Tooltip("The distance to look ahead")]
		public SharedFloat lookAheadDistance = 5f;

		public override TaskStatus OnUpdate()
		{
			//give up if not with any friends
			if(controller.ai.Friends.Count == 0)
				return TaskStatus.Failure;

			//do not auto flock if player controlled
			if(controller.PlayerControlled)
				return TaskStatus.Running;
			
			controller.Command.sprint = false;
			controller.Command.walk = true;
			controller.navMeshAgent.destination = FlockPosition();
			// Checked right after the destination is assigned; an invalid path ends the task.
			if(controller.navMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
				return TaskStatus.Failure;
			
			UpdateMoveInput();

			return TaskStatus.Running;
		}

		protected Vector3 CalculateDirection()
		{
			Vector3 center = Vector3.zero;
			Vector3 separationVector = Vector3.zero;
			Vector3 alignment = Vector3.zero;

			int friendCount = 0;

			foreach(IEntity other in controller.ai.Friends)
			{
				if(ObjectUtility.IsNullOrDestroyed(other))
					continue;
				
				if(other != this)
				{
					Vector3 distanceVector = controller.transform.position - other.transform.position;
					// Each friend pushes away by its offset divided by the squared distance, so
					// the push shrinks with distance: a friend 2 units away adds magnitude 0.5,
					// one 4 units away adds 0.25.
					separationVector += (distanceVector) / distanceVector.sqrMagnitude;
					alignment += other.Velocity;
				}
					
				friendCount++;
				center += other.transform.position;
			}

			if(friendCount > 0)
				center /= friendCount;
			else
				center = controller.transform.position;

			controller.Command.walk = controller.Command.sprint = false;

			//find speed
			float speed = alignment.magnitude / (controller.ai.Friends.Count);

			//match speed, switch gait is needed
			float speedDifference = (controller.settings.jogSpeed - speed);

			if(speedDifference < -4f)
				controller.Command.sprint = true;
			else if(speedDifference > 4f)
				controller.Command.walk = true;
			

			Vector3 centerOffset = center - controller.transform.position;

			// The direction is not normalized, so its length, and with it the destination
			// distance, grows with the weights and the spread of the flock.
			Vector3 direction = centerOffset * cohesionWeight.Value + separationVector * separationWeight.Value + alignment * alignmentWeight.Value;

			//strip y for animation lag
			direction.y = 0;

			return direction;
		}

		private Vector3 FlockPosition ()
		{
			//adjust by speed
			float speedAdjust = controller.settings.sprintSpeed / 7f;
			if(speedAdjust < 1)
				speedAdjust = 1;
			
			return transform.position + CalculateDirection() * lookAheadDistance.Value * speedAdjust;
		}

		public override void OnReset()
		{
			// Reset the public variables
			base.OnReset();
			alignmentWeight = 1;
			cohesionWeight = 1;
			separationWeight = 50;
		}
	}
}
