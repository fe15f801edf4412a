/*
 * Lists every active catalogue item as a locked slot, then either shows them all under category
 * buttons in Creative, or shows only what the attached inventory can craft at the current station
 * in Adventure. Slots are built once in Awake, and Attach links the inventory and applies the
 * mode. In Adventure, showing the grid, or an inventory change while it is visible, re-runs the
 * craftability pass: it hides, dims or enables slots, orders them, then applies the station's
 * category limit.
 */
using System;
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class CraftingGrid : InventoryGrid
	{
		/// <summary>
		/// A recipe matches when it needs no station or exactly this one; Stove or Workbench also
		/// narrows the visible categories.
		/// </summary>
		public ItemRecipeDefinition.RequiredCraftingStructure ActiveMode;
		
		public Text HeaderText;
		
		public Button LifeblockButton;
		public Button StructureButton;
		public Button ItemButton;
		public Button FoodButton;
		public Button PlantButton;
		public Button MiscButton;
		
		public GameObject InventoryFilter;
		
		protected void Awake()
		{
			// Must come before CreateItemSlots, because the base creates the slot dictionary that
			// AddInventorySlot fills.
			base.Awake();
			
			LifeblockButton.onClick.AddListener(LifeblockFilter);
			StructureButton.onClick.AddListener(StructureFilter);
			ItemButton.onClick.AddListener(ItemFilter);
			FoodButton.onClick.AddListener(FoodFilter);
			PlantButton.onClick.AddListener(PlantFilter);
			MiscButton.onClick.AddListener(MiscFilter);

			CreateItemSlots();
		}
		
		public override void Attach(Inventory inventory)
		{
			this.inventory = inventory;
			inventory.OnInventoryChanged += InventoryChanged;

			GameplayModeChanged();
		}
		
		/// <summary>
		/// Keys run 0, 1, 2 and so on over active items only, so a key is a catalogue position, not
		/// an inventory slot. Each slot shows its recipe yield and is locked, which
		/// InventorySlot.ButtonClicked treats as a catalogue entry.
		/// </summary>
		private void CreateItemSlots()
		{
			var index = 0;
			
			foreach (var itemDef in App.GameData.ItemManager.Items.Values)
			{
				if (!itemDef.active || itemDef.id == ItemManager.ItemId_None) // 0 is ignored, being the placeholder `None` item
				{
					continue;
				}

				var slot = AddInventorySlot(gridTransform, index);
				ConfigureInventorySlotItem(slot, itemDef);
				
				slot.Item.itemLocked = true;
				
				index++;
			}
		}
		
		/// <summary>
		/// Creative enables every slot as non-crafting, sorts by name and shows lifeblocks first;
		/// other modes only hide the filter bar and leave the slots to RefreshGrid.
		/// </summary>
		public void GameplayModeChanged()
		{
			// active only in creative
			if (App.GameplayMode == App.GameplayType.Creative)
			{
				HeaderText.text = "Toolbox";
				InventoryFilter.SetActive(true);
				
				CreativeItems();
			}
			else
			{
				InventoryFilter.SetActive(false);
			}
		}
		
		public override void OnShow()
		{
			RefreshGrid();
		}
		
		/// <summary>
		/// Replaces the base per-slot update, since these slots hold catalogue items; it
		/// re-evaluates the whole grid, and only while on screen, because OnShow refreshes anyway.
		/// </summary>
		protected override void InventoryChanged(InventoryItem item)
		{
			if (this.Visible)
			{
				RefreshGrid();
			}
		}
		
		private void RefreshGrid()
		{
			// active only in survival
			if (App.GameplayMode == App.GameplayType.Adventure)
			{
				CraftableItems();
			}
		}
		
		private void CreativeItems()
		{
			for (var i = 0; i < this.NumberOfSlots; i++)
			{
				var slot = GetInventorySlot(i);
				slot.Item.crafting = false;
				slot.EnableSlot();
			}
			
			SortAlphabetically();
			FilterItems(InventoryFilterType.Lifeblock);
		}

		/// <summary>
		/// Example: with two components, the first fully held and the second only partly, canCraft
		/// ends false and canSomeCraft true, so the slot is shown dimmed and unclickable. All
		/// ingredients held but a Workbench needed while ActiveMode is None lands in the same
		/// dimmed group.
		/// </summary>
		private void CraftableItems() 
		{
			var craftableSlots = new List<InventorySlot>(); // all ingredients available
			var partlyCraftableSlots = new List<InventorySlot>(); // some ingredients not available
			
			for (var i = 0; i < this.NumberOfSlots; i++)
			{
				var slot = GetInventorySlot(i);
				var itemDef = slot.Item.ItemDefinition();
				
				// With an empty component list canCraft would stay true, so skipping here keeps
				// recipe-less items out.
				if (!itemDef.active || itemDef.id == ItemManager.ItemId_None || itemDef.recipeDefinition.recipeComponents.Count == 0)
				{
					slot.gameObject.SetActive(false);
					continue;
				}
				
				var canCraft = true;
				var canSomeCraft = false;
				
				foreach (var ingredient in itemDef.recipeDefinition.recipeComponents)
				{
					var foundIngredients = inventory.DoesInventoryContainIngredients (ingredient.validItemIds, ingredient.itemInstances);
					
					canCraft &= foundIngredients == Inventory.FoundIngredients.All;
					canCraft &= itemDef.recipeDefinition.requiredCraftingStructure == ItemRecipeDefinition.RequiredCraftingStructure.None || itemDef.recipeDefinition.requiredCraftingStructure == ActiveMode;
					
					canSomeCraft |= (foundIngredients == Inventory.FoundIngredients.All || foundIngredients == Inventory.FoundIngredients.Some);
				}
				
				if (canCraft)
				{
					craftableSlots.Add(slot);
					
					slot.gameObject.SetActive(true);
					slot.EnableSlot();
					slot.Item.crafting = true;
				}
				else if (canSomeCraft)
				{
					partlyCraftableSlots.Add(slot);

					slot.gameObject.SetActive(true);
					slot.DisableSlot();
					slot.Item.crafting = true;
				}
				else
				{
					slot.gameObject.SetActive(false);
				}
			}
			
			// Fully craftable slots take the first sibling positions by name, partly craftable
			// ones follow, and hidden slots end up after both.
			craftableSlots.Sort(delegate(InventorySlot x, InventorySlot y)
			{
				return x.Item.ItemDefinition().itemName.CompareTo(y.Item.ItemDefinition().itemName);
			});
			
			partlyCraftableSlots.Sort (delegate(InventorySlot x, InventorySlot y)
			{
				return x.Item.ItemDefinition().itemName.CompareTo(y.Item.ItemDefinition().itemName);
			});
			
			var siblingIndex = 0;
			
			for (var i = 0; i < craftableSlots.Count; i++) 
			{
				craftableSlots[i].transform.SetSiblingIndex(siblingIndex++);
			}
			
			for (var i = 0; i < partlyCraftableSlots.Count; i++) 
			{
				partlyCraftableSlots[i].transform.SetSiblingIndex(siblingIndex++);
			}
			
			// Runs after ordering and only on shown slots: Stove keeps Food, Workbench keeps the
			// listed general categories, and no station hides nothing more.
			for (var i = 0; i < this.NumberOfSlots; i++) 
			{
				var slot = GetInventorySlot(i);
				
				if (!slot.gameObject.activeInHierarchy) 
				{
					continue;
				}
				
				var filter = slot.Item.ItemDefinition().inventoryFilter;
				
				if (ActiveMode == ItemRecipeDefinition.RequiredCraftingStructure.Stove)
				{
					slot.gameObject.SetActive ((InventoryFilterType.Food == filter));
				}
				else if (ActiveMode == ItemRecipeDefinition.RequiredCraftingStructure.Workbench)
				{
					slot.gameObject.SetActive (
							   (InventoryFilterType.Structure == filter) ||
							   (InventoryFilterType.Item == filter) ||
							   (InventoryFilterType.Weapon == filter) ||
							   (InventoryFilterType.Tool == filter) ||
							   (InventoryFilterType.CreatureWearable == filter) ||
							   (InventoryFilterType.Resource == filter) ||
							   (InventoryFilterType.Misc == filter) ||
							   (InventoryFilterType.StructureItem == filter)
						   );
				}
			}
			
			if (ActiveMode == ItemRecipeDefinition.RequiredCraftingStructure.None)
			{
				HeaderText.text = "Crafting";
			}
			else
			{
				HeaderText.text = App.UI.Inventory.SecondaryText;
			}
		}
		
		private void LifeblockFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Lifeblock);
		}
		
		private void StructureFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Structure);
		}
		
		private void ItemFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Item | InventoryFilterType.Resource | InventoryFilterType.Weapon | InventoryFilterType.Tool | InventoryFilterType.Misc);
		}
		
		private void FoodFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Food);
		}
		
		private void PlantFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Resource);
		}
		
		private void MiscFilter()
		{
			GameUI.PlayButtonClickSound();
			FilterItems(InventoryFilterType.Misc);
		}
		
		/// <summary>
		/// Bitwise test: a slot stays visible when every bit of its item's category is in the mask.
		/// Example: ItemFilter's mask includes Weapon, so a Weapon item passes and a Food item does
		/// not.
		/// </summary>
		private void FilterItems(InventoryFilterType filter)
		{
			for (var i = 0; i < this.NumberOfSlots; i++)
			{
				var slot = GetInventorySlot(i);
				var itemDef = slot.Item.ItemDefinition();
				
				var active = itemDef.inventoryFilter;
				slot.gameObject.SetActive((filter & active) == active);
			}
		}
	}
}
