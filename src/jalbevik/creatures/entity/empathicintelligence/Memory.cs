/*
 * Maps an EmpathicHash string to the EntityKnowledge gathered about it, so all entities sharing a
 * hash share one record. A record is created on the first interaction or time near and decayed
 * along with the rest. The memory is written as a count followed by key and record pairs, and
 * ReadData reads them back in the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace jalbevik.creatures.entity.empathicintelligence
{
	public class Memory
	{
		private Dictionary<string,EntityKnowledge> memory;

		public Memory()
		{
			memory = new Dictionary<string, EntityKnowledge>();
		}

		public bool DoesMemoryOfEntityExist(string hash)
		{
			if(hash == null)
				return false;

			return memory.ContainsKey(hash);
		}

		//Interface methods for EI to store all memories past key interactions and time spent near an entity
		public void RecordInteraction(IEntity entity, InteractionType type, float interactionWeight)
		{
			if(ObjectUtility.IsNullOrDestroyed(entity))
				return;

			// Entities without a hash are not remembered.
			if(entity.EmpathicHash == null)
				return;

			if(!DoesMemoryOfEntityExist(entity.EmpathicHash))
			{
				memory.Add(entity.EmpathicHash,new EntityKnowledge());
			}

			memory[entity.EmpathicHash].RecordInteraction(type,interactionWeight);
		}

		public void RecordTimeSpentNear(IEntity entity, float time)
		{
			if(entity.EmpathicHash == null)
				return;

			if(!DoesMemoryOfEntityExist(entity.EmpathicHash))
			{
				memory.Add(entity.EmpathicHash,new EntityKnowledge());
			}

			memory[entity.EmpathicHash].RecordTimeSpentNear(time);
		}

		public void DecayMemories()
		{
			var keys = new List<string>(memory.Keys);
			foreach(string key in keys)
			{
				memory[key].Decay();
			}

		}

		/// <summary>
		/// Returns the stored record itself, or null if the hash is unknown.
		/// </summary>
		public EntityKnowledge GetEntityKnowledgeOfEntity(IEntity entity)
		{
			if(this.DoesMemoryOfEntityExist(entity.EmpathicHash))
			{
				return memory[entity.EmpathicHash];
			}
			return null;
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(memory.Count);//size

			foreach(KeyValuePair<string,EntityKnowledge> kvp in memory)
			{
				writer.Write(kvp.Key);//key
				kvp.Value.Serialize(writer);//value
			}
		}

		public static Memory ReadData(BinaryReader reader)
		{
			Memory memory = new Memory();
			int memorySize = reader.ReadInt32();

			for(int i = 0; i < memorySize;i++)
			{
				string memoryName = reader.ReadString();
				// Assigns through the indexer, so a repeated key keeps the last record instead of
				// throwing.
				memory.memory[memoryName] = EntityKnowledge.Deserialize(reader);
			}

			return memory;
		}
	}
}
