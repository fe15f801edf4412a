/*
 * Steers the creature's nav mesh agent straight away from the target at a sprint while its stress
 * drains. Once stress drops below 0.5 the task clears the target and the threat and succeeds.
 * Player-controlled creatures keep the task running without being moved.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Flee the target.")]
	[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}FleeIcon.png")]
	[TaskCategory("CHKN/Movement")]
	public class Flee : NavMeshAgentMovement
	{
		[Tooltip("How far to predict the distance ahead of the target. Lower values indicate less distance should be predicated")]
		public SharedEntity targetEntity;
		[Tooltip("The distance to look ahead when fleeing")]
		public SharedFloat lookAheadDistance = 5f;

		private Vector3 targetPosition;

		public override TaskStatus OnUpdate()
		{
			if(controller.PlayerControlled)
				return TaskStatus.Running;

			//tired and relaxed
			if(controller.ai.StressLevel < 0.5f)
			{
				controller.ai.ThreatEntity = targetEntity.Value = null;
				return TaskStatus.Success;
			}

			// If the target is destroyed, the last known position stays in use, so the creature
			// keeps fleeing from where it was.
			if(!ObjectUtility.IsNullOrDestroyed(targetEntity.Value))
				targetPosition = targetEntity.Value.transform.position;
			
			controller.navMeshAgent.destination = FleePosition ();
			// Stress falls 0.5 per second, so from 1.0 it takes about one second to reach the 0.5
			// exit.
			controller.ai.StressLevel = Mathf.MoveTowards(controller.ai.StressLevel, 0f, Time.deltaTime * 0.5f);

			controller.lookTransform = null;
			// Looks straight ahead along the current facing rather than at the threat.
			controller.Command.lookPos = controller.transform.position + controller.transform.forward * 1000;
			controller.Command.walk = controller.Command.sprint = false;
			controller.Command.sprint = true;
			UpdateMoveInput();

			return TaskStatus.Running;
		}

		private Vector3 FleePosition ()
		{
			//adjust by speed
			float speedAdjust = controller.settings.sprintSpeed / 7f;
			if(speedAdjust < 1)
				speedAdjust = 1;


			return controller.transform.position + (controller.transform.position - targetPosition).normalized * lookAheadDistance.Value * speedAdjust;
		}

		public override void OnReset()
		{
			base.OnReset();
			targetEntity.Value = null;
		}

		// Draw a sphere at the destination
		public override void OnDrawGizmos()
		{
			Gizmos.DrawSphere(controller.navMeshAgent.destination, 1);
		}
	}
}
