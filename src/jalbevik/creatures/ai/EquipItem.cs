/*
 * Makes the creature pick up the item held in the shared entity by calling the item's Interact
 * with the controller, then sends a creatureRetrievedBall analytics event and succeeds on the same
 * tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskCategory("CHKN")]
	[TaskDescription("Equip Item")]
	public class EquipItem : Action
	{
		public SharedEntity itemEntity;
		public SharedCreatureController sharedController;
		private CreatureController controller;
		public SharedBool holdingItem;

		public override void OnStart()
		{
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{
			// The shared entity must be an ItemEntity; the cast throws otherwise.
			ItemEntity ie = (ItemEntity)itemEntity.Value;
			ie.Interact(controller);
			holdingItem.Value = true;

			// The counter is post-incremented, so the first event reports 0. worldPosition is sent
			// as an x:y:z string.
			Analytics.Track("creatureRetrievedBall", new System.Collections.Generic.Dictionary<string, object>() { 
				{"actionCount", Analytics.ballRetrievedCount++ }, 
				{"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)}, 
				{"gameMode", App.GameplayTypeInt }, 
				{"steamID", Analytics.steamID }, 
				{"worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z }, 
			});

			return TaskStatus.Success;
		}
	}
}
