/*
 * Player backpack grid that also owns a floating cursor slot for the item being carried. Attach
 * subscribes to the inventory's change event and fills the backpack slots and the cursor.
 * InventoryChanged then shows or hides the cursor and plays pick-up or place sounds when the
 * cursor slot changes. Showing the inventory unlocks the mouse and opens either crafting or the
 * other inventory beside it; dismissing it locks the mouse again, closes both and drops whatever
 * the cursor holds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using jalbevik.creatures.items;

namespace jalbevik.creatures.client.ui
{
	public class PlayerInventory : InventoryGrid
	{
		public Button dropButton;

		bool showCursor;
		InventorySlot cursor;
		RectTransform cursorRectTransform;


		public string SecondaryText;
		InventorySecondary activeSecondary;
		public enum InventorySecondary
		{
			Crafting,
			Other
		}

		protected void Awake()
		{
			base.Awake();

			for (int i = Inventory.SlotBackpackStartIndex; i <= Inventory.SlotBackpackEndIndex; i++)
			{
				AddInventorySlot(gridTransform, i);
			}

			// Parented outside the grid, so it can move freely over it.
			cursor = AddInventorySlot(transform.parent as RectTransform, Inventory.SlotCursorIndex);
			cursor.gameObject.name = "ItemCursor";
			cursorRectTransform = cursor.transform as RectTransform;
			cursor.thisButton.interactable = false;
			// Raycasts are disabled on the cursor's parts, so the carried item does not block
			// clicks on the slots beneath the mouse.
			cursor.nameText.raycastTarget = false;
			cursor.instancesText.raycastTarget = false;
			cursor.iconImage.raycastTarget = false;
			cursor.GetComponent<Image>().enabled = false;

			scrollRect.enabled = false;
			scrollBar.gameObject.SetActive(false);

			dropButton.onClick.AddListener(DropItem);
		}

		public override void Attach(Inventory inventory)
		{
			this.inventory = inventory;

			inventory.OnInventoryChanged += InventoryChanged;

			for (int i = Inventory.SlotBackpackStartIndex; i <= Inventory.SlotBackpackEndIndex; i++)
			{
				var item = inventory.inventoryItems[i];
				AssignInventoryItemToSlot(i, item);
			}

			cursor.SetItem(inventory.cursorItem);
		}

		protected override void InventoryChanged(InventoryItem item)
		{
			base.InventoryChanged(item);

			if (item.SlotIndex == Inventory.SlotCursorIndex)
			{
				// An empty cursor means the item was just placed; otherwise one was just picked
				// up.
				if (inventory.cursorItem.ItemId == ItemManager.ItemId_None)
				{
					showCursor = false;
					GameUI.PlayItemPlacedSound();
				}
				else
				{
					showCursor = true;
					GameUI.PlayItemSelectedSound();
				}
			}
		}

		public override void OnShow()
		{
			App.Onboarding.SetRegularInventory();

			if (App.UI.HUD.Visible)
			{
				if (App.Settings.TutorialMode)
				{
					App.UI.InventoryDisplay.gameObject.SetActive(true);
				}

				App.UI.ItemDisplay.gameObject.SetActive(false);
				App.UI.WorldDisplay.gameObject.SetActive(false);
			}

			App.Cursor.lockCursor = false;

			// activeSecondary comes from the last ToggleInventory call.
			if (activeSecondary == InventorySecondary.Crafting)
			{
				App.UI.Crafting.Show();
				App.UI.OtherInventory.Dismiss();
			}
			else
			{
				App.UI.Crafting.Dismiss();
				App.UI.OtherInventory.Show();
			}
		}

		public override void OnDismiss()
		{
			App.UI.InventoryDisplay.gameObject.SetActive(false);

			if (App.UI.HUD.Visible && App.Settings.TutorialMode)
			{
				App.UI.ItemDisplay.gameObject.SetActive(true);
				App.UI.WorldDisplay.gameObject.SetActive(true);
			}

			App.Cursor.lockCursor = true;

			App.UI.Crafting.Dismiss();
			App.UI.OtherInventory.Dismiss();
			App.UI.ToolTip.SetVisible(false);

			// Closing drops whatever is still on the cursor; the null check covers a close before
			// Attach has run.
			if (inventory != null) DropItem();
		}

		public void ToggleInventory(InventorySecondary secondaryType)
		{
			// Stored before SetVisible, so OnShow opens the matching side panel if SetVisible
			// leads to it.
			activeSecondary = secondaryType;

			SetVisible(!Visible);

			GameUI.PlayButtonClickSound();

			if (Visible)
			{
				App.UI.HUD.SetVisible(true);
				App.UI.Hotbar.SetVisible(true);
			}
			else
			{
				// On close, the HUD and hotbar are hidden again only when the player's setting
				// hides the HUD.
				if (!App.Settings.ShowHUD)
				{
					App.UI.HUD.SetVisible(false);
					App.UI.Hotbar.SetVisible(false);
				}
			}
		}

		void Update()
		{
			if (showCursor)
			{
				// Follows the mouse each frame, but only while an item is carried.
				cursorRectTransform.position = Input.mousePosition;
			}
		}

		void DropItem()
		{
			inventory.DropAllCursor();
		}
	}
}
