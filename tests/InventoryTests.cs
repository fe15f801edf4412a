/*
 * Drives the player inventory through typed input in fresh Adventure and Creative games. It covers
 * toggling the inventory window, picking dropped items up into stacks, moving stacks through the
 * cursor item, hotbar selection and dropping, and crafting from the catalogue grid. The helpers
 * read the local player's inventory and click the UI slot that shows a chosen item, so each check
 * passes through the same input and UI code a player uses. Each test ends by asserting that no
 * errors were logged.
 */
using System;
using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class InventoryTests
	{
		/// <summary>
		/// Item ids as the item manager knows them; the tests pass them to ConfigureItem and
		/// InstantiateItem and compare them with ItemId.
		/// </summary>
		const int Wood = 30, Stick = 31, Stone = 32, Berry = 40, Wall = 20, Workbench = 24, Torch = 27, Leash = 52, Ball = 50, Saddle = 10;

		static PlayerController P { get { return App.LocalPlayer; } }
		static Inventory Inv { get { return P.inventory; } }
		static InventoryItem Slot(int i) { return Inv.inventoryItems[i]; }
		static InventoryItem Cursor { get { return Inv.cursorItem; } }
		/// <summary>
		/// Item entities still in the scene that carry an item definition, that is, dropped or
		/// thrown items not yet picked up.
		/// </summary>
		static ItemEntity[] Dropped() { return UnityEngine.Object.FindObjectsOfType<ItemEntity>().Where(e => e.ItemDefinitionRef != null).ToArray(); }

		/// <summary>
		/// Sets a slot directly, bypassing the UI, always with durability 10.
		/// </summary>
		static void Give(int slot, int id, int n) { Slot(slot).ConfigureItem(id, n, 10f); }

		/// <summary>
		/// Returns the first slot widget under the grid whose item matches, or null when none is
		/// shown; tests use the null to assert that a catalogue entry is absent.
		/// </summary>
		static InventorySlot Find(Component grid, Func<InventoryItem, bool> which)
		{
			return grid.GetComponentsInChildren<InventorySlot>().FirstOrDefault(s => which(s.Item));
		}

		// a typed click on the shown slot of the grid that holds the item
		static void Click(Component grid, Func<InventoryItem, bool> which)
		{
			InventorySlot slot = Find(grid, which);
			Assert.NotNull(slot);
			Game.Click(slot);
		}
		/// <summary>
		/// Indexes up to SlotHotbarEndIndex are shown in the hotbar grid and the rest in the
		/// inventory grid, so the click goes to whichever grid shows that index.
		/// </summary>
		static void ClickSlot(int index) { Click(index <= Inventory.SlotHotbarEndIndex ? (Component)App.UI.Hotbar : App.UI.Inventory, i => i.SlotIndex == index); }
		static void ClickCatalogue(int id) { Click(App.UI.Crafting, i => i.ItemId == id); }

		static void AssertItem(InventoryItem item, int id, int n)
		{
			// Compares "idxcount" strings so that a failure shows id and count together; an empty
			// slot reads "0x0".
			Assert.Equal(id + "x" + n, item.ItemId + "x" + item.Instances);
		}

		[Fact]
		public void IOpensTheInventoryAndItemsArePickedUpIntoStacks()
		{
			Game.NewGame("Adventure");
			Game.Do("key I");
			Assert.True(Game.Shown("Inventory") && Game.Shown("Crafting"));
			Assert.False(App.Cursor.lockCursor);
			Game.Do("key I", 1.2f);
			Assert.False(Game.Shown("Inventory") || Game.Shown("Crafting"));
			Assert.True(App.Cursor.lockCursor);
			// With the inventory open, Escape only closes it and does not open the in-game menu.
			Game.Do("key I");
			Game.Do("key Escape", 1.2f);
			Assert.False(Game.Shown("Inventory") || Game.Shown("InGameMenu"));

			// Worked case: slot 0 holds 63 stones and slot 1 one stick. Of the two dropped stones,
			// one tops slot 0 up to 64 and the other starts a new stack in the first empty slot,
			// 2, while the stick joins slot 1.
			Give(0, Stone, 63);
			Give(1, Stick, 1);
			Vector3 at = P.transform.position + Vector3.up;
			foreach (int id in new[] { Stick, Stone, Stone })
				App.EntityFactory.InstantiateItem(id, at, Quaternion.identity);
			// Items are picked up automatically during the wait, and the player must be back in
			// the default state before the slots are read.
			Game.Do("wait 0", 1.4f);
			Assert.Empty(Dropped());
			Game.Until(() => P.ActiveState == PlayerController.ControllerState.Default, 2f);
			AssertItem(Slot(0), Stone, 64);
			AssertItem(Slot(1), Stick, 2);
			AssertItem(Slot(2), Stone, 1);
			// The hotbar slot's count label follows the stack.
			Assert.Equal("2", Find(App.UI.Hotbar, i => i.SlotIndex == 1).instancesText.text);

			// Berries fill every backpack slot and slot 2 is raised to 64 stones, so the wood has
			// no room and stays in the world as an entity the player can still interact with.
			for (int i = 3; i <= Inventory.SlotBackpackEndIndex; i++)
				Give(i, Berry, 32);
			Give(2, Stone, 64);
			App.EntityFactory.InstantiateItem(Wood, at, Quaternion.identity);
			Game.Do("wait 0", 1.4f);
			ItemEntity left = Dropped().Single();
			Assert.True(left.ValidInteraction());
			AssertItem(Slot(1), Stick, 2);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ClickingSlotsMovesItemsThroughTheCursorAndDropsIt()
		{
			Game.NewGame("Adventure");
			// Slot 0 holds 5 stones, slot 9 holds 62 stones and slot 10 holds one berry.
			Give(0, Stone, 5);
			Give(9, Stone, 62);
			Give(10, Berry, 1);
			Game.Do("key I");

			// A click with an empty cursor lifts the whole stack, and the ItemCursor widget shows
			// its count.
			ClickSlot(0);
			AssertItem(Cursor, Stone, 5);
			AssertItem(Slot(0), 0, 0);
			Assert.Equal("5", GameObject.Find(Game.Canvas + "ItemCursor").GetComponent<InventorySlot>().instancesText.text);
			// Same item: 5 + 62 = 67, so the slot fills to 64 and the 3 left over stay on the
			// cursor; a second click on the full slot changes nothing.
			ClickSlot(9);
			AssertItem(Slot(9), Stone, 64);
			AssertItem(Cursor, Stone, 3);
			ClickSlot(9);
			AssertItem(Cursor, Stone, 3);
			// Different items swap: the stones go into slot 10 and its berry moves onto the
			// cursor; empty slot 20 then takes the whole cursor.
			ClickSlot(10);
			AssertItem(Slot(10), Stone, 3);
			AssertItem(Cursor, Berry, 1);
			ClickSlot(20);
			AssertItem(Slot(20), Berry, 1);
			AssertItem(Cursor, 0, 0);

			ClickSlot(10);
			// The drop button puts the cursor stack into the world as three separate stone
			// entities.
			Game.Do("click " + Game.Canvas + "Inventory/DropButton", 0.1f);
			AssertItem(Cursor, 0, 0);
			Assert.Equal(3, Dropped().Count(e => e.ItemDefinitionRef.id == Stone));

			ClickSlot(20);
			// Closing the inventory with an item on the cursor drops that item as an entity.
			Game.Do("key I", 0.1f);
			AssertItem(Cursor, 0, 0);
			Assert.Single(Dropped(), e => e.ItemDefinitionRef.id == Berry);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void NumberKeysAndTheScrollWheelSelectTheHotbarSlotThatQDropsFrom()
		{
			Game.NewGame("Adventure");
			Give(2, Berry, 3);
			Give(8, Stone, 2);
			// Reads the hotbar index the equipped item comes from; key 3 selects index 2.
			Func<int> selected = () => Inv.EquippedItem.currentInventorySlot;
			Game.Do("key 3", 0.2f);
			Assert.Equal(2, selected());
			Assert.Equal(Berry, Inv.EquippedItem.currentItem.id);
			Assert.Equal("Berry", App.UI.Hotbar.hotbarText.text);
			// A negative scroll moves one slot to the right and a positive scroll one slot to the
			// left. From 0, a positive scroll wraps to the last hotbar index, 8, and a negative
			// scroll wraps back to 0.
			Game.Do("axis \"Mouse ScrollWheel\" -0.1", 0.2f);
			Assert.Equal(3, selected());
			Game.Do("axis \"Mouse ScrollWheel\" 0.1", 0.2f);
			Game.Do("axis \"Mouse ScrollWheel\" 0.1", 0.2f);
			Game.Do("axis \"Mouse ScrollWheel\" 0.1", 0.2f);
			Assert.Equal(0, selected());
			Game.Do("axis \"Mouse ScrollWheel\" 0.1", 0.2f);
			Assert.Equal(8, selected());
			Assert.Equal(Stone, Inv.EquippedItem.currentItem.id);
			Game.Do("axis \"Mouse ScrollWheel\" -0.1", 0.2f);
			Assert.Equal(0, selected());

			// While the in-game menu is open, number keys are ignored; after Return the same key
			// selects again.
			Game.Do("key Escape");
			Game.Do("key 3", 0.2f);
			Assert.Equal(0, selected());
			Game.Click("InGameMenu/ReturnButton");
			Game.Do("key 3", 0.2f);
			Assert.Equal(2, selected());
			// Q drops one berry from the selected stack of three, leaving two.
			Game.Do("key Q", 0.2f);
			Assert.Equal(2, Slot(2).Instances);
			Assert.Single(Dropped(), e => e.ItemDefinitionRef.id == Berry);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AdventureCraftsFromTheIngredientsIntoTheCursor()
		{
			Game.NewGame("Adventure");
			// The setup gives 2 wood, a stick in slot 1, a berry, and a second stick in slot 9.
			Give(0, Wood, 2);
			Give(1, Stick, 1);
			Give(2, Berry, 1);
			Give(9, Stick, 1);
			Game.Do("key I");
			Assert.Equal("Crafting", App.UI.Crafting.HeaderText.text);
			// Wall is listed but not interactable with these ingredients, and clicking it anyway
			// puts nothing on the cursor.
			Assert.False(Find(App.UI.Crafting, i => i.ItemId == Wall).thisButton.interactable);
			ClickCatalogue(Wall);
			AssertItem(Cursor, 0, 0);

			// A torch takes one wood, one stick and the berry, after which it is no longer
			// craftable.
			ClickCatalogue(Torch);
			AssertItem(Cursor, Torch, 1);
			AssertItem(Slot(0), Wood, 1);
			AssertItem(Slot(1), Stick, 1);
			AssertItem(Slot(2), 0, 0);
			Assert.False(Find(App.UI.Crafting, i => i.ItemId == Torch).thisButton.interactable);

			// Crafting does nothing while the cursor holds a different item. After the torch is
			// set down in slot 5, the leash takes the sticks from both slot 1 and slot 9, and with
			// no sticks left the leash entry is not shown at all.
			ClickCatalogue(Leash);
			AssertItem(Cursor, Torch, 1);
			ClickSlot(5);
			ClickCatalogue(Leash);
			AssertItem(Cursor, Leash, 1);
			AssertItem(Slot(1), 0, 0);
			AssertItem(Slot(9), 0, 0);
			Assert.Null(Find(App.UI.Crafting, i => i.ItemId == Leash));

			// Further leashes stack onto the one already on the cursor; after four clicks the
			// cursor holds 4 and slot 9 keeps 2 of its 8 sticks.
			Give(9, Stick, 8);
			for (int i = 0; i < 4; i++)
				ClickCatalogue(Leash);
			AssertItem(Cursor, Leash, 4);
			AssertItem(Slot(9), Stick, 2);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void WorkbenchRecipesCraftOnlyAtAWorkbench()
		{
			Game.NewGame("Adventure");
			Give(0, Workbench, 1);
			Give(1, Wood, 3);
			// Key 1 selects the workbench, and looking down and clicking places it, which empties
			// slot 0. E on the workbench opens the inventory under a Workbench header, where the
			// wall recipe becomes available.
			Game.Do("key 1", 0.3f);
			Game.Do("axis \"Mouse Y\" -1 0.5", 1f);
			Game.Do("key Mouse0", 1f);
			AssertItem(Slot(0), 0, 0);
			Game.Do("key E", 0.5f);
			Assert.True(Game.Shown("Inventory"));
			Assert.Equal("Workbench", App.UI.Crafting.HeaderText.text);
			// The wall uses 2 of the 3 wood, so a second wall is no longer affordable.
			ClickCatalogue(Wall);
			AssertItem(Cursor, Wall, 1);
			AssertItem(Slot(1), Wood, 1);
			Assert.False(Find(App.UI.Crafting, i => i.ItemId == Wall).thisButton.interactable);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void CreativeGrantsCatalogueItemsAndAStackWithShift()
		{
			// Creative shows a Toolbox instead of recipes; the stone stays hidden until the item
			// filter is chosen, and that filter also lists the saddle.
			Game.NewGame("Creative");
			Game.Do("key I");
			Assert.Equal("Toolbox", App.UI.Crafting.HeaderText.text);
			Assert.Null(Find(App.UI.Crafting, i => i.ItemId == Stone));
			Game.Click("Crafting/Filter/ItemButton");
			Assert.NotNull(Find(App.UI.Crafting, i => i.ItemId == Saddle));
			// Each plain click adds one item to the cursor. With LeftShift held for 0.3 seconds,
			// one click fills the stack to 64, and the wait afterwards lets shift come up again.
			ClickCatalogue(Stone);
			AssertItem(Cursor, Stone, 1);
			ClickCatalogue(Stone);
			AssertItem(Cursor, Stone, 2);
			Game.Do("key LeftShift 0.3", 0.05f);
			ClickCatalogue(Stone);
			AssertItem(Cursor, Stone, 64);
			Game.Do("wait 0", 0.3f);
			// Picking the ball replaces the stones on the cursor instead of storing them, as the
			// last check finds no item in any slot other than 9.
			ClickCatalogue(Ball);
			AssertItem(Cursor, Ball, 1);
			ClickSlot(9);
			AssertItem(Slot(9), Ball, 1);
			Assert.All(Inv.inventoryItems.Where(i => i.SlotIndex != 9), i => Assert.Equal(0, i.ItemId));
			Assert.Empty(Game.Errors);
		}
	}
}
