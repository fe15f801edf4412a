/*
 * Exercises held items in one shared Adventure world: throwing, dropping and picking up, bombs,
 * ranged weapons, striking, petting, eating, leashes, whistle, egg and saddle, a slot switch made
 * during an action, and the loot bag left on death. The constructor resets the world before each
 * test. Hold gives an item and selects it with a number key. Creature places a stationary creature
 * straight ahead along the level look direction so that strikes and throws reach it. Idle waits
 * until the arms are free before the next press, and Spawned waits for a thrown or dropped entity
 * to appear.
 */
using System.Linq;
using BeardedManStudios.Network;
using jalbevik.creatures;
using jalbevik.creatures.ai;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.items;
using UnityEngine;
using Xunit;
using State = jalbevik.creatures.entity.PlayerController.ControllerState;

namespace Tests
{
	// One Adventure world for all item tests; each test starts from an empty inventory and no spawned entities.
	public class ItemWorld
	{
		/// <summary>
		/// xUnit builds this fixture once for the class, so the Adventure game started here is
		/// shared by every test in ItemTests.
		/// </summary>
		public ItemWorld() { Game.NewGame("Adventure"); }
	}

	public class ItemTests : IClassFixture<ItemWorld>
	{
		const int None = 0, Saddle = 10, Stone = 32, Berry = 40, Ball = 50, Bomb = 51, Leash = 52, Egg = 53, Whistle = 54,
			Slingshot = 55, Rock = 56, Blowpipe = 57, Dart = 58;

		static PlayerController P { get { return App.LocalPlayer; } }
		static EquippedItemController Held { get { return P.inventory.EquippedItem; } }
		static InventoryItem Slot(int i) { return P.inventory.inventoryItems[i]; }
		static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

		/// <summary>
		/// Runs before each test. It waits for the player to return to the default state, destroys
		/// every item entity and creature, resets species memory, empties the inventory and sets
		/// health to 100. It then runs 0.2 seconds and clears logged errors, so each test's final
		/// error check covers only its own steps.
		/// </summary>
		public ItemTests(ItemWorld world)
		{
			Game.Until(() => P.ActiveState == State.Default, 20f);
			foreach (ItemEntity e in All<ItemEntity>()) Networking.Destroy(e);
			foreach (CreatureController c in All<CreatureController>()) Networking.Destroy(c);
			SpeciesMemory.Reset();
			P.inventory.ClearItems();
			P.attributeSystem.SetValue(AttributeSystem.AttributeType.Health, 100f);
			EngineLoop.RunSeconds(0.2f);
			Game.Errors.Clear();
		}

		// puts n of the item in the slot (0-based) and selects it on the hotbar
		static void Hold(int slot, int id, int n = 1)
		{
			Idle();
			// Durability comes from the item definition; slot 0 is selected with Alpha1, slot 1
			// with Alpha2, and so on.
			Slot(slot).ConfigureItem(id, n, App.GameData.ItemManager.GetItemById(id).durability);
			Game.Do("key Alpha" + (slot + 1), 0.3f);
			Assert.Equal(id, Held.currentItem.id);
		}

		static Vector3 Look { get { return P.CameraRotation * Vector3.forward; } }

		// a creature standing d metres ahead; it stays put (no AI steering) unless a test moves it
		static CreatureController Creature(float d)
		{
			CreatureController c = null;
			// The creature is placed d metres along the horizontal projection of the look
			// direction. Setting PlayerControlled is what keeps its AI from steering it, and the
			// half-second run lets it settle.
			App.EntityFactory.AddTestCreature(P.transform.position + Vector3.ProjectOnPlane(Look, Vector3.up).normalized * d, true, x => c = x);
			Game.Until(() => c != null, 5f);
			c.PlayerControlled = true;
			EngineLoop.RunSeconds(0.5f);
			return c;
		}

		static void Befriend(CreatureController c)
		{
			// Adds a pet interaction weighted twenty times the normal pet weight, which raises the
			// creature's friend index for the player.
			c.empathicIntelligence.AddInteraction(P, InteractionType.PetByEntity, EmpathicIntelligence.PetWeight * 20);
		}

		static T Spawned<T>(float seconds = 2f) where T : ItemEntity
		{
			// Waits up to the timeout and returns the first entity of that type; FindObjectsOfType
			// guarantees no order, so the tests call this only where one such entity is expected.
			Game.Until(() => All<T>().Length > 0, seconds);
			return All<T>()[0];
		}

		// the action is over and the arms layer has blended back, so the next press is taken
		static void Idle() { Game.Until(() => P.ActiveState == State.Default && !Held.itemInUse && !P.animator.IsInTransition(1), 5f); }

		// a typed click on the grid's slot for that inventory index
		static void ClickSlot(Component grid, int index)
		{
			Game.Click(grid.GetComponentsInChildren<InventorySlot>().First(x => x.Item.SlotIndex == index));
		}

		/// <summary>
		/// Horizontal speed only, so the vertical part of a throw does not affect the check.
		/// </summary>
		static float Flat(Vector3 v) { return new Vector2(v.x, v.z).magnitude; }

		[Fact]
		public void BallIsThrownAlongTheLookAtFullOrHalfPower()
		{
			// A second ball waits in slot 1 for the half-power throw.
			Slot(1).ConfigureItem(Ball, 1, 10f);
			Hold(0, Ball);
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(State.Throw, P.ActiveState);
			ItemEntity ball = Spawned<ItemEntity>();
			// A left click throws at 15 m/s horizontally, within 5 degrees of the level look
			// direction. A right click from slot 1 throws at half that, 7.5 m/s. Each throw
			// empties its single-item slot.
			Assert.Equal(15f, Flat(ball.rigidbody.velocity), 1);
			Assert.True(Vector3.Angle(Vector3.ProjectOnPlane(ball.rigidbody.velocity, Vector3.up), Vector3.ProjectOnPlane(Look, Vector3.up)) < 5f);
			Idle();
			Assert.Equal(None, Slot(0).ItemId);

			Game.Do("key Alpha2", 0.3f);
			Game.Do("key Mouse1", 0.1f);
			Game.Until(() => All<ItemEntity>().Length == 2, 2f);
			Assert.Equal(7.5f, Flat(All<ItemEntity>().First(e => e != ball).rigidbody.velocity), 1);
			Idle();
			Assert.Equal(None, Slot(1).ItemId);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void DroppedItemComesBackByAutoPickupOrWithInteract()
		{
			// Q with an empty hand spawns nothing.
			Hold(0, None);
			Game.Do("key Q");
			Assert.Empty(All<ItemEntity>());

			Hold(0, Berry, 2);
			// Dropping one of two berries leaves one. E right after the drop does not take it
			// back, but with auto-pickup on, the berry entity is destroyed within three seconds
			// and the stack is back to 2.
			Game.Do("key Q", 0.2f);
			ItemEntity berry = Spawned<ItemEntity>();
			Assert.Equal(1, Slot(0).Instances);
			Game.Do("key E");
			Assert.Equal(1, Slot(0).Instances);
			Game.Until(() => berry == null, 3f);
			Assert.Equal(2, Slot(0).Instances);

			// With auto-pickup off, a dropped item only enters the interaction list and stays
			// until E. The first drop is removed by hand so the second is the only candidate, and
			// E then takes it back into the emptied slot.
			App.Settings.AutoPickup = false;
			try
			{
				Game.Do("key Q", 0.2f);
				ItemEntity taken = Spawned<ItemEntity>();
				Game.Until(() => P.interactions.Contains(taken), 3f);
				Networking.Destroy(taken);
				Game.Do("key Q", 0.2f);
				berry = Spawned<ItemEntity>();
				Game.Until(() => P.interactions.Contains(berry), 3f);
				EngineLoop.RunSeconds(0.2f);
				Assert.Equal(None, Slot(0).ItemId);
				Game.Do("key E");
				Assert.Equal(1, Slot(0).Instances);
				Assert.True(berry == null);
			}
			finally { App.Settings.AutoPickup = true; }
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ThrownBombExplodesAfterTwoSecondsHurtingByDistance()
		{
			// A right click throws one of two bombs; the wait loop keeps the bomb's last position
			// until it is destroyed.
			Hold(0, Bomb, 2);
			Game.Do("key Mouse1", 0.1f);
			BombEntity bomb = Spawned<BombEntity>();
			float thrown = Time.time;
			Vector3 at = bomb.transform.position;
			Game.Until(() => { if (bomb != null) at = bomb.transform.position; return bomb == null; }, 4f);
			// The fuse is checked to the nearest second: the bomb is gone 2 seconds after the
			// throw.
			Assert.Equal(2f, Time.time - thrown, 0);
			Assert.Equal(1, Slot(0).Instances);
			// Expected damage falls linearly with the distance from the blast to the nearest point
			// of the player's collider: 200 at 0 m and none from 8 m. At 6 m, 200 × (1 − 0.75) =
			// 50, so health is expected near 50, within 1.5.
			float distance = Vector3.Distance(P.CollisionCollider.ClosestPointOnBounds(at), at);
			Assert.True(P.Health < 100f);
			Assert.InRange(P.Health - (100f - 200f * (1f - Mathf.Clamp01(distance / 8f))), -1.5f, 1.5f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void SlingshotRockFliesAsFastAsThePullAndHurtsByImpactSpeed()
		{
			CreatureController target = Creature(4f);
			float health = target.Health;
			Slot(1).ConfigureItem(Rock, 3, 10f);
			Hold(0, Slingshot);
			// Mouse0 held for one second pulls the slingshot. On release one rock leaves the stack
			// (3 to 2) as a slingshot projectile, and the hit costs the creature 15 to 22 health.
			Game.Do("key Mouse0 1", 0.5f);
			Assert.Equal(State.PullSlingshot, P.ActiveState);
			Game.Do("wait 0", 0.6f);
			Assert.Equal(2, Slot(1).Instances);
			Assert.IsType<SlingShotProjectileEntity>(Spawned<ItemEntity>());
			Idle();
			Game.Until(() => target.Health < health, 2f);
			Assert.InRange(health - target.Health, 15f, 22f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void BlowpipeShootsADartThatHurtsACreature()
		{
			CreatureController target = Creature(4f);
			float health = target.Health;
			Slot(1).ConfigureItem(Dart, 2, 10f);
			Hold(0, Blowpipe);
			// One click blows a dart, using one of the two, and the dart costs the creature 25 to
			// 32 health.
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(State.BlowDart, P.ActiveState);
			Game.Until(() => Slot(1).Instances == 1, 2f);
			Game.Until(() => target.Health < health, 2f);
			Assert.InRange(health - target.Health, 25f, 32f);
			Idle();
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void RangedWeaponsDoNothingWithoutAmmo()
		{
			// Neither weapon finds ammo in the inventory, so the presses leave the player in the
			// default state with nothing spawned.
			Hold(0, Slingshot);
			Game.Do("key Mouse0 1", 1.2f);
			Hold(1, Blowpipe);
			Game.Do("key Mouse0", 1f);
			Assert.Equal(State.Default, P.ActiveState);
			Assert.False(Held.itemInUse);
			Assert.Empty(All<ItemEntity>());
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void StoneStrikeHurtsTheCreatureInReachAndWearsTheStone()
		{
			// A swing that hits nothing leaves durability at 10. A hit on the creature 2 m ahead
			// costs it 7 to 8 health and costs the stone 1.5 durability.
			Hold(0, Stone);
			Game.Do("key Mouse0", 1.2f);
			Idle();
			Assert.Equal(10f, Slot(0).Durability);

			CreatureController target = Creature(2f);
			float health = target.Health;
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(State.Swing, P.ActiveState);
			Idle();
			Assert.InRange(health - target.Health, 7f, 8f);
			Assert.Equal(8.5f, Slot(0).Durability);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void EmptyHandPetsAndSlapsACreature()
		{
			// A right click with an empty hand scratches the creature and raises its friend index;
			// a left click swings and costs it 4 to 5 health.
			CreatureController target = Creature(2f);
			Befriend(target);
			float liking = target.empathicIntelligence.FriendIndex(P);
			Hold(0, None);
			Game.Do("key Mouse1", 0.1f);
			Assert.Equal(State.Scratch, P.ActiveState);
			Idle();
			Assert.True(target.empathicIntelligence.FriendIndex(P) > liking);

			float health = target.Health;
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(State.Swing, P.ActiveState);
			Idle();
			Assert.InRange(health - target.Health, 4f, 5f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void EatingRestoresHungerInAdventureAndHealthInCreative()
		{
			// Energy of 50 plus one berry gives 60 in Adventure.
			P.attributeSystem.SetValue(AttributeSystem.AttributeType.Energy, 50f);
			Hold(0, Berry, 2);
			Game.Do("key Mouse1", 0.1f);
			Assert.Equal(State.Eat, P.ActiveState);
			Idle();
			Assert.Equal(60f, P.attributeSystem.GetValue(AttributeSystem.AttributeType.Energy), 0);
			Assert.Equal(1, Slot(0).Instances);

			// Creative turns health recharge on and its drain off, and going back does not undo it
			Attribute health = P.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health);
			bool recharge = health.RechargeOn, drain = health.DiminishOn;
			App.GameplayMode = App.GameplayType.Creative;
			try
			{
				// In Creative the next berry leaves energy alone, lifts health from 50 to at least
				// 60 and uses up the stack.
				float energy = P.attributeSystem.GetValue(AttributeSystem.AttributeType.Energy);
				P.attributeSystem.SetValue(AttributeSystem.AttributeType.Health, 50f);
				Game.Do("key Mouse1", 0.1f);
				Idle();
				Assert.Equal(energy, P.attributeSystem.GetValue(AttributeSystem.AttributeType.Energy));
				Assert.True(P.Health >= 60f);
				Assert.Equal(None, Slot(0).ItemId);
			}
			finally
			{
				App.GameplayMode = App.GameplayType.Adventure;
				health.RechargeOn = recharge;
				health.DiminishOn = drain;
			}
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void LeashLeadsACreatureUntilLetGo()
		{
			// Leashing draws one LineRenderer on the player. Walking backwards for 2 seconds pulls
			// the creature more than 1 m while it stays 4 to 7 m away, and the pull wears the
			// leash below its full 120 durability.
			CreatureController target = Creature(3f);
			Hold(0, Leash);
			Game.Do("key Mouse0", 0.5f);
			Assert.Single(P.GetComponentsInChildren<LineRenderer>());
			Vector3 from = target.transform.position;
			Game.Do("key S 2", 2.5f);
			Assert.True(Vector3.Distance(from, target.transform.position) > 1f);
			Assert.InRange(Vector3.Distance(P.transform.position, target.transform.position), 4f, 7f);
			Assert.True(Slot(0).Durability < 120f);

			Idle();
			// A right click lets go: the line disappears and the creature's PlayerControlled flag
			// is cleared.
			Game.Do("key Mouse1", 0.3f);
			Assert.Empty(P.GetComponentsInChildren<LineRenderer>());
			Assert.False(target.PlayerControlled);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void LeashHoldsOneCreaturePerLeashInTheStackAndAWornOneLetsGo()
		{
			// Each leash in the stack holds one creature. Turning with Mouse X aims at a fresh
			// spot for the second creature; with one leash the click on it adds no line, and with
			// two leashes it does.
			Creature(3f);
			Hold(0, Leash);
			Game.Do("key Mouse0", 0.3f);
			Idle();
			Game.Do("axis \"Mouse X\" 1 0.5", 0.6f);
			Creature(3f);
			Game.Do("key Mouse0", 0.3f);
			Idle();
			Assert.Single(P.GetComponentsInChildren<LineRenderer>());
			Slot(0).Instances = 2;
			Game.Do("key Mouse0", 0.3f);
			Idle();
			Assert.Equal(2, P.GetComponentsInChildren<LineRenderer>().Length);

			// Wearing durability down to 0.1 uses up one leash: the stack drops to 1, durability
			// refills to 120 and one creature is let go. Wearing the last leash out empties the
			// slot and removes every line.
			Slot(0).Durability = 0.1f;
			Game.Do("wait 0", 0.3f);
			Assert.Equal(1, Slot(0).Instances);
			Assert.Equal(120f, Slot(0).Durability, 0);
			Assert.Single(P.GetComponentsInChildren<LineRenderer>());
			Slot(0).Durability = 0.1f;
			Game.Do("wait 0", 0.3f);
			Assert.Equal(None, Slot(0).ItemId);
			Assert.Empty(P.GetComponentsInChildren<LineRenderer>());
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void WhistleCallsFriendsOnOnePressAndSendsThemOnTwo()
		{
			// A single press makes the friend follow the player only after a delay, with no
			// command at 0.1 s and Follow by 1.3 s; two quick presses send it to a position
			// instead.
			CreatureController pet = Creature(5f);
			Befriend(pet);
			Hold(0, Whistle);
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(CreatureAI.AICommand.None, pet.ai.ActiveCommand);
			Game.Do("wait 0", 1.2f);
			Assert.Equal(CreatureAI.AICommand.Follow, pet.ai.ActiveCommand);
			Assert.Same(P, pet.ai.CommandingEntity);
			Assert.Same(P, pet.ai.FriendEntity);

			Idle();
			Game.Do("key Mouse0", 0.1f);
			Game.Do("key Mouse0", 1.2f);
			Assert.Equal(CreatureAI.AICommand.GotoPosition, pet.ai.ActiveCommand);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ThrownEggHatchesACreatureWhereItLands()
		{
			// The thrown egg hatches a new creature more than 2 m from the player, and the slot
			// empties.
			Hold(0, Egg);
			int creatures = All<CreatureController>().Length;
			Game.Do("key Mouse0", 0.1f);
			Game.Until(() => All<CreatureController>().Length > creatures, 3f);
			Assert.All(All<CreatureController>(), c => Assert.True(Vector3.Distance(P.transform.position, c.transform.position) > 2f));
			Assert.Equal(None, Slot(0).ItemId);
			Idle();
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void SaddleAttachesToTheCreatureAheadAndIsUsedUpOnlyThen()
		{
			// With no creature ahead the click keeps both saddles. With one 3 m ahead the item is
			// briefly in use, the creature gains one body block whose KingdomHash is 4, and one
			// saddle is used.
			Hold(0, Saddle, 2);
			Game.Do("key Mouse0", 0.5f);
			Assert.Equal(2, Slot(0).Instances);

			CreatureController horse = Creature(3f);
			int blocks = horse.Creature.blocks.Count;
			Game.Do("key Mouse0", 0.1f);
			Assert.True(Held.itemInUse);
			Game.Do("wait 0", 0.3f);
			Assert.False(Held.itemInUse);
			Assert.Equal(blocks + 1, horse.Creature.blocks.Count);
			Assert.Equal(1, Slot(0).Instances);
			Assert.Contains(horse.Creature.blocks, b => b.Model.Data.KingdomHash == 4);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void StrikingASaddledCreatureKnocksTheSaddleOffInsteadOfHurting()
		{
			// An empty-hand swing at the saddled creature removes that block, drops the saddle as
			// an item entity and leaves its health no lower.
			CreatureController horse = Creature(3f);
			float health = horse.Health;
			Hold(0, Saddle);
			Game.Do("key Mouse0", 0.5f);
			int blocks = horse.Creature.blocks.Count;
			Hold(1, None);
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(State.Swing, P.ActiveState);
			Idle();
			Assert.Equal(blocks - 1, horse.Creature.blocks.Count);
			Assert.DoesNotContain(horse.Creature.blocks, b => b.Model.Data.KingdomHash == 4);
			Assert.Equal(Saddle, Spawned<ItemEntity>().ItemDefinitionRef.id);
			Assert.True(horse.Health >= health);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ActionInProgressIgnoresPressesAndDelaysTheItemSwap()
		{
			// During the throw, the Alpha2 switch is held over until the action ends and the
			// second click is ignored. The ball stays equipped, only one entity exists and the
			// berry is not eaten; after Idle the berry is equipped.
			Slot(1).ConfigureItem(Berry, 1, 10f);
			Hold(0, Ball);
			Game.Do("key Mouse0", 0.1f);
			Game.Do("key Alpha2", 0.2f);
			Game.Do("key Mouse0", 0.1f);
			Assert.Equal(Ball, Held.currentItem.id);
			Idle();
			Assert.Equal(Berry, Held.currentItem.id);
			Assert.Single(All<ItemEntity>());
			Assert.Equal(1, Slot(1).Instances);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void DyingInAdventureLeavesALootSackThatGoesWhenEmptied()
		{
			// Dying at the spawn position from 500 damage moves every slot into a chest entity at
			// the same indexes and empties the player's inventory.
			P.transform.position = App.ChunkManager.spawnPosition;
			Slot(3).ConfigureItem(Stone, 5, 10f);
			Slot(12).ConfigureItem(Berry, 2, 10f);
			P.TakeDamage(null, 500f);
			ChestEntity sack = Spawned<ChestEntity>(3f);
			Inventory loot = sack.GetComponent<Inventory>();
			Assert.Equal(5, loot.inventoryItems[3].Instances);
			Assert.Equal(Berry, loot.inventoryItems[12].ItemId);
			Assert.All(P.inventory.inventoryItems, i => Assert.Equal(None, i.ItemId));

			// After respawn, E on the sack opens it as Loot Bag. Moving slot 3 to hotbar slot 0
			// keeps the sack. Lifting the last stack, slot 12, removes the sack shortly after
			// while the berries stay on the cursor, and Escape closes the inventory.
			Game.Until(() => P.ActiveState == State.Default, 15f);
			Game.Until(() => P.interactions.Contains(sack), 2f);
			Game.Do("key E");
			Assert.True(App.UI.OtherInventory.gameObject.activeInHierarchy);
			Assert.Equal("Loot Bag", App.UI.OtherInventory.HeaderText.text);
			ClickSlot(App.UI.OtherInventory, 3);
			ClickSlot(App.UI.Hotbar, 0);
			Assert.Equal(5, Slot(0).Instances);
			Assert.True(sack != null);
			ClickSlot(App.UI.OtherInventory, 12);
			EngineLoop.RunSeconds(0.2f);
			Assert.True(sack == null);
			Assert.Equal(Berry, P.inventory.cursorItem.ItemId);
			Game.Do("key Escape");
			Assert.False(App.UI.Inventory.Visible);
			Assert.Empty(Game.Errors);
		}
	}
}



