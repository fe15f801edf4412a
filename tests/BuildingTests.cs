/*
 * Runs end-to-end xUnit tests that start a game, drive it through Game.Do input commands and
 * Game.Click, and check the inventory, the chunk under the player and the UI. Equip, Place, Look,
 * Turn and LookAt give the tests a player's view: they equip from the hotbar, aim the camera by
 * mouse axes and click. Place finds its result by comparing the chunk's block count before and
 * after the click. Several tests note Game.Errors.Count at the start and assert that no errors
 * were logged after that mark.
 */
using System;
using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using jalbevik.creatures.lifeblock;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BuildingTests
	{
		internal static Inventory Inv { get { return App.LocalPlayer.inventory; } }
		/// <summary>
		/// Maps the local player's position to its streamer region, then to that region's chunk
		/// controller. SaveAndReload waits until this lookup is non-null.
		/// </summary>
		internal static ChunkController Chunk() { return App.ChunkManager.ChunkControllerForChunk(App.ChunkManager.ModelStreamer.GetSceneAtPosition(App.LocalPlayer.transform.position)); }
		/// <summary>
		/// Sums Instances over every slot holding the id, so stacks split across slots count
		/// together. The result is 0 when no slot holds the id.
		/// </summary>
		internal static int Count(int itemId) { return Inv.inventoryItems.Where(x => x.ItemId == itemId).Sum(x => x.Instances); }
		// about 58 degrees up (Look) or right (Turn) a unit, whatever the look sensitivity
		internal static void Look(float y) { Mouse("Mouse Y", y); }
		internal static void Turn(float x) { Mouse("Mouse X", x); }
		/// <summary>
		/// Scales the axis by 4 / LookSensitivity so the turn doesn't depend on the setting; with a
		/// sensitivity of 2, Look(1) sends 2 on "Mouse Y".
		/// </summary>
		static void Mouse(string axis, float units) { Game.Do("axis \"" + axis + "\" " + (units * 4f / App.Settings.LookSensitivity) + " 0.5", 0.6f); }
		// tilts the view up or down onto the point, as a player moving the mouse would
		internal static void LookAt(Vector3 point)
		{
			// Three passes each re-measure the remaining angle from the camera's current forward,
			// since one Look step is only approximate.
			for (int i = 0; i < 3; i++)
			{
				Transform cam = Camera.main.transform;
				Vector3 d = point - cam.position;
				// Gives the point's elevation in degrees; a point 1 below and 1 across gives -45.
				// With a level camera that is Look(-45/58), about -0.78.
				float need = Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
				Look((need - Mathf.Asin(cam.forward.y) * Mathf.Rad2Deg) / 58f);
			}
		}

		// puts the item in the inventory and selects its hotbar slot
		internal static void Equip(int itemId, float durability = 10f)
		{
			// Picks the item up only when none is held, so repeated Equip calls don't add stacks.
			// The durability is used only in that case.
			if (Count(itemId) == 0) Inv.PickUpItem(itemId, durability);
			// The hotbar key is the slot index plus one, so an item in slot 0 is selected with
			// "key Alpha1".
			Game.Do("key Alpha" + (Array.FindIndex(Inv.inventoryItems, x => x.ItemId == itemId) + 1), 0.5f);
		}

		// equips the item, looks down and places it; the block it added to the ground, or null
		internal static LifeBlock Place(int itemId, float pitch = -1f)
		{
			Equip(itemId);
			Look(pitch);
			// The block count is taken before the click. A new block counts only if the count
			// grew, and it is taken as the list's last entry; otherwise Place returns null.
			int n = Chunk().Creature.blocks.Count;
			Game.Do("key Mouse0", 0.5f);
			return Chunk().Creature.blocks.Count > n ? Chunk().Creature.blocks.Last() : null;
		}

		internal static void ClickSlot(Component grid, Func<InventoryItem, bool> which)
		{
			// Clicks the first slot whose item matches; First throws when none does.
			Game.Click(grid.GetComponentsInChildren<InventorySlot>().First(x => which(x.Item)), 0.2f);
		}

		/// <summary>
		/// Copies the errors logged after an earlier Errors.Count mark while holding Game.Errors'
		/// lock.
		/// </summary>
		internal static string[] ErrorsSince(int mark) { lock (Game.Errors) return Game.Errors.Skip(mark).ToArray(); }

		static void SaveAndReload()
		{
			Game.Do("key Escape");
			Game.Click("InGameMenu/QuitButton", 2f);
			Game.Until(() => App.CurrentState == App.AppStateType.Menu && Game.Shown("MainMenu"), 30f);
			Game.Click("MainMenu/ContinueButton");
			// Single fails the test unless exactly one saved-game panel is listed.
			Game.Do("click " + Game.Canvas + "LoadGameMenu/List/" + UnityEngine.Object.FindObjectsOfType<SavedGamePanel>().Single().name);
			Game.Click("LoadGameMenu/PlayButton");
			// Waits up to 60 seconds for the player, the HUD and a chunk under the player, then
			// runs one more second.
			Game.Until(() => App.LocalPlayer != null && Game.Shown("InGameHUD") && Chunk() != null, 60f);
			EngineLoop.RunSeconds(1f);
		}

		[Fact]
		public void WallPlacedOnTheGroundSurvivesSaveAndReload()
		{
			Game.NewGame("Creative");
			int mark = Game.Errors.Count;
			// Placing with a level view (pitch 0) must add no block and keep the single item held.
			Assert.Null(Place(20, 0f));
			Assert.Equal(1, Count(20));

			LifeBlock wall = Place(20, -1f);
			Assert.Equal(110, wall.Model.Data.HashId);
			Assert.Equal(0, Count(20));
			Vector3 at = wall.transform.position;

			SaveAndReload();
			LifeBlock loaded = Chunk().Creature.blocks.Single(b => b.Model.Data.HashId == 110);
			// The reloaded block must sit within 0.01 of where it was placed.
			Assert.True(Vector3.Distance(at, loaded.transform.position) < 0.01f);
			Assert.Empty(ErrorsSince(mark));
		}

		[Fact]
		public void FenceSnapsToAThreeUnitGrid()
		{
			Game.NewGame("Creative");
			LifeBlock fence = Place(22);
			// Measures the position in the plane block's local space. Each of x and z must be a
			// multiple of 3 to two decimals: 6.0 passes, while 4.5 fails because Round(1.5) * 3
			// gives 6.
			Vector3 p = Chunk().Creature.GetPlaneBlock().transform.InverseTransformPoint(fence.transform.position);
			Assert.Equal(Mathf.Round(p.x / 3f) * 3f, p.x, 2);
			Assert.Equal(Mathf.Round(p.z / 3f) * 3f, p.z, 2);
		}

		[Fact]
		public void DoorOpensAndClosesWithE()
		{
			Game.NewGame("Creative");
			LifeBlock door = Place(23);
			DoorHelper leaf = door.GetComponentInChildren<DoorHelper>();

			// The first E swings the leaf to 90 degrees. After moving with W, a second E closes it
			// back to 0.
			Game.Do("key E", 1f);
			Assert.False(door.GetComponent<DoorInteraction>().closed);
			Assert.Equal(90f, leaf.angle);

			Game.Do("key W 0.5", 1f);
			Game.Do("key E", 1f);
			Assert.True(door.GetComponent<DoorInteraction>().closed);
			Assert.Equal(0f, leaf.angle);
		}

		[Fact]
		public void WorkbenchCraftsItsRecipesUntilThePlayerWalksAway()
		{
			Game.NewGame("Adventure");
			// Four of item 30 are held before crafting, and the craft must use them all (count 0
			// afterwards).
			for (int i = 0; i < 4; i++) Inv.PickUpItem(30, 10f);
			Place(24);
			Game.Do("key E", 1f);
			Assert.True(App.UI.Inventory.Visible);
			Assert.Equal(ItemRecipeDefinition.RequiredCraftingStructure.Workbench, App.UI.Crafting.ActiveMode);

			ClickSlot(App.UI.Crafting, x => x.ItemId == 26);
			Assert.Equal(26, Inv.cursorItem.ItemId);
			Assert.Equal(0, Count(30));

			// Moving the player 5 units along x and running a second must close the crafting
			// inventory.
			App.LocalPlayer.transform.position += new Vector3(5f, 0f, 0f);
			EngineLoop.RunSeconds(1f);
			Assert.False(App.UI.Inventory.Visible);
		}

		[Fact]
		public void FurnaceRoastsBerriesUntilThePlayerWalksAway()
		{
			Game.NewGame("Adventure");
			Inv.PickUpItem(40, 10f);
			Inv.PickUpItem(40, 10f);
			Inv.PickUpItem(30, 10f);
			Place(25);
			Game.Do("key E", 1f);
			Assert.Equal(ItemRecipeDefinition.RequiredCraftingStructure.Stove, App.UI.Crafting.ActiveMode);
			// Stove mode must list exactly one recipe result.
			Assert.Equal(new[] { 41 }, App.UI.Crafting.GetComponentsInChildren<InventorySlot>().Select(x => x.Item.ItemId).ToArray());

			ClickSlot(App.UI.Crafting, x => x.ItemId == 41);
			Assert.Equal(41, Inv.cursorItem.ItemId);
			Assert.Equal(0, Count(40));

			App.LocalPlayer.transform.position += new Vector3(5f, 0f, 0f);
			EngineLoop.RunSeconds(1f);
			Assert.False(App.UI.Inventory.Visible);
			Game.Do("key I");
			Assert.True(App.UI.Inventory.Visible);
			Assert.Equal(ItemRecipeDefinition.RequiredCraftingStructure.None, App.UI.Crafting.ActiveMode);
		}

		[Fact]
		public void ChestKeepsItsItemsThroughSaveAndReload()
		{
			Game.NewGame("Creative");
			Inv.PickUpItem(40, 10f);
			LifeBlock chest = Place(26);
			Game.Do("key E", 1f);
			Assert.True(App.UI.OtherInventory.Visible);

			// The first click takes the item from the hotbar and the second drops it into the
			// chest's slot 3.
			ClickSlot(App.UI.Hotbar, x => x.ItemId == 40);
			ClickSlot(App.UI.OtherInventory, x => x.SlotIndex == 3);
			Assert.Equal(40, chest.GetComponent<Inventory>().inventoryItems[3].ItemId);
			Assert.Equal(0, Count(40));
			Game.Do("key Escape");

			SaveAndReload();
			// After the reload, the chunk's only lifeblock controller must be the chest.
			Assert.Equal(40, Chunk().LifeblockControllers.Single().lifeblock.GetComponent<Inventory>().inventoryItems[3].ItemId);
		}

		[Fact]
		public void TreeSeedGrowsATreeThatTheAxeChopsIntoWood()
		{
			Game.NewGame("Creative");
			int mark = Game.Errors.Count;
			Equip(61);
			// A click with the starting view must plant nothing and keep the seed; only after
			// looking down by 0.3 does the click plant tree 0.
			Game.Do("key Mouse0", 1f);
			Assert.Equal(0, Chunk().treeCount);
			Assert.Equal(1, Count(61));

			Look(-0.3f);
			Game.Do("key Mouse0", 1f);
			Creature tree = Chunk().GetTree(0);
			Assert.NotNull(tree);
			Assert.Equal(0, Count(61));

			// The axe is equipped with durability 100. The tree must survive one hit and be gone
			// after the second, leaving an item 30 entity.
			Equip(172, 100f);
			Look(0.3f);
			Game.Do("key Mouse0", 1.2f);
			Assert.NotNull(Chunk().GetTree(0));
			Game.Do("key Mouse0", 1.2f);
			Assert.Null(Chunk().GetTree(0));
			Assert.Contains(App.ChunkManager.entities.OfType<ItemEntity>(), x => x.ItemDefinitionRef.id == 30);

			Look(-1f);
			Game.Do("key Mouse0", 1.2f);
			Assert.Equal("Tilled Ground", Chunk().GetBreakableEntity(0).data.name);
			Assert.Empty(ErrorsSince(mark));
		}

		[Fact]
		public void BushFruitRegrowsIsHarvestedWithEAndTheAxeBreaksTheBush()
		{
			Game.NewGame("Creative");
			Equip(62);
			Look(-0.3f);
			Game.Do("key Mouse0", 1f);
			BreakableEntityController bush = Chunk().GetBreakableEntity(0);
			FruitInteraction fruit = bush.GetComponentInChildren<FruitInteraction>();
			Assert.True(bush.isFood);

			// Setting timeToSpawn to 0 makes the fruit available without waiting. E then harvests
			// it into one item 40.
			fruit.timeToSpawn = 0f;
			Game.Do("key W 1", 1.5f);
			Assert.True(fruit.FruitAvailable);
			Game.Do("key E", 0.5f);
			Assert.False(fruit.FruitAvailable);
			Assert.Equal(1, Count(40));

			Equip(172, 100f);
			Look(-0.5f);
			Game.Do("key Mouse0", 0f);
			// Waits up to 3 seconds for the bush to go. Either item 31 or item 40 counts as its
			// drop.
			Game.Until(() => Chunk().GetBreakableEntity(0) == null, 3f);
			Assert.Contains(App.ChunkManager.entities.OfType<ItemEntity>(), x => x.ItemDefinitionRef.id == 31 || x.ItemDefinitionRef.id == 40);
		}

		[Fact]
		public void BodyBlockOpensAnEditOrbThenGrowsAndShrinksTheCreatureInIt()
		{
			Game.NewGame("Creative");
			int mark = Game.Errors.Count;
			for (int i = 0; i < 3; i++) Inv.PickUpItem(1, 10f);
			Equip(1);
			// Three items are held before the click, and the click that opens edit mode must leave
			// the count at 3.
			Game.Do("key Mouse0", 1.5f);
			Assert.True(App.LocalPlayer.editMode);
			Assert.Equal(3, Count(1));
			CreatureController creature = UnityEngine.Object.FindObjectsOfType<CreatureController>().Single();
			Assert.True(creature.Creature.HeartMode());

			LookAt(creature.transform.position);
			Game.Do("key Mouse0", 1f);
			Game.Do("key Mouse0", 1f);
			// The two clicks on the creature must each add a block with HashId 2, using two items.
			Assert.Equal(new[] { 2, 2 }, creature.Creature.blocks.Select(b => b.Model.Data.HashId).ToArray());
			Assert.Equal(1, Count(1));

			LookAt(creature.Creature.blocks.OrderBy(b => Vector3.Distance(b.transform.position, Camera.main.transform.position)).First().transform.position);
			// Mouse1 on the block nearest the camera must remove it, leaving one block and an item
			// 1 entity.
			Game.Do("key Mouse1", 1.5f);
			Assert.Single(creature.Creature.blocks);
			Assert.Contains(App.ChunkManager.entities.OfType<ItemEntity>(), x => x.ItemDefinitionRef.id == 1);
			Assert.Empty(ErrorsSince(mark));
		}
	}
}
