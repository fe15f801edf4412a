/*
 * Keeps a creature's mouths testing their reach against the shared target on every tick, and bites
 * once a mouth is close enough. OnStart points the look transform at the target and, for creature
 * targets, caches their block list. OnUpdate fails once the target is gone and otherwise calls
 * SearchForTarget. SearchForTarget picks the creature test or the generic reach test for each
 * mouth and passes each mouth in range to BiteTarget. BiteTarget handles feeding (energy, justAte,
 * analytics, fruit use) and then scales the bite damage from mouth, body and experience values.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.ai
{
	[TaskCategory("CHKN")]
	[TaskDescription("Check if target is within attack range.  Task is running until target is bite or null. On bite return success, if target is null return failure.")]
	public class BiteIfInRange : Action
	{
		/// <summary>
		/// Shared with other tasks. BiteTarget sets it to null after eating available fruit, which
		/// makes the next OnUpdate return Failure.
		/// </summary>
		public SharedEntity targetEntity;
		public SharedCreatureController sharedController;
		private CreatureController controller;
		/// <summary>
		/// Set true whenever food or available fruit is eaten; nothing here sets it back to false.
		/// </summary>
		public SharedBool justAte;

		CreatureController targetCreatureController = null;
		/// <summary>
		/// Filled only for creature targets in OnStart. CheckForCreature re-sorts it in place so
		/// the block nearest the biting mouth comes first.
		/// </summary>
		public List<LifeBlock> targetBlocks;

		/// <summary>
		/// Base reach in world units, added to every range test below.
		/// </summary>
		private float distancePadding = 1;

		public override void OnStart()
		{
			base.OnStart();
			controller = sharedController.Value;

			if(!ObjectUtility.IsNullOrDestroyed(targetEntity.Value))
			{
				// Creature targets are looked at through their root block's body, other entities
				// through their own transform.
				if(targetEntity.Value.EntityType == EntityType.Creature)
				{
					targetCreatureController = (CreatureController)targetEntity.Value;
					controller.lookTransform = targetCreatureController.Creature.rootBlock.bodyTransform;

					targetBlocks = targetCreatureController.Creature.blocks;
				}
				else
				{
					controller.lookTransform = targetEntity.Value.transform;
				}
			}
		}

		public override TaskStatus OnUpdate()
		{
			//has target been destroied or eaten?
			if(ObjectUtility.IsNullOrDestroyed(targetEntity.Value))
				return TaskStatus.Failure;

			// Success needs a bite on this tick; otherwise the task keeps running until the target
			// disappears.
			if(SearchForTarget())
				return TaskStatus.Success;

			return TaskStatus.Running;
		}

		bool SearchForTarget()
		{
			bool canAttack = false;
			bool bitten = false;

			for(int i = 0; i < controller.Creature.mouthBlocks.Count; i ++)
			{
				if(targetEntity.Value.EntityType == EntityType.Creature)
					canAttack = CheckForCreature(controller.Creature.mouthBlocks[i]);
				else
					canAttack = CheckForAnything(controller.Creature.mouthBlocks[i]);

				// After a bite the next mouth is skipped nine times in ten (Random.value above
				// 0.1), so a creature with several mouths seldom bites with all of them in one
				// tick. The value returned is true when any mouth bit on this tick.
				if(canAttack)
				{
					BiteTarget(controller.Creature.mouthBlocks[i]);
					bitten = true;

					if(ObjectUtility.IsNullOrDestroyed(targetEntity.Value))
						break;

					if(Random.value > 0.1f && i + 1 < controller.Creature.mouthBlocks.Count)
						i++;
				}
			}

			return bitten;
		}

		bool CheckForCreature(LifeBlock attackingLifeblock)
		{
			float targetDistance = Vector3.Distance(attackingLifeblock.bodyTransform.position, targetEntity.Value.transform.position);

			// Coarse 10-unit gate on whole-entity distance, checked before the per-block sort.
			if(targetDistance < 10f)
			{
				LifeBlock.SortLifeblocksByDistance(ref targetBlocks, attackingLifeblock.bodyTransform.position);;

				if(targetBlocks.Count == 0)
					return false;
				
				LifeBlock otherBlock = targetBlocks[0];
				//set look rotation to the offset
				controller.lookTransform = otherBlock.bodyTransform;

				// Reach is 1 plus each block's forward placement doubled and scaled by its own
				// creature's size factor. For example, multipliers 0.5 and 0.25 at size factor 1
				// give 1 + 1 + 0.5 = 2.5 units.
				float blockDistance = Vector3.Distance(attackingLifeblock.bodyTransform.position, otherBlock.bodyTransform.position);

				//get attackblock offset 
				float attackingOffsetApprox = (attackingLifeblock.Model.Data.PlacementForwardMultiplier * 2f) * Creature.SizeFactor(controller.Creature.Size);
				float targetOffsetApprox = (otherBlock.Model.Data.PlacementForwardMultiplier * 2f) * Creature.SizeFactor(targetCreatureController.Creature.Size);

				float combinedDistancePadding = distancePadding + attackingOffsetApprox + targetOffsetApprox;

				if(blockDistance < combinedDistancePadding)
					return true;
			}

			return false;
		}

		bool CheckForAnything(LifeBlock attackingLifeblock)
		{
			Vector3 targetPosition = targetEntity.Value.transform.position;
			Vector3 attackingLifeblockPosition = attackingLifeblock.bodyTransform.position;

			// Height and horizontal distance are tested separately against their own limits.
			float yDistance = Mathf.Abs(targetPosition.y - attackingLifeblockPosition.y);

			targetPosition.y = 0f;
			attackingLifeblockPosition.y = 0f;

			float blockDistance = Vector3.Distance(attackingLifeblockPosition, targetPosition);

			//find target entity exhents
			float targetEntityRadius = 0;
			float targetEntityHeight = 0;

			// Players use their CharacterController radius and height, and structures a fixed 2 by
			// 2; other types add nothing to the reach.
			if(targetEntity.Value.EntityType == EntityType.Player)
			{
				CharacterController characterController = ((PlayerController)targetEntity.Value).characterController;	
				targetEntityRadius = characterController.radius;
				targetEntityHeight = characterController.height;
			} 
			else if(targetEntity.Value.EntityType == EntityType.Structure)
			{
				targetEntityRadius = 2f;
				targetEntityHeight = 2f;
			}

			//get attackblock extents
			float attackOffesetRadius = (attackingLifeblock.Model.Data.PlacementForwardMultiplier * 2f) * Creature.SizeFactor(controller.Creature.Size);
			float attackOffesetHeight = (attackingLifeblock.Model.Data.PlacementForwardMultiplier * 2f) * Creature.SizeFactor(controller.Creature.Size);

			float combinedDistancePaddingRadius = distancePadding + attackOffesetRadius  + targetEntityRadius;
			float combinedDistancePaddingHeight = distancePadding + attackOffesetHeight  + targetEntityHeight;

			if(blockDistance < combinedDistancePaddingRadius && yDistance < combinedDistancePaddingHeight)
				return true;

			return false;
		}

		void BiteTarget(LifeBlock mouth)
		{

			// The feeding reaction runs before the liveness check, for any item that records the
			// entity that spawned it.
			ItemEntity ie = targetEntity.Value.gameObject.GetComponent<ItemEntity>();
			if(!ObjectUtility.IsNullOrDestroyed(ie) 
				&& !ObjectUtility.IsNullOrDestroyed(ie.spawningEntity))
			{
			    controller.ai.ReactToBeingFed(ie.spawningEntity, EmpathicIntelligence.FedWeight);               
			}

			//has target been destroied or eaten?
			if(ObjectUtility.IsNullOrDestroyed(targetEntity.Value) || !targetEntity.Value.gameObject.activeInHierarchy)
				return;


			//if targetEntity breakable and food
			//then reduce fruit availability on fruit interaction
			if(targetEntity.Value.EntityType == EntityType.Breakable)
			{
				BreakableEntityController breakable = (BreakableEntityController)targetEntity.Value;

				// Fruit on a food breakable only restores energy and sends a zero-damage bite,
				// then returns without dealing damage. Taking the fruit also clears the target,
				// which ends the chase.
				if(breakable.isFood)
				{
					FruitInteraction fruit = breakable.gameObject.GetComponentInChildren<FruitInteraction>();

					if(fruit.FruitAvailable)
					{
						fruit.NetworkFruitAvailable(false);

						controller.attributeSystem.Increase(AttributeSystem.AttributeType.Energy, 25f);
						justAte.Value = true;

						//this will account for damage taken by player
						controller.CreatureBite(targetEntity.Value, 0, mouth.Model.index);

						//clear target so the chasing stop.
						targetEntity.Value = null;
					}

					return;
				}
			}

			if(targetEntity.Value.EntityType == EntityType.Food)
			{
				controller.attributeSystem.Increase(AttributeSystem.AttributeType.Energy, 25f);
				justAte.Value = true;


				App.Onboarding.FoodDone();


				// The creature counts as tamed when the feeder's friend index is above the
				// accepted threshold. actionCount stays -1 unless a player spawned the food, and
				// the post-increment reports that player's previous feed count.
				bool tamedStatus = false;
				if(controller.empathicIntelligence.FriendIndex(ie.spawningEntity) > EmpathicIntelligence.AcceptedFriendIndex)
					tamedStatus = true;

				int actionCount = -1;
				if(!ObjectUtility.IsNullOrDestroyed(ie.spawningEntity) && ie.spawningEntity.gameObject.GetComponent<PlayerController>() != null)
				{
					actionCount = ie.spawningEntity.gameObject.GetComponent<PlayerController>().playerAnalytics.fedCreatureCount++;
				}

				Analytics.Track("creatureFed", new System.Collections.Generic.Dictionary<string, object>() { 
					{"itemID", ie.ItemDefinitionRef.id }, 
					{"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)}, 
					{"tamedStatus", tamedStatus }, 
					{"actionCount", actionCount }, 
					{"steamID", Analytics.steamID }, 
					{"gameMode", App.GameplayTypeInt }, 
				});
			}
			
			// number of points
			float mouthAttackPoints = mouth.Model.Data.AttackPoints;

			//account for multi mouths
			int mouthCount = controller.Creature.mouthBlocks.Count;
			// Example: mouth AttackPoints 10 with 2 mouths gives 10/2 + 1.5 = 6.5; 20 blocks add
			// 6.5*20*0.025 = 3.25; creature AttackPoints 40 adds 1, for a total of 10.75.
			if(mouthCount > 1)
				mouthAttackPoints = (mouthAttackPoints / mouthCount) + (mouthAttackPoints * 0.15f);

			//account for bite block count
			float blockCountPoints = mouthAttackPoints * controller.Creature.blocks.Count * 0.025f;

			//account for attack experiece
			float attackExperiencePoints = controller.Creature.AttackPoints * 0.025f;

			float totalBitePoints = mouthAttackPoints + blockCountPoints + attackExperiencePoints;

			// The damage is rolled between 70% and 100% of the total (7.525 to 10.75 in the
			// example above), then multiplied by the size factor.
			float bitePoints = Random.Range(totalBitePoints - (totalBitePoints * 0.3f), totalBitePoints) * Creature.SizeFactor(controller.Creature.Size);

			controller.CreatureBite(targetEntity.Value, bitePoints, mouth.Model.index);
		}
	}
}
