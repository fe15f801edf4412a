/*
 * Loads the shared game data asset from Resources and builds id-keyed dictionaries over its
 * entity, placement and breakable arrays. It then pre-creates an object pool for every breakable
 * prefab. The three serializable classes are the records those arrays hold. The Get methods read
 * only the dictionaries, so Load must have run before any of them is used.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using jalbevik.creatures;
using jalbevik.creatures.items;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures
{
	#region JSON Deserialization Classes
	[Serializable]
	public class EntityData
	{
		/// <summary>
		/// Each member has an explicit number, so stored values keep their meaning even if members
		/// are reordered.
		/// </summary>
		public enum Type
		{
			Creature = 0,
			Structure = 1,
			Breakable = 2,
			Item = 3,
			Egg = 4,
		}

		public string name;
		public int id;
		public string resourceFile;
		public Type SpawnType;
		public int breakableObjectId;
		public int itemId;
		public int maxAmountToSpawn = 1;
	}

	[Serializable]
	public class EntityPlacementData
	{
		public string name;
		public int itemId;

		public int[] entityDataId;
		public float slopeLimit;
		public int[] acceptableTerrainTextures;
		public int acceptableLayer;
	}

	[Serializable]
	public class BreakableEntityData
	{
		public string name;
		public int id;
		public string[] prefabNames;
		public int[] itemId;
		public int maxDrops;
		public float hitPoints;
	}
	#endregion

	public class GameData : ScriptableObject 
	{
		public ItemManager ItemManager;
		public LifeblockFactory LifeBlockFactory;

		public EntityData[] entities;
		public EntityPlacementData[] itemLogicPlacementData;
		public BreakableEntityData[] breakableObjects;

		Dictionary <int, EntityData> entitiesLookup;
		Dictionary <int, EntityPlacementData> itemLogicPlacementDataLookup;
		Dictionary <int, BreakableEntityData> breakableObjectsLookup;

		public static GameData Load()
		{
			// Resources.Load returns null for a missing asset, and in that case the next line
			// throws.
			GameData data = Resources.Load("Data/GameData") as GameData;

			data.ItemManager = new ItemManager();
			data.LifeBlockFactory = new LifeblockFactory ();

			// Create a dictionary for fast entity lookups
			data.entitiesLookup = new Dictionary<int, EntityData>();
			for(int i = 0; i < data.entities.Length; i++)
			{
				EntityData entity = data.entities[i];
				// Dictionary.Add throws on a repeated key, so ids must be unique within each
				// array. The same holds for the item ids and breakable ids below.
				data.entitiesLookup.Add(entity.id, entity);
			}

			data.itemLogicPlacementDataLookup = new Dictionary<int, EntityPlacementData>();
			for(int i = 0; i < data.itemLogicPlacementData.Length; i++)
			{
				EntityPlacementData itemLogic = data.itemLogicPlacementData[i];
				// Keyed by itemId, so a lookup goes from an item to its placement rules.
				data.itemLogicPlacementDataLookup.Add(itemLogic.itemId, itemLogic);
			}

			data.breakableObjectsLookup = new Dictionary<int, BreakableEntityData>();
			for (int i = 0; i < data.breakableObjects.Length; i++)
			{
				BreakableEntityData breakable = data.breakableObjects[i];
				data.breakableObjectsLookup.Add(breakable.id, breakable);
			}

			// Create pools of breakable items.
			foreach (var breakable in data.breakableObjects)
			{
				for (var i = 0; i < breakable.prefabNames.Length; i++)
				{
					string fileName = breakable.prefabNames [i];

					var prefab = Resources.Load<GameObject>("Prefabs/" + fileName);

					// Each prefab gets a pool of 1000 objects, keyed by its file name.
					App.Pool.CreatePoolFromPrefab (fileName, prefab, 1000);
				}
			}

			return data;
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for an unknown id rather than returning null.
		/// The same holds for the two methods below.
		/// </summary>
		public EntityData GetEntityData(int id)
		{
			return this.entitiesLookup[id];
		}

		public EntityPlacementData GetEntityPlacementDataForItemId(int itemId)
		{
			return this.itemLogicPlacementDataLookup[itemId];
		}

		public BreakableEntityData GetBreakableEntityData(int id)
		{
			return this.breakableObjectsLookup[id];
		}
	}
}
