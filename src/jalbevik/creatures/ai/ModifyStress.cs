/*
 * Moves the creature's stress level toward a target value at a set rate per second and succeeds
 * once it is within 0.1 of that value.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskCategory("CHKN/Empathic")]
	[TaskDescription("Modify Stress")]
	public class ModifyStress : Action 
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public SharedFloat value = 0;
		public SharedFloat speed = 0.5f;

		public override void OnStart ()
		{
			base.OnStart ();
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate ()
		{
			controller.ai.StressLevel = Mathf.MoveTowards(controller.ai.StressLevel, value.Value, Time.deltaTime * speed.Value);

			// Inside the 0.1 window the level snaps to the exact target. For example, from 0.8
			// toward 0 at 0.5 per second it drops below 0.1 after about 1.4 seconds and is then
			// set to 0.
			if(controller.ai.StressLevel < value.Value + 0.1f && controller.ai.StressLevel > value.Value - 0.1f)
			{
				controller.ai.StressLevel = value.Value;
				return TaskStatus.Success;
			}
				
			return TaskStatus.Running;
		}
	}
}
