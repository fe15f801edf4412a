/*
 * Holds an entity's item slots: the hotbar first, then the backpack, with the cursor item kept
 * apart. Every slot reports its changes through OnInventoryChanged. The hotbar selection comes as
 * a 1-based index and is equipped on the owner through the EquippedItemController this component
 * creates on first use. Picking up fills matching stacks before empty slots, SwitchItems moves
 * items through the cursor or crafts and grants catalogue items, and WriteData and ReadData store
 * the slot count followed by each slot's InventoryItem record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using jalbevik.creatures.entity;
using UnityEngine;

namespace jalbevik.creatures.items
{
	public class Inventory : MonoBehaviour
	{
		public const int SlotHotbarStartIndex = 0;
		public const int SlotHotbarEndIndex = 8;
		public const int SlotBackpackStartIndex = 9;
		public const int SlotBackpackEndIndex = 35;
		public const int SlotCursorIndex = 36;

		public enum FoundIngredients
		{
			None,
			Some,
			All
		}

		[NonSerialized]
		public InventoryItem[] inventoryItems;
		[NonSerialized]
		public InventoryItem cursorItem;
		[NonSerialized]
		public IEntity thisEntity;

		public event Action<InventoryItem> OnInventoryChanged;
		/// <summary>
		/// Passes the inventory slot index of the newly selected hotbar slot.
		/// </summary>
		public event Action<int> OnHotbarSelectionChanged;

		private EquippedItemController equippedItem;
		private int selectedSlot = -1;

		void Awake()
		{
			thisEntity = GetComponent<IEntity>();
			inventoryItems = new InventoryItem[SlotBackpackEndIndex + 1];
			for (int i = 0; i < inventoryItems.Length; i++)
			{
				inventoryItems[i] = new InventoryItem(i, this);
			}
			cursorItem = new InventoryItem(SlotCursorIndex, this);
		}

		/// <summary>
		/// Built on first use, after every Awake, because the item logics read the owner's entity
		/// type. It starts out holding the None item, which has no model to mount, so an item logic
		/// exists before any update reaches it; the hotbar selection then equips the slot's item.
		/// </summary>
		public EquippedItemController EquippedItem
		{
			get
			{
				if (equippedItem == null)
				{
					equippedItem = new EquippedItemController(this);
					equippedItem.RemoteEquipItem(ItemManager.ItemId_None);
				}
				return equippedItem;
			}
		}

		public void InventoryChanged(InventoryItem item)
		{
			if (OnInventoryChanged != null)
			{
				OnInventoryChanged(item);
			}
		}

		public InventoryItem GetItemAtSlot(int slotIndex)
		{
			return inventoryItems[slotIndex];
		}

		/// <summary>
		/// Called every physics step with the command's 1-based index. The owner re-equips each time,
		/// which changes nothing unless the selected slot's item did; other copies follow the
		/// owner's item through RemoteEquipItem instead.
		/// </summary>
		public void SelectHotbarIndex(int hotbarIndex)
		{
			int slot = SlotHotbarStartIndex + hotbarIndex - 1;
			if (slot != selectedSlot)
			{
				selectedSlot = slot;
				if (OnHotbarSelectionChanged != null)
				{
					OnHotbarSelectionChanged(slot);
				}
			}
			if (thisEntity.NetworkedObject.IsOwner)
			{
				EquippedItem.EquipItem(slot);
			}
		}

		/// <summary>
		/// Adds one instance, first to a stack of the same item below its stack limit, then to the
		/// first empty slot; false when there is no room.
		/// </summary>
		public bool PickUpItem(int itemId, float durability)
		{
			int stackLimit = App.GameData.ItemManager.GetItemById(itemId).stackLimit;
			foreach (InventoryItem item in inventoryItems)
			{
				if (item.ItemId == itemId && item.Instances < stackLimit)
				{
					item.Instances++;
					return true;
				}
			}
			foreach (InventoryItem item in inventoryItems)
			{
				if (item.ItemId == ItemManager.ItemId_None)
				{
					item.ConfigureItem(itemId, 1, durability);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A locked item is a catalogue entry whose Instances the slot has already set: while
		/// crafting, one recipe yield is made from the ingredients into a free or matching cursor;
		/// otherwise the entry's count is granted to the cursor, replacing a different item. Any
		/// other item trades places with the cursor, or takes what fits of the same item.
		/// </summary>
		public void SwitchItems(InventoryItem item)
		{
			if (item.itemLocked)
			{
				ItemDefinition itemDef = item.ItemDefinition();
				int held = cursorItem.ItemId == item.ItemId ? cursorItem.Instances : 0;
				int count = item.Instances;
				if (item.crafting)
				{
					count = itemDef.recipeDefinition.recipeYield;
					if ((cursorItem.ItemId != ItemManager.ItemId_None && held == 0) || held + count > itemDef.stackLimit)
					{
						return;
					}
					foreach (var component in itemDef.recipeDefinition.recipeComponents)
					{
						if (DoesInventoryContainIngredients(component.validItemIds, component.itemInstances) != FoundIngredients.All)
						{
							return;
						}
					}
					foreach (var component in itemDef.recipeDefinition.recipeComponents)
					{
						int remaining = component.itemInstances;
						foreach (InventoryItem ingredient in GetMatchingItemsForRecipe(component.validItemIds, remaining))
						{
							int used = Mathf.Min(ingredient.Instances, remaining);
							remaining -= used;
							ingredient.Instances -= used;
						}
					}
				}
				cursorItem.ConfigureItem(item.ItemId, Mathf.Min(held + count, itemDef.stackLimit), itemDef.durability);
			}
			else if (cursorItem.ItemId != ItemManager.ItemId_None && cursorItem.ItemId == item.ItemId)
			{
				int moved = Mathf.Min(cursorItem.Instances, item.ItemDefinition().stackLimit - item.Instances);
				if (moved > 0)
				{
					item.Instances += moved;
					cursorItem.Instances -= moved;
				}
			}
			else
			{
				int itemId = cursorItem.ItemId;
				int instances = cursorItem.Instances;
				float durability = cursorItem.Durability;
				cursorItem.ConfigureItem(item.ItemId, item.Instances, item.Durability);
				item.ConfigureItem(itemId, instances, durability);
			}
		}

		/// <summary>
		/// Spawns one world item per cursor instance just above the owner, moving with it, and
		/// empties the cursor.
		/// </summary>
		public void DropAllCursor()
		{
			int itemId = cursorItem.ItemId;
			Vector3 position = thisEntity.transform.position + Vector3.up * 0.75f;
			for (int i = 0; i < cursorItem.Instances; i++)
			{
				App.EntityFactory.InstantiateItem(itemId, position, thisEntity.transform.rotation, thisEntity, null, -1, -1, delegate (ItemEntity itemEntity)
				{
					itemEntity.Drop(thisEntity.Velocity);
				});
			}
			cursorItem.ConfigureItem(0, 0, 0f);
		}

		/// <summary>
		/// Slots holding any of the ids, in slot order, until their instances reach the amount;
		/// null when the inventory holds fewer.
		/// </summary>
		public List<InventoryItem> GetMatchingItemsForRecipe(List<int> validItemIds, int amount)
		{
			List<InventoryItem> matches = new List<InventoryItem>();
			int found = 0;
			for (int i = 0; i < inventoryItems.Length && found < amount; i++)
			{
				if (inventoryItems[i].Instances > 0 && validItemIds.Contains(inventoryItems[i].ItemId))
				{
					matches.Add(inventoryItems[i]);
					found += inventoryItems[i].Instances;
				}
			}
			return found >= amount ? matches : null;
		}

		public FoundIngredients DoesInventoryContainIngredients(List<int> validItemIds, int amount)
		{
			int found = 0;
			foreach (InventoryItem item in inventoryItems)
			{
				if (item.Instances > 0 && validItemIds.Contains(item.ItemId))
				{
					found += item.Instances;
				}
			}
			if (found >= amount)
			{
				return FoundIngredients.All;
			}
			return found > 0 ? FoundIngredients.Some : FoundIngredients.None;
		}

		/// <summary>
		/// Copies the values of the given items slot by slot; the items themselves stay with their
		/// owner.
		/// </summary>
		public void SetInventoryFromArray(InventoryItem[] items)
		{
			for (int i = 0; i < items.Length && i < inventoryItems.Length; i++)
			{
				inventoryItems[i].ConfigureItem(items[i].ItemId, items[i].Instances, items[i].Durability);
			}
		}

		public void ClearItems()
		{
			ClearItems(SlotHotbarStartIndex);
		}

		/// <summary>
		/// Empties every slot from startIndex to the end of the backpack.
		/// </summary>
		public void ClearItems(int startIndex)
		{
			for (int i = startIndex; i < inventoryItems.Length; i++)
			{
				inventoryItems[i].ConfigureItem(0, 0, 0f);
			}
		}

		public static void WriteData(Inventory inventory, BinaryWriter writer)
		{
			writer.Write(inventory.inventoryItems.Length);
			foreach (InventoryItem item in inventory.inventoryItems)
			{
				InventoryItem.WriteData(item, writer);
			}
		}

		public static List<InventoryItem> ReadData(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			List<InventoryItem> items = new List<InventoryItem>(count);
			for (int i = 0; i < count; i++)
			{
				items.Add(InventoryItem.ReadData(reader));
			}
			return items;
		}
	}
}
