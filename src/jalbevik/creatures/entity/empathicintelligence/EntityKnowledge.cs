/*
 * Holds one record about an entity: a sum of weights per InteractionType and the total time spent
 * near it. It turns these into threat, like, fight and familiarity ratios. Memory keeps one record
 * per hash, and the + and / operators let EmpathicIntelligence blend two records. Serialize and
 * Deserialize must keep the same field order.
 */
using System.IO;
using UnityEngine;

namespace jalbevik.creatures.entity.empathicintelligence
{
	public class EntityKnowledge
	{
		/// <summary>
		/// Every InteractionType value cast to int must be below this, since it indexes memories
		/// and sets the size of the saved data.
		/// </summary>
		public static int TotalInteractionTypes = 9;
		private float[] memories = new float[TotalInteractionTypes];
		private float timeSpentNear = 0;

		public EntityKnowledge()
		{
		}

		public void RecordInteraction(InteractionType type, float weight)
		{
			memories[(int)type] += weight;
		}

		public void RecordTimeSpentNear(float time)
		{
			timeSpentNear += time;
		}

		public float GetMemory(InteractionType type)
		{
			return memories[(int)type];
		}

		public float GetTimeTogether()
		{
			return timeSpentNear;
		}

		public float TotalInteractions
		{
			get
			{
				float negative = NegativeInteractions();
				float positive = PositiveInteractions();

				return negative + positive;
			}
		}

		private float NegativeInteractions()
		{
			return GetMemory(InteractionType.HurtByEntity) + GetMemory(InteractionType.ScaredByEntity) + GetMemory(InteractionType.KilledByEntity);
		}

		private float PositiveInteractions()
		{
			return GetMemory(InteractionType.FedByEntity) + GetMemory(InteractionType.PetByEntity) + GetMemory(InteractionType.PlayedWithEntity) + GetMemory(InteractionType.AccompaniedPositiveInteraction);
		}

		public float ThreatPercentage()
		{
			float negatives = NegativeInteractions();
			float positives = PositiveInteractions();

			// Ranges from -1 (all positive) to 1 (all negative). For example, 50 negative and 10
			// positive give 40/60 ≈ 0.67, and no history gives 0/0, which is returned as 0.
			float threat = (negatives - positives) / (negatives + positives);
			if(float.IsNaN(threat))
				return 0;
			return threat;
		}

		public float FightsWonPercentage()
		{
			float wins = GetMemory(InteractionType.HurtOtherEntity) + GetMemory(InteractionType.KilledOtherEntity);
			float losses = GetMemory(InteractionType.HurtByEntity) + GetMemory(InteractionType.KilledByEntity);

			float totalFights = wins + losses;
			// Wins and losses of 30 and 10 give 0.5.
			float fightIndex = (wins - losses) / totalFights;
			if(float.IsNaN(fightIndex))
				return 0;
			return fightIndex;
		}

		public float LikePercentage()
		{
			// Like is the negated threat scaled by familiarity: threat 0.67 at weight 0.5 gives
			// -0.33, and the lerp treats weights above 1 as 1.
			float threat = ThreatPercentage();

			//we want to lerp the original threat so that the LikePercentage is more an extreme form of the
			//threat based on how much LP we know about the entitiy
			//so at the start, they are neutral friends with each other
			//the more interactions they are around, the more they feel towards each other
			float like = Mathf.Lerp(0,-1f*threat,InteractionWeight());
			if(float.IsNaN(like))
				return 0;
			return like;
		}

		//How much we know about the entity
		public float InteractionWeight()
		{
			// Averages two familiarity shares: 125 interaction weight and 75 seconds near give
			// (0.5 + 0.5) / 2 = 0.5. The value is not capped at 1 here.
			return ((TotalInteractions / EmpathicIntelligence.TotalInteractionWeight) + (timeSpentNear / EmpathicIntelligence.TimeSpentNearWeight)) / 2;
		}

		public float TimesKilled()
		{
			return GetMemory(InteractionType.KilledByEntity);
		}

		public void Decay()
		{
			for(int i = 0; i < TotalInteractionTypes;i++)
			{
				// Each sum drops by DecayRate per call and stops at 0. Time near is not decayed.
				memories[i] = Mathf.Max(0, memories[i] - EmpathicIntelligence.DecayRate);
			}
		}

		public void Serialize(BinaryWriter writer)
		{
			// Layout is the time near, then one float per type in index order, which is the order
			// Deserialize reads.
			writer.Write(timeSpentNear);
			for(int i = 0; i < TotalInteractionTypes; i++)
			{
				writer.Write(memories[i]);
			}
		}

		public static EntityKnowledge Deserialize(BinaryReader reader)
		{
			EntityKnowledge entityKnowledge = new EntityKnowledge();
			entityKnowledge.timeSpentNear = reader.ReadSingle();

			//slurp out the damn amount 
			for(int i = 0; i < TotalInteractionTypes; i++)
			{
				entityKnowledge.memories[i] = reader.ReadSingle();
			}

			return entityKnowledge;
		}

		public static EntityKnowledge operator /(EntityKnowledge e1, float denominator)
		{
			EntityKnowledge entityKnowledge = new EntityKnowledge();
			for(int i = 0; i < TotalInteractionTypes; i++)
			{
				// Only the per-type sums are divided; the new record's time near stays 0.
				entityKnowledge.memories[i] = e1.memories[i] / denominator;
			}
			return entityKnowledge;
		}

		public static EntityKnowledge operator +(EntityKnowledge e1, EntityKnowledge e2)
		{
			EntityKnowledge entityKnowledge = new EntityKnowledge();
			for(int i = 0; i < TotalInteractionTypes; i++)
			{
				entityKnowledge.memories[i] = e1.memories[i] + e2.memories[i];
			}
			return entityKnowledge;
		}
	}
}
