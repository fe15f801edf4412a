/*
 * While the creature is looking at something, checks whether that object is a creature or a player
 * and flashes an emotion chosen from the creature's friend index toward it. It always succeeds,
 * whether or not anything was flashed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Change eye and mouth emotion for a second")]
	[TaskCategory("CHKN")]
	public class FlashCreatureEmotion : Action
	{
		public SharedCreatureController sharedController;
		private CreatureController controller;

		public override void OnStart()
		{
			controller = sharedController.Value;
		}

		public override TaskStatus OnUpdate()
		{	
			//only during look
			if (controller.lookTransform != null)
			{
				//inspect look at object to see if it was a creature
				IEntity lte = Entity.GetEntity(controller.lookTransform.gameObject);
				if (!ObjectUtility.IsNullOrDestroyed(lte))
				{
					if (lte.EntityType == EntityType.Creature || lte.EntityType == EntityType.Player)
						controller.FlashEmotion(GetEmotionBasedOffEmpathicIntelligence(lte));
				}
			}


			return TaskStatus.Success;
		}

		private Creature.CreatureAnimationState GetEmotionBasedOffEmpathicIntelligence(IEntity e)
		{
			float friendIndex = controller.empathicIntelligence.FriendIndex(e);

			//hostile >>> ... rage ... >>> flee ... >>> hate ... >>> love ...
			//worse                                                        ...  better

			if (friendIndex < EmpathicIntelligence.HostileToFriendPettingIndex)
				return Creature.CreatureAnimationState.ANGRY; //hostile

			// Below the hostile-to-petting threshold the face flashes ANGRY; otherwise the
			// creature's current animation state is passed, so the flash repeats what it already
			// shows.
			return controller.Creature.animationState;
		}
	}
}
