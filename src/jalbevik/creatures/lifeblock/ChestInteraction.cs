/*
 * Chest life block. Its items live in the Inventory on the same object: SetupInventory fills it
 * from a saved chunk and SaveData writes it in Inventory.WriteData's layout. Interacting opens it
 * in the other-inventory panel for the local player, and a coroutine closes the panel when the
 * player moves more than 3 units away.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using jalbevik.creatures.client.ui;

namespace jalbevik.creatures.lifeblock
{
	public class ChestInteraction : LifeBlockHelper, IInteraction
	{
		private Creature creature;
		private Inventory inventory;

		protected override void Awake()
		{
			base.Awake();
			inventory = GetComponent<Inventory>();
		}

		public override void OnCreatureAttachment(Creature creature)
		{
			this.creature = creature;
		}

		public void SetupInventory(InventoryItem[] items)
		{
			inventory.SetInventoryFromArray(items);
		}

		public override void SaveData(BinaryWriter writer)
		{
			Inventory.WriteData(inventory, writer);
		}

		public bool ValidInteraction()
		{
			return creature != null && gameObject.activeInHierarchy;
		}

		public bool AutoInteraction { get { return false; } }
		public string InteractionText { get { return "Press E to open chest"; } }

		public void Interact(IInteractionController sender)
		{
			if (ValidInteraction() && sender == App.LocalPlayer)
			{
				App.UI.OtherInventory.SetHeaderText("Chest");
				App.UI.OtherInventory.Attach(inventory);
				App.UI.Inventory.ToggleInventory(PlayerInventory.InventorySecondary.Other);
				App.GameLoop.StartCoroutine(CheckDistance(sender));
			}
		}

		IEnumerator CheckDistance(IInteractionController sender)
		{
			while (!ObjectUtility.IsNullOrDestroyed(sender) && creature != null && App.UI.Inventory.Visible)
			{
				if (Vector3.Distance(transform.position, sender.NetworkedObject.transform.position) > 3f)
				{
					App.UI.Inventory.Dismiss(false);
				}
				yield return null;
			}
		}

		Transform IInteraction.transform
		{
			get { return transform; }
		}
	}
}
