/*
 * Adds the shared value, 50 by default, to the creature's happiness over time once per run and
 * succeeds at once; negative values lower it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskCategory("CHKN/Empathic")]
	[TaskDescription("Modify Happiness")]
	public class ModifyHappiness : Action 
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public SharedFloat value = 50;

		public override void OnStart ()
		{
			base.OnStart ();
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate ()
		{
			controller.ai.happinessOverTime += value.Value;
			return TaskStatus.Success;
		}
	}
}
