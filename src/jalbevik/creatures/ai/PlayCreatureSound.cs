/*
 * Plays one sound from a random mouth of the creature and always succeeds. A rare fart and a
 * post-meal burp take precedence over the configured sound. Otherwise, when animating, the sound
 * follows the creature's empathy toward the entity it is looking at. didJustEat is cleared on
 * every path, so the burp chance applies only to the first call after eating.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskDescription("Plays a creature sound from a mouth")]
	[TaskCategory("CHKN")]
	public class PlayCreatureSound : Action {
		public SharedCreatureController sharedController;
		private CreatureController controller;
		public LifeBlock.CreatureSoundType soundType;
		
		public SharedBool didJustEat;
		// Some sounds won't look good when animating the lifeblock model (hostility, interest, etc.)
		public bool animateLifeblock = true;
		
		public override void OnStart()
		{
			controller = sharedController.Value;
		}
		
		public override TaskStatus OnUpdate()
		{
			var soundToUse = soundType;
			
			var mouth = controller.Creature.GetRandomMouth();
			if (mouth != null) {
				// Random.value lies in 0..1, so this fires about once in a thousand calls.
				if (Random.value > 0.999f) {
					mouth.PlaySound(LifeBlock.CreatureSoundType.Fart);
					return TaskStatus.Success;
				}
				else if (didJustEat.Value && Random.value > 0.6f) {
					mouth.PlaySound(LifeBlock.CreatureSoundType.Burp, true);
					mouth.Chew(LifeBlock.CreatureSoundType.None);
					didJustEat.Value = false;
					return TaskStatus.Success;
				}
				if (animateLifeblock) {
					if (controller.lookTransform != null) {
						var entity = Entity.GetEntity(controller.lookTransform.gameObject);
						if (!entity.IsNullOrDestroyed()) {
							// Only creatures, or entities whose type is the zero value, get a
							// mood-based sound; all others keep the configured one.
							if (entity.EntityType == EntityType.Creature || entity.EntityType == 0) {
								soundToUse = GetSoundBasedOffEmpathicIntelligence(entity, mouth);
							}
						}
					}
					mouth.PlaySound(soundToUse, true);
					// Stop chewing
					mouth.Chew(LifeBlock.CreatureSoundType.None);
				} else {
					mouth.PlaySound(soundToUse);
				}
			}
			didJustEat.Value = false;
			return TaskStatus.Success;
		}
		
		/// <summary>
		/// An index below HostileToFriendPettingIndex gives Hostility. An index at or above
		/// AcceptedFriendIndex gives Sniffing half the time when the mouth has that sound, and
		/// HappyIdle otherwise. Between the two, the configured soundType is kept.
		/// </summary>
		private LifeBlock.CreatureSoundType GetSoundBasedOffEmpathicIntelligence(IEntity e, LifeBlock mouth)
		{
			var empathyIndex = controller.empathicIntelligence.FriendIndex(e);
			if (empathyIndex < entity.empathicintelligence.EmpathicIntelligence.HostileToFriendPettingIndex)
			{
				return LifeBlock.CreatureSoundType.Hostility;
			}
			else if (empathyIndex >= entity.empathicintelligence.EmpathicIntelligence.AcceptedFriendIndex)
			{
				if (mouth.HasSound(LifeBlock.CreatureSoundType.Sniffing) && Random.value > 0.5f) {
					return LifeBlock.CreatureSoundType.Sniffing;
				}
				return LifeBlock.CreatureSoundType.HappyIdle;
			}
			return soundType;
		}
	}
}
