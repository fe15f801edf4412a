/*
 * Base for inventory windows: it maps slot indices to slot components built from one shared prefab
 * and keeps them in step with an attached inventory. Subclasses add slots in or after Awake, call
 * Attach, then use the helpers to fill, look up, sort and count slots. The change event redraws
 * only slots whose index this grid holds.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class InventoryGrid : UIWindow
	{
		/// <summary>
		/// Loops from 0 to NumberOfSlots - 1 only work when keys form exactly that range, as
		/// CraftingGrid builds them; a missing key makes GetInventorySlot throw.
		/// </summary>
		private Dictionary<int, InventorySlot> inventorySlots;
		protected Inventory inventory;

		protected ScrollRect scrollRect;
		protected Scrollbar scrollBar;
		
		public Transform gridTransform;

		protected void Awake()
		{
			base.Awake ();
			
			inventorySlots = new Dictionary<int, InventorySlot>();

			scrollRect = GetComponentInChildren<ScrollRect>();
			scrollBar = GetComponentInChildren<Scrollbar>();
		}

		public virtual void Attach(Inventory inventory)
		{
			this.inventory = inventory;
			inventory.OnInventoryChanged += InventoryChanged;
		}

		protected virtual void InventoryChanged(InventoryItem item)
		{
			if (inventorySlots.ContainsKey(item.SlotIndex))
			{
				inventorySlots[item.SlotIndex].SetItem(item);
			}
		}
		
		// held at memory so that it doesn't count as a load every inventory slot
		private static GameObject inventorySlot;
		/// <summary>
		/// Loaded from Resources on first use and kept static, so every grid shares one prefab
		/// reference.
		/// </summary>
		public GameObject InventorySlot { 
			get
			{
				if (inventorySlot == null)
				{
					inventorySlot = Resources.Load<GameObject>("Prefabs/UI/InventorySlot");
				}

				return inventorySlot;
			}
		}

		protected InventorySlot GetNewInventorySlot()
		{
			return Instantiate<GameObject>(InventorySlot).GetComponent<InventorySlot>();
		}
		
		protected InventorySlot GetInventorySlot(int index)
		{
			return inventorySlots[index];
		}
		
		protected int NumberOfSlots
		{
			get
			{
				return inventorySlots.Count;
			}
		}
		
		protected int NumberOfActiveSlots
		{
			get
			{
				var activeSlots = 0;
				var slots = new List<InventorySlot>(inventorySlots.Values);
				
				for (var i = 0; i < NumberOfSlots; i++) {
					if (slots[i].gameObject.activeInHierarchy) {
						activeSlots++;
					}
				}
				
				return activeSlots;
			}
		}

		protected InventorySlot AddInventorySlot(Transform parent, int slotIndex)
		{
			var slot = GetNewInventorySlot();
			
			var slotTransform = (RectTransform)slot.transform;
			slotTransform.SetParent(parent, false);
			slotTransform.localScale = Vector3.one;
			
			// Each new slot starts with an empty item (id 0, no count, no durability) so
			// UpdateDisplay has a definition to read; Dictionary.Add throws on a repeated index.
			var item = new InventoryItem(slotIndex, null);
			item.ConfigureItem(0, 0, 0f);
			
			slot.SetItem(item);

			inventorySlots.Add(slotIndex, slot);

			return slot;
		}

		protected void ConfigureInventorySlotItem(InventorySlot slot, ItemDefinition itemDef)
		{
			if (itemDef == null)
			{
				slot.Item.ConfigureItem(0, 0, 0.0f);
			}
			else
			{
				// The count becomes the recipe yield, so a catalogue slot shows how many one craft
				// produces.
				slot.Item.ConfigureItem(itemDef.id, itemDef.recipeDefinition.recipeYield, itemDef.durability);
			}
			
			slot.UpdateDisplay();
		}
		
		protected void AssignInventoryItemToSlot(int slotIndex, InventoryItem inventoryItem)
		{
			GetInventorySlot(slotIndex).SetItem(inventoryItem);
		}

		protected void SortAlphabetically()
		{
			var slotList = new List<InventorySlot>(inventorySlots.Values);
			
			slotList.Sort(delegate(InventorySlot x, InventorySlot y)
            {
			    return x.Item.ItemDefinition().itemName.CompareTo(y.Item.ItemDefinition().itemName);
		    });
			
			for (var i = 0; i < slotList.Count; i++) 
			{
				slotList[i].transform.SetSiblingIndex(i);
			}
		}
		
		protected void CheckIfScrollingIsNeeded()
		{
			if (scrollRect != null && scrollBar != null)
			{
				// At 30 or fewer visible slots the content snaps back to its origin, and scrolling
				// is switched off with its bar hidden.
				if (NumberOfActiveSlots <= 30)
				{
					scrollRect.content.anchoredPosition = Vector2.zero;
					scrollRect.enabled = false;
					scrollBar.gameObject.SetActive(false);
				}
				else 
				{
					scrollRect.enabled = true;
					scrollBar.gameObject.SetActive(true);
				}
			}
		}
	}
}
