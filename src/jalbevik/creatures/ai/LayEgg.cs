/*
 * Spawns one egg at the creature's position with no rotation, built from a copy of its root block model
 * (so the hatchling shares no blocks with its parent) and carrying its empathic hash, and succeeds on
 * the same tick, so each run lays exactly one egg.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Creature lay egg")]
	[TaskCategory("CHKN")]
	public class LayEgg : Action
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public override void OnStart()
		{
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{
			App.EntityFactory.InstantiateEgg(controller.transform.position, Quaternion.identity, LifeBlockModel.Deserialize(LifeBlockModel.Serialize(controller.Creature.rootBlock.Model)), controller.EmpathicHash, null);
			return TaskStatus.Success;
		}
	}
}
