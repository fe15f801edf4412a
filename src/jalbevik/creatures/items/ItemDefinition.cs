/*
 * Holds one item type's settings as read from the items data, including its logic type, stack
 * limit, prefabs, icon, recipe, durability and damage values. ItemManager builds one per record,
 * and other code looks them up by id.
 */
using jalbevik.creatures.entity;

using UnityEngine;

namespace jalbevik.creatures.items
{
	public class ItemDefinition
	{
		public int id;
		public ItemLogicType logicType;
		public int stackLimit;
		/// <summary>
		/// Pool key for the model held in the character's hand; it is set from the constructor's
		/// characterPrefab argument.
		/// </summary>
		public string worldPrefab;
		public string fpsPrefab;
		public string itemName;
		public Sprite iconImage;
		public jalbevik.creatures.entity.EntityType entityType;
		public int attackRating;
		/// <summary>
		/// Already inverted on load, because ItemManager stores 1 minus the data value.
		/// </summary>
		public float curiosityRating;
		public bool active;
		public InventoryFilterType inventoryFilter;
		public ItemRecipeDefinition recipeDefinition;
		public bool degrades;
		/// <summary>
		/// Full durability; an InventoryItem resets to it after losing an instance to wear.
		/// </summary>
		public float durability;
		public float hungerRestored;
		// how much they hurt other entities
		public float damageDone;
		// how far away they can interact with fixed objects (trees, ground)
		public float range;

		// configured off resource items
		public ItemDefinition(
		    int itemId, 
		    ItemLogicType logicType,
		    int stackLimit,
		    string characterPrefab,
		    string fpsPrefab,
		    string itemName,
		    Sprite iconImage,
		    EntityType entityType,
		    int attackRating,
		    float curiosityRating,
		    bool active,
		    InventoryFilterType inventoryFilter,
		    ItemRecipeDefinition recipeDefinition,
		    float durability,
		    bool degrades,
		    float hungerRestored,
		    float damageDone) {

			this.id = itemId;
			this.logicType = logicType;
			this.stackLimit = stackLimit;
			this.worldPrefab = characterPrefab;
			this.fpsPrefab = fpsPrefab;
			this.itemName = itemName;
			this.iconImage = iconImage;
			this.entityType = entityType;
			this.attackRating = attackRating;
			this.curiosityRating = curiosityRating;
			this.active = active;
			this.inventoryFilter = inventoryFilter;
			this.recipeDefinition = recipeDefinition;
			this.durability = durability;
			this.degrades = degrades;
			this.hungerRestored = hungerRestored;
			this.damageDone = damageDone;
		}
	}
}
