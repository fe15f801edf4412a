/*
 * Builds a crafting recipe from an item's JSON record. Each entry under recipe.elements becomes a
 * component that lists interchangeable item ids and a required amount, and the record also sets
 * the yield and the crafting structure needed.
 */
using System.Collections.Generic;

using UnityEngine;

using WyrmTale;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;

namespace jalbevik.creatures.items
{
	public class ItemRecipeDefinition
	{
		public List<ItemRecipeComponent> recipeComponents;
		public RequiredCraftingStructure requiredCraftingStructure;
		public int recipeYield;

		public ItemRecipeDefinition() {}

		public static ItemRecipeDefinition ParseRecord(JSON j)
		{
			ItemRecipeDefinition record = new ItemRecipeDefinition();
			record.recipeComponents = new List<ItemRecipeComponent>();

			JSON elements = j.ToJSON("recipe").ToJSON("elements");
			// Components are added in the order the dictionary returns its keys.
			foreach (string key in elements.ToDictionary().Keys)
			{
				JSON element = (JSON)elements[key];
				record.recipeComponents.Add(ItemRecipeComponent.ParseRecord(element));
			}

			// A missing, zero or negative yield becomes 1.
			if (j.ToInt("recipeYield") <= 0)
			{
				record.recipeYield = 1;
			}
			else
			{
				record.recipeYield = j.ToInt("recipeYield");
			}

			// An empty string means no structure is required; any other value is parsed into the
			// enum by name.
			if (j.ToString("requiredCraftingStructure") == string.Empty)
			{
				record.requiredCraftingStructure = ItemRecipeDefinition.RequiredCraftingStructure.None;
			}
			else
			{
				record.requiredCraftingStructure = j.ToString("requiredCraftingStructure").ToEnum<ItemRecipeDefinition.RequiredCraftingStructure>();
			}

			return record;
		}

		public class ItemRecipeComponent
		{
			/// <summary>
			/// Any one of these ids satisfies the component.
			/// </summary>
			public List<int>	validItemIds;
			public int			itemInstances;

			public ItemRecipeComponent() {}

			public static ItemRecipeComponent ParseRecord(JSON j)
			{
				ItemRecipeComponent recipe = new ItemRecipeComponent();
				recipe.validItemIds = new List<int>();

				JSON validItems = j.ToJSON("validItemIds").ToJSON("elements");
				foreach (string key in validItems.ToDictionary().Keys)
				{
					JSON element = (JSON)validItems[key];
					recipe.validItemIds.Add(element.ToInt("id"));
				}
				recipe.itemInstances = j.ToInt("amount");

				return recipe;
			}
		}

		public enum RequiredCraftingStructure {
			None,
			Workbench,
			Stove
		};
	}
}
