/*
 * Holds a creature still by easing its move input toward zero and clearing walk and sprint on
 * every tick; it never finishes by itself.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Idle")]
	[TaskCategory("CHKN/Movement")]
	public class Idle : Action
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;
		private float speed = 10;

		public override void OnStart()
		{
			base.OnStart();
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{
			//compute time
			float compTime = speed * Time.deltaTime;

			controller.Command.moveInput = Vector3.MoveTowards(controller.Command.moveInput, Vector3.zero, compTime);
			controller.Command.walk = controller.Command.sprint = false;

			return TaskStatus.Running;
		}
	}
}
