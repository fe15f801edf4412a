/*
 * Drops the creature's current target and its AI threat in one chained assignment, setting both to
 * null, and always succeeds; Flee does the same clearing when stress falls below 0.5.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskCategory("CHKN")]
	[TaskDescription("Clear target variable")]
	public class ClearTarget : Action
	{
		public SharedEntity targetEntity;
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public override void OnStart()
		{
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{
			controller.ai.ThreatEntity = targetEntity.Value = null;

			return TaskStatus.Success;
		}
	}
}
