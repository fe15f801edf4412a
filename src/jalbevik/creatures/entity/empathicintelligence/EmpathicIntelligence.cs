/*
 * Gives each creature an opinion of other entities from two stores: its own Memory and the
 * SpeciesMemory shared by every creature with the same EmpathicHash. AddInteraction and
 * AddTimeSpentNear write to both stores, and GetEntityKnowledge reads both and blends them. The
 * Food, Threat, Friend and Fight indexes turn that blend, plus attack ratings, curiosity, speed
 * and distance, into scores. A coroutine started in the constructor decays the own memory every
 * DecayRefresh seconds until the controller is destroyed, and WriteData and LoadMemory move only
 * the own memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity.empathicintelligence
{
	public class EmpathicIntelligence
	{
		private Memory memory;
		private CreatureController controller;

		public static float PetWeight = 15;
		public static float FedWeight = 10;
		public static float PlayedWithWeight = 10;
		public static float HurtWeight = 50;
		public static float KilledWeight = 25;
		public static float AccompaniedPositiveInteractionPercentage = 0.75f;
		public static float NonFoodIndex = 0;
		public static float LowFoodIndex = 0.01f;
		public static float HighFoodIndex = 0.5f;
		public static float NonThreatIndex = 0;
		public static float PositiveThreatIndex = 0.35f;
		public static float ScaredOfThreatIndex = 0.5f;
		public static float FullThreatIndex = 1f;
		public static float NonFriendIndex = 0;
		public static float HostileToFriendPettingIndex = 0.15f;
		public static float AcceptedFriendIndex = 0.3f;

		/// <summary>
		/// These are the divisors in EntityKnowledge.InteractionWeight: a summed interaction weight
		/// of 250, or 150 seconds spent near, fills its half of the familiarity average.
		/// </summary>
		public static float TotalInteractionWeight = 250;
		public static float TimeSpentNearWeight = 150;

		public static float DecayRate = 1;
		public static float DecayRefresh = 300; //5 minutes

		public EmpathicIntelligence(CreatureController controller)
		{
			memory = new Memory();
			this.controller = controller;
			// The coroutine runs on the controller's MonoBehaviour, and the loop check ends it
			// once the controller is destroyed.
			controller.StartCoroutine(DecayMemories());
		}

		//Make memories on a timer.
		//They go away after every timeif needed.
		//human brains work like this as well. 
		private IEnumerator DecayMemories()
		{			
			while(!ObjectUtility.IsNullOrDestroyed(controller))
			{
				// The wait comes first, so the first decay happens DecayRefresh seconds after
				// creation, not at once.
				yield return new WaitForSeconds(DecayRefresh);
				//Decay
				memory.DecayMemories();
			}
		}

		public void AddInteraction(IEntity entity,InteractionType type, float interactionWeight)
		{
			memory.RecordInteraction(entity,type,interactionWeight);
			// The same event goes to the species store under this controller's hash, so every
			// creature of the species learns it.
			SpeciesMemory.AddSpeciesMemory(this.controller,entity,type,interactionWeight);
		}

		public EntityKnowledge GetEntityKnowledge(IEntity entity)
		{
			if(!ObjectUtility.IsNullOrDestroyed(entity))
			{
				EntityKnowledge myKnowledge = memory.GetEntityKnowledgeOfEntity(entity);
				EntityKnowledge speciesKnowledge = SpeciesMemory.GetSpeciesMemory(controller,entity);
				// The result is null only when neither store knows the entity. Knowledge from one
				// store alone is returned as the stored object itself, so changing it changes the
				// memory; the blend below is a new object.
				if(myKnowledge == null)
				{
					return speciesKnowledge;
				}
				else if(speciesKnowledge != null)
				{
					EntityKnowledge e = WeightKnowledge(myKnowledge,speciesKnowledge);
					return e;
				}
				else
				{
					return myKnowledge;
				}
			}
			return null;
		}

		public void AddTimeSpentNear(IEntity entity, float time)
		{
			memory.RecordTimeSpentNear(entity,time);
			SpeciesMemory.AddTimeSpentNear(this.controller,entity,time);
		}

		//We don't want a single experience to dominate their whole view of a thing
		//so weight MOST of the answer on the entire species familiarity and then very little 
		//towards the one-off interaction between these two entities. The problem with this is, if 10 chunk 1 cats 
		//kick my ass, then i don't want one chunk 2 cat to completely ignore me... and the truth is, if a creature SEES 
		//me fight a chunk 1 cat, my feelings about that landspeeder should take over, but not entirely. So we do it this way. 
		private static float MemoryWeight = 10.0f;
		/// <summary>
		/// With MemoryWeight 10 the blend is (10 × own + species) / 11, so own hurt 22 and species
		/// hurt 0 give 20.
		/// </summary>
		private static float MemoryWeightDenominator = MemoryWeight + 1.0f;
		private EntityKnowledge WeightKnowledge(EntityKnowledge myKnowledge, EntityKnowledge speciesKnowledge)
		{
			EntityKnowledge retEntityKnowledge = new EntityKnowledge();

			//You can can either do this totally backwards, adding repeatidly, like this loop: 
			//or just multiply each item by the weight and devide, like this: 
			//I am writing this comment so that future me doesn't screw this up thinking that one of these are wrong
			for(int i = 0; i < MemoryWeight;i++)
			{
				// Runs MemoryWeight times. The + and / operators combine only the per-type sums,
				// so the blended record's time near is 0.
				retEntityKnowledge += myKnowledge;
			}
			retEntityKnowledge += speciesKnowledge;
			retEntityKnowledge /= MemoryWeightDenominator;

			return retEntityKnowledge;
		}
		
		//How interested will these creatures be in this food?
		public float FoodIndex(IEntity entity)
		{
			if(ObjectUtility.IsNullOrDestroyed(entity))
				return NonFoodIndex;

			// Members of its own species are never food.
			if(entity.EmpathicHash.Equals(controller.EmpathicHash))
				return NonFoodIndex;

			float foodPower = 0;
			// Food scores 1 and breakables score 0.5. Any other entity scores by how much weaker
			// it is: own attack 100 against 40 gives 0.6, and a stronger entity goes negative.
			if(entity.EntityType == EntityType.Food)
			{
				foodPower = 1;
			}
			else if(entity.EntityType == EntityType.Breakable)
			{
				foodPower = 0.5f;
			}
			else
			{
				//just use the FP calc
				float calcValue = (float)(controller.AttackRating - entity.AttackRating) / controller.AttackRating;
				EntityKnowledge eKnowledge = GetEntityKnowledge(entity);
				if(eKnowledge != null)
				{
					// An entity it fears past ScaredOfThreatIndex, or already likes past
					// AcceptedFriendIndex, is never prey, whatever the power gap.
					if(eKnowledge.ThreatPercentage() > ScaredOfThreatIndex || eKnowledge.LikePercentage() > AcceptedFriendIndex)
					{
						return NonFoodIndex;
					}
				}
				// The score is then scaled by the entity's curiosity rating. It is moved between
				// 1/1.3 and 1.3 times by the entity's speed as a share of player sprint speed, and
				// the lerp clamps at full sprint.
				foodPower = calcValue;
			}

			//weight based on curiosity rating
			foodPower *= entity.CuriosityRating;

			//lerp between calmer and more hyper
			foodPower = Mathf.Lerp(foodPower/1.3f,foodPower*1.3f,entity.Velocity.magnitude/PlayerController.PlayerSprintSpeed);

			//distance
			float distance = Vector3.Distance(controller.transform.position,entity.transform.position);
			// The factor is 1 at distance 0, 0 at the edge of awareness and negative past it, so
			// at distance 10 with awareness 20 the score is halved.
			float d = 1.0f - distance/controller.sensing.AwarenessDistance;
			foodPower *= d;

			//Safety check for NaN
			if(float.IsNaN(foodPower))
				foodPower = 0;

			return foodPower;
		}

		public float ThreatIndex(IEntity entity)
		{
			if(ObjectUtility.IsNullOrDestroyed(entity))
				return NonThreatIndex;

			//calib stuff
			float calcValue = (float)(entity.AttackRating - controller.AttackRating) / controller.AttackRating;
			// The power gap above mirrors the food gap: attack 150 against own 100 gives 0.5.
			// Same-species members are no threat to a solitary creature, and a fixed 0.7 to any
			// other social type.
			if(entity.EmpathicHash.Equals(controller.EmpathicHash))
			{
				//Are they a solitary creature? we can probably take these guys
				//if they are a collective creature, we can reuse the logic below and amplify their threat
				if(controller.Creature.SocialType == Creature.CollectiveSocialType.Solitary)
				{
					return NonThreatIndex;
				}

				//else treat them bad
				calcValue = 0.7f;
			}

			// Threat is then scaled by curiosity and widened by up to ±40% with the entity's speed
			// share of sprint speed. Finally it is cut by distance over twice the awareness range.
			float threat;
			//some context?
			EntityKnowledge eKnowledge = GetEntityKnowledge(entity);
			// The more familiar the entity is, the more the remembered threat replaces the power
			// guess (the lerp clamps the weight to 0..1). Weight 0.5, gap 0.5 and a remembered
			// threat of 0.9 give 0.7.
			if(eKnowledge != null)
			{
				//we have previous knowledge about this thing
				//lerp between what we KNOW and what we think based on the power level
				threat = Mathf.Lerp(calcValue,eKnowledge.ThreatPercentage(),eKnowledge.InteractionWeight());
			}
			else
			{
				threat = calcValue;
			}

			//weight based on curiosity rating
			threat *= entity.CuriosityRating;

			//threat velocity, faster thing == more scary
			float creepValue = threat * 0.4f;
			//lerp between calmer and more hyper
			threat = Mathf.Lerp(threat-creepValue,threat + creepValue,entity.Velocity.magnitude/PlayerController.PlayerSprintSpeed);

			//distance effects threat somewhat
			float distance = Vector3.Distance(controller.transform.position,entity.transform.position);
			// At distance 10 with awareness 20 this keeps 75% of the threat, where FoodIndex would
			// keep 50%.
			float d = 1.0f - distance/ (controller.sensing.AwarenessDistance*2);
			threat *= d;


			//Safety check for NaN
			if(float.IsNaN(threat))
				threat = NonThreatIndex;

			return threat;
		}

		public float FriendIndex(IEntity entity)
		{
			if(ObjectUtility.IsNullOrDestroyed(entity))
				return NonFriendIndex;

			float friendPower = NonFriendIndex;
			// A solitary creature scores its own species 1. Every other entity gets the remembered
			// like, from -1 to 1, or 0 if it is unknown.
			if(controller.Creature.SocialType == Creature.CollectiveSocialType.Solitary 
				&& entity.EmpathicHash.Equals(controller.EmpathicHash))
			{
				friendPower = 1;
			}
			else
			{
				EntityKnowledge eKnowledge = GetEntityKnowledge(entity);
				if(eKnowledge != null)
				{
					friendPower = eKnowledge.LikePercentage();
				}
			}

			//NaN protection
			if(float.IsNaN(friendPower))
				friendPower = NonFriendIndex;

			return friendPower;
		}

		public float FightIndex(IEntity entity)
		{
			if(ObjectUtility.IsNullOrDestroyed(entity))
				return 0;

			//no fighting friends
			if(FriendIndex(entity) > AcceptedFriendIndex
				&& !(controller.Creature.SocialType == Creature.CollectiveSocialType.Solitary
				&& entity.EmpathicHash.Equals(controller.EmpathicHash)))
				return 0;

			float fightIndex = 0;

			//solitary creatures is always ready to fight
			if(controller.Creature.SocialType == Creature.CollectiveSocialType.Solitary 
				&& entity.EmpathicHash.Equals(controller.EmpathicHash))
			{
				fightIndex = 1;
			}
			else
			{
				//for now, base it off of their winning ratio
				EntityKnowledge eKnowledge = GetEntityKnowledge(entity);
				if(eKnowledge != null)
				{
					// Ranges from -1 (always lost) to 1 (always won), and is 0 with no fight
					// history.
					fightIndex = eKnowledge.FightsWonPercentage();
				}
			}

			//NaN protection
			if(float.IsNaN(fightIndex))
				fightIndex = 0;

			return fightIndex;
		}

		public void WriteData(BinaryWriter writer)
		{
			memory.Serialize(writer);
		}

		/// <summary>
		/// Replaces the own memory wholesale, for example with one read by Memory.ReadData; species
		/// memory is left as it is.
		/// </summary>
		public void LoadMemory(Memory memory)
		{
			this.memory = memory;
		}
	}
}
