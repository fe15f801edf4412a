/*
 * Loads every item definition once, at construction, from a JSON text asset in Resources. It
 * builds an ItemDefinition with its recipe for each record and creates an object pool for each
 * world prefab that is not already pooled. The resulting table is keyed by item id, and
 * GetItemById and GetItemByName serve lookups afterwards. App.Pool must exist before the manager
 * is constructed.
 */
using System.Collections.Generic;

using UnityEngine;

using WyrmTale;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
	public class ItemManager
	{
		public static string ITEMS_PATH = "Data/items";
		public static JSON ItemsDictionary()
		{
			// Resources.Load takes the path without an extension, relative to a Resources folder.
			TextAsset rawtxt = (TextAsset) Resources.Load(ITEMS_PATH);

			if (rawtxt == null)
			{
				Debug.LogError("Could not load items data");
				return null;
			}

			JSON parse = new JSON();
			parse.serialized = rawtxt.text;

			string meta = parse.ToString("meta");

			// The top-level meta field must equal "items"; otherwise an error is logged and null
			// is returned.
			if (meta != "items")
			{
				Debug.LogError("Items data is not the right format: " + ITEMS_PATH);
				return null;
			}

			return parse.ToJSON("items");
		}

		public Dictionary<int, ItemDefinition> Items {
			get {
				return this.items;
			}
		}

		public const int ItemId_None = 0;
		Dictionary<int, ItemDefinition> items;

		public ItemManager()
		{
			CreateItems();
		}

		void AddItem(
		    int						itemId,
		    ItemLogicType			itemLogic,
		    int						stackLimit,
		    string					worldPrefab,
		    string					fpsPrefab,
		    string					itemName,
		    string					iconImage,
		    bool					degrades,
		    float					durability,
		    float					hungerRestored,
		    float					damageDone,
		    bool 					active,
		    InventoryFilterType		inventoryFilter,
		    ItemRecipeDefinition	recipeDefinition,
		    EntityType				entityType = EntityType.Item,
			int 					attackRating = 0,
		    float					curiosityRating = 1.0f)
		{
			// Loads the icon by path; a missing sprite gives a null icon rather than an error.
			Sprite icon = Resources.Load<Sprite>(iconImage);

			// A repeated id is logged, and then Dictionary.Add throws an ArgumentException, which
			// ends the load.
			if (items.ContainsKey(itemId))
			{
				Debug.LogError("Multiple items with same ID: " + itemId);
			}

			items.Add(itemId , new ItemDefinition(itemId, itemLogic, stackLimit, worldPrefab, fpsPrefab, itemName, icon, entityType, attackRating, curiosityRating, active, inventoryFilter, recipeDefinition, durability, degrades, hungerRestored, damageDone));
		}

		void CreateItems()
		{
			items = new Dictionary<int, ItemDefinition>();

			JSON allItems = ItemsDictionary();
			foreach (string item in allItems.fields.Keys)
			{
				JSON itemJson = allItems.ToJSON(item);

				int					itemId = itemJson.ToInt("itemId");
				ItemLogicType		itemLogicType = itemJson.ToString("itemLogicType").ToEnum<ItemLogicType>();
				int					stackLimit = itemJson.ToInt("stackLimit");
				string				characterPrefab = itemJson.ToString("characterPrefab");
				string				fpsPrefab = itemJson.ToString("fpsPrefab");
				string				itemName = itemJson.ToString("name");
				string				iconImage = itemJson.ToString("icon");
				EntityType			itemEntityType = itemJson.ToString("itemEntityType").ToEnum<EntityType>();
				int					attackRating = itemJson.ToInt("attackRating");
				// Example: a data value of 0.25 is stored as 0.75.
				float				curiosityRating = 1.0f - itemJson.ToFloat("curiosityRating");
				float				durability = itemJson.ToFloat("durability");
				bool				degrades = itemJson.ToBoolean("degrades");
				bool				active = itemJson.ToBoolean("active");
				float				hungerRestored = itemJson.ToFloat("hungerRestored");
				float				damageDone = itemJson.ToFloat("damageDone");

				InventoryFilterType	inventoryFilter = itemJson.ToString("inventoryFilter").ToEnum<InventoryFilterType>();

				// Every record gets a recipe object, even items that cannot be crafted.
				ItemRecipeDefinition	recipeDefinition = ItemRecipeDefinition.ParseRecord(itemJson);

				AddItem(
					itemId,
					itemLogicType,
					stackLimit,
					characterPrefab,
					fpsPrefab,
					itemName,
					iconImage,
					degrades,
					durability,
					hungerRestored,
					damageDone,
					active,
					inventoryFilter,
					recipeDefinition,
					itemEntityType,
					attackRating,
					curiosityRating);

				// Items whose model is already pooled are skipped, so a prefab shared by several
				// items gets one pool.
				if (characterPrefab != null && !characterPrefab.Equals(string.Empty)
					&& !App.Pool.ContainsPool(characterPrefab))
				{

					GameObject prefab = Resources.Load<GameObject>(characterPrefab);
					if (prefab == null)
					{
						Debug.LogError("Null prefab for " + characterPrefab);
						// The item stays registered even when its prefab fails to load; only the
						// pool is skipped.
						continue;
					}

					App.Pool.CreatePoolFromPrefab(characterPrefab, prefab, 25);
				}
			}
		}

		public ItemDefinition GetItemByName(string name) {
			// Linear scan with an exact, case-sensitive match; if two items share a name,
			// whichever the dictionary yields first wins, and null means no match.
			foreach (ItemDefinition item in items.Values)
			{
				if (item.itemName.Equals(name))
				{
					return item;
				}
			}
			return null;
		}

		public ItemDefinition GetItemById(int id)
		{
			// Unknown ids return null, and so does ItemId_None unless the data defines an item
			// with id 0.
			if (items.ContainsKey(id))
			{
				return items[id];
			}
			else
			{
				return null;
			}
		}
	}

}
