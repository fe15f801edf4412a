/*
 * Runs a loot bag whose contents live in an Inventory component. It destroys itself across the
 * network once every slot is empty, and it opens the shared other-inventory panel for the local
 * player. It closes that panel when the bag or player is gone, the panel is hidden, or the player
 * moves away. It is written as its transform plus its inventory, and ReadData rebuilds it as a new
 * Sack item.
 */
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using UnityEngine;
using jalbevik.creatures.items;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using DarkTonic.MasterAudio;


namespace jalbevik.creatures.entity
{
	public class ChestEntity : ItemEntity
	{
		jalbevik.creatures.items.Inventory inventory;
		protected override void Awake()
		{
			base.Awake();
			inventory = GetComponent<jalbevik.creatures.items.Inventory>();
		}

		void CheckIfEmpty(InventoryItem item)
		{
			bool empty = true;
			for (int i = 0; i < inventory.inventoryItems.Length; i++)
			{
				// Every slot is scanned; any nonzero ItemId keeps the bag alive.
				if(inventory.GetItemAtSlot(i).ItemId != 0)
                {
					empty = false;
                }
			}

			if(empty)
            {
				Networking.Destroy(this);
            }
		}

		public void SetupInventory(InventoryItem[] inventoryItems)
		{
			inventory.SetInventoryFromArray(inventoryItems);

			// Subscribed after the items are set, so the initial fill never triggers the empty
			// check.
			inventory.OnInventoryChanged += CheckIfEmpty;
		}

		protected override void ItemInteract(IInteractionController sender)
		{
			if(sender == App.LocalPlayer)
			{
				App.UI.OtherInventory.SetHeaderText("Loot Bag");
				App.UI.OtherInventory.Attach(inventory);
				App.UI.Inventory.ToggleInventory(jalbevik.creatures.client.ui.PlayerInventory.InventorySecondary.Other);
				// The check runs on the game loop rather than on this object, so it keeps running
				// after the bag is destroyed and can still close the panel.
				App.GameLoop.StartCoroutine(CheckDistance(sender));
			}
		}

		protected override void ItemWriteData(BinaryWriter writer)
		{
			Serialization.WriteTransform(transform, writer);
			jalbevik.creatures.items.Inventory.WriteData(inventory, writer);
		}

		public static void ReadData(BinaryReader reader)
		{
			Vector3 pos;
			Quaternion rot;
			Serialization.ReadTransform(reader, out pos, out rot);
			var items = jalbevik.creatures.items.Inventory.ReadData(reader);
			App.EntityFactory.InstantiateItem(App.GameData.ItemManager.GetItemByName("Sack").id, pos, rot, null, App.EntityFactory.SackEntity, -1, -1, delegate (ItemEntity item)
			{
				ChestEntity chestItem = (ChestEntity)item;
				chestItem.SetupInventory(items.ToArray());
			});
		}
        
		IEnumerator CheckDistance(IInteractionController sender)
		{
			while(true)
			{
				if(this == null)
				{
					App.UI.OtherInventory.Dismiss(false);
					break;
				}

				// Beyond 3 units from the bag, the inventory closes.
				if(ObjectUtility.IsNullOrDestroyed(sender) || !App.UI.Inventory.Visible || Vector3.Distance(transform.position, sender.NetworkedObject.transform.position) > 3f)
				{
					App.UI.Inventory.Dismiss(false);
					break;
				}

				yield return null;
			}
		}
	}
}
