/*
 * Shows another container's inventory in a grid. Awake builds one slot for each index from 0
 * through Inventory.SlotBackpackEndIndex inclusive. Attach then fills those slots from the given
 * inventory and subscribes to its change event.
 */
using UnityEngine;
using jalbevik.creatures.items;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class ChestInventory : InventoryGrid
	{
		public Text HeaderText;
		public ChestInventory()
		{
		}

		protected void Awake()
		{
			base.Awake();
			for (int i = 0; i <= Inventory.SlotBackpackEndIndex; i++)
			{
				AddInventorySlot(gridTransform, i);
			}
		}

		public override void Attach(Inventory inventory)
		{
			this.inventory = inventory;
			inventory.OnInventoryChanged += InventoryChanged;
			for (int i = 0; i <= Inventory.SlotBackpackEndIndex; i++)
			{
				InventoryItem item = inventory.inventoryItems[i];
				AssignInventoryItemToSlot(i, item);
			}
		}

		public void SetHeaderText(string text)
		{
			HeaderText.text = text;
		}
	}
}
