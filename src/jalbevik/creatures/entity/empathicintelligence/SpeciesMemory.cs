/*
 * Keeps one process-wide Memory per species, keyed by the calling creature's EmpathicHash, so
 * every creature of a species reads and writes the same records about other entities. Records are
 * created on the first write. Serialize writes a count followed by key and Memory pairs.
 * Deserialize merges these into whatever is already loaded, so Reset is needed to start from
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace jalbevik.creatures.entity.empathicintelligence
{
	//Static singleton for holding creature memories
	public class SpeciesMemory
	{
		private static Dictionary<string,Memory> speciesMemory = new Dictionary<string,Memory>();

		public static bool DoesRecordOfSpeciesExist(string hash)
		{
			if(hash == null)
				return false;
			
			return speciesMemory.ContainsKey(hash);
		}

		public static void AddSpeciesMemory(IEntity caller,IEntity refrenceTo,InteractionType type, float interactionWeight)
		{
			if(caller.EmpathicHash == null)
				return;
			
			if(!DoesRecordOfSpeciesExist(caller.EmpathicHash))
			{
				speciesMemory.Add(caller.EmpathicHash,new Memory());
			}
			
			// The outer key is the caller's species; the inner Memory keys by the hash of
			// refrenceTo.
			speciesMemory[caller.EmpathicHash].RecordInteraction(refrenceTo,type,interactionWeight);
		}

		public static EntityKnowledge GetSpeciesMemory(IEntity caller,IEntity refrenceTo)
		{
			if(DoesRecordOfSpeciesExist(caller.EmpathicHash))
			{
				return speciesMemory[caller.EmpathicHash].GetEntityKnowledgeOfEntity(refrenceTo);
			}
			return null;
		}

		public static void AddTimeSpentNear(IEntity caller, IEntity refrenceTo, float time)
		{
			if(caller.EmpathicHash == null)
				return;
			
			if(!DoesRecordOfSpeciesExist(caller.EmpathicHash))
			{
				speciesMemory.Add(caller.EmpathicHash,new Memory());
			}
			
			speciesMemory[caller.EmpathicHash].RecordTimeSpentNear(refrenceTo,time);
		}

		public static void DecayMemories()
		{
			var keys = new List<string>(speciesMemory.Keys);
			foreach(string key in keys)
			{
				// The key comes from the copied list, so this only guards against a removal
				// between the copy and the lookup.
				if(DoesRecordOfSpeciesExist(key))//safetyCheck just incase a memory disappears
				{
					speciesMemory[key].DecayMemories();
				}
			}
		}

		public static void Serialize(BinaryWriter writer)
		{
			writer.Write(speciesMemory.Count);//size

			foreach(KeyValuePair<string,Memory> kvp in speciesMemory)
			{
				writer.Write(kvp.Key);//key
				kvp.Value.Serialize(writer);//value
			}
		}

		public static void Deserialize(BinaryReader reader)
		{
			int memorySize = reader.ReadInt32();
			
			for(int i = 0; i < memorySize;i++)
			{
				string memoryName = reader.ReadString();
				// A species already present with the same name is overwritten; all other species
				// stay.
				speciesMemory[memoryName] = Memory.ReadData(reader);
			}
		}

		public static void Reset()
		{
			// Drops all species memory; the own memory in each EmpathicIntelligence is not
			// touched.
			speciesMemory = new Dictionary<string,Memory>();
		}
	}
}
