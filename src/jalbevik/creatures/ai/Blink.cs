/*
 * Makes the creature in the shared controller blink and succeeds at once, so one pass through the
 * node gives a single blink.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Creature blink eyes")]
	[TaskCategory("CHKN")]
	public class Blink : Action
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public override void OnStart()
		{
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{	
			controller.BlinkEyes();
			return TaskStatus.Success;
		}
	}
}
