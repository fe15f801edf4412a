/*
 * Movement, survival and death tests for the local player, each of which builds a new world
 * through the shared game helpers and checks the player's motor, attributes and state. OnGround
 * gives every test the same start, standing on solid ground at the spawn point. Speed measures
 * only horizontal speed, so jumps and falls do not change the walking checks, and Get reads an
 * attribute value.
 */
using jalbevik.creatures;
using jalbevik.creatures.entity;
using UnityEngine;
using Xunit;
using State = jalbevik.creatures.entity.PlayerController.ControllerState;
using Attr = jalbevik.creatures.entity.AttributeSystem.AttributeType;

namespace Tests
{
	public class PlayerTests
	{
		// a new world with the player standing on the ground at the spawn point (shift ends a hover)
		static PlayerController OnGround(string mode)
		{
			Game.NewGame(mode);
			PlayerController p = App.LocalPlayer;
			p.transform.position = App.ChunkManager.spawnPosition;
			Game.Do("key LeftShift 0.5", 0.8f);
			// Every test starts from this grounded state, so a failure here means the test never
			// got to its real checks.
			Assert.True(p.motor.Grounded);
			return p;
		}

		/// <summary>
		/// The vertical component is dropped, so for example a velocity of (3, -9, 0) gives a speed
		/// of 3.
		/// </summary>
		static float Speed(PlayerController p) { Vector3 v = p.motor.MovementVelocity; return new Vector2(v.x, v.z).magnitude; }
		static float Get(PlayerController p, Attr a) { return p.attributeSystem.GetValue(a); }

		[Fact]
		public void WalksJumpsAndSprintsOnTheGround()
		{
			PlayerController p = OnGround("Adventure");
			float ground = p.transform.position.y;
			Vector3 a = p.transform.position;
			Game.Do("key W 1", 0.9f);
			// The speed is read while W is still held, and the 3.2 to 3.8 range is the walking
			// speed that the zero-energy test also expects.
			Assert.InRange(Speed(p), 3.2f, 3.8f);
			// Movement is turned into the player's local axes, so forward shows up as positive z
			// whichever way the spawn faces.
			Assert.True(p.transform.InverseTransformDirection(p.transform.position - a).z > 1.5f);
			Game.Do("wait 0", 0.4f);
			foreach (string key in new[] { "S", "A", "D" })
			{
				a = p.transform.position;
				Game.Do("key " + key + " 0.5", 0.8f);
				Vector3 moved = p.transform.InverseTransformDirection(p.transform.position - a);
				Assert.True(key == "S" ? moved.z < -0.5f : key == "A" ? moved.x < -0.5f : moved.x > 0.5f, key + " moved " + moved);
			}
			Assert.True(p.motor.Grounded);
			// The third argument to Assert.Equal is a number of decimal places, so this allows
			// small differences in height.
			Assert.Equal(ground, p.transform.position.y, 1);

			Game.Do("key Space", 0.3f);
			Assert.False(p.motor.Grounded);
			Assert.True(p.transform.position.y > ground + 1f);
			Game.Do("wait 0", 0.7f);
			Assert.True(p.motor.Grounded);
			Assert.Equal(ground, p.transform.position.y, 1);

			// Shift is pressed with no frames run, so it is still held when W starts, and the two
			// together make a sprint.
			Game.Do("key LeftShift 2", 0f);
			Game.Do("key W 2", 1.8f);
			Assert.True(Speed(p) > 5f, "sprint speed " + Speed(p));
			// Sprinting spends stamina, while health stays full.
			Assert.True(Get(p, Attr.Stamina) < 95f, "stamina " + Get(p, Attr.Stamina));
			Assert.Equal(100f, p.Health);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void CreativeJumpHoversShiftSinksAndHungerStaysFull()
		{
			PlayerController p = OnGround("Creative");
			float ground = p.transform.position.y;
			// In Creative, holding jump for 1.2 s rises into hover mode.
			Game.Do("key Space 1.2", 1.8f);
			Assert.True(p.motor.hoverMode);
			Assert.True(p.transform.position.y > ground + 3f);
			float high = p.transform.position.y;
			Game.Do("wait 0", 0.5f);
			// With no keys held, hover keeps the player at the same height.
			Assert.Equal(high, p.transform.position.y, 1);
			Game.Do("key LeftShift 2", 2f);
			Assert.True(p.motor.Grounded);
			Assert.False(p.motor.hoverMode);
			Assert.Equal(100f, p.Health);
			Assert.Equal(100f, Get(p, Attr.Energy));
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void FallDamageGrowsWithTheLandingSpeedWithoutAFlinch()
		{
			PlayerController p = OnGround("Adventure");
			// A 3 m drop lands too slowly to cause damage.
			p.transform.position += Vector3.up * 3f;
			Game.Do("wait 0", 1.5f);
			Assert.True(p.motor.Grounded);
			Assert.Equal(100f, p.Health);

			// landing at about 28 m/s: (28 - 12) / 38 * 100
			p.transform.position += Vector3.up * 20f;
			Game.Do("wait 0", 2f);
			Assert.True(p.motor.Grounded);
			// The existing formula gives 16 / 38 × 100 ≈ 42 damage, leaving about 58 health,
			// within this range.
			Assert.InRange(p.Health, 53f, 61f);
			// A landing that hurts does not switch the player into the Hit state.
			Assert.Equal(State.Default, p.ActiveState);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void DiesAtZeroHealthThenRespawnsAtTheSpawnPointRestored()
		{
			PlayerController p = OnGround("Adventure");
			// The player is moved away from the spawn first, so the respawn check can tell a
			// return to spawn apart from staying put.
			p.transform.position += Vector3.right * 5f;
			// Energy is lowered here so the test can check later that respawning restores it.
			p.attributeSystem.SetValue(Attr.Energy, 40f);
			p.TakeDamage(null, 30f);
			Assert.Equal(State.Hit, p.ActiveState);
			// Ordinary damage passes through Hit and returns to Default within two seconds.
			Game.Until(() => p.ActiveState == State.Default, 2f);
			Assert.Equal(70f, p.Health);

			p.TakeDamage(null, 70f);
			Game.Do("wait 0", 0.1f);
			Assert.Equal(State.Dying, p.ActiveState);
			Assert.Contains(p.name + " died", GameObject.Find(Game.Canvas + "Messages/Log").GetComponent<UnityEngine.UI.Text>().text);
			Game.Until(() => p.ActiveState == State.Dead, 3f);
			Assert.False(p.ControllerActive);
			Assert.True(p.ragdoll.ragdolled);
			Vector3 body = p.transform.position;
			// Holding W on a dead, ragdolled body must not move it sideways.
			Game.Do("key W 1", 6f);
			Assert.Equal(State.Dead, p.ActiveState);
			Assert.True(Vector2.Distance(new Vector2(body.x, body.z), new Vector2(p.transform.position.x, p.transform.position.z)) < 0.05f);

			Game.Until(() => p.ActiveState == State.Default, 2f);
			Assert.True(p.ControllerActive);
			Assert.False(p.ragdoll.ragdolled);
			Assert.Equal(100f, p.Health);
			Assert.True(Get(p, Attr.Energy) > 99f);
			Vector3 spawn = App.ChunkManager.spawnPosition;
			Assert.True(Vector2.Distance(new Vector2(spawn.x, spawn.z), new Vector2(p.transform.position.x, p.transform.position.z)) < 0.1f);
			// After respawning, the height is checked to lie between the water level and the spawn
			// height.
			Assert.InRange(p.transform.position.y, App.WaterLevel, spawn.y);
			Vector3 a = p.transform.position;
			Game.Do("key W 1", 1.2f);
			Assert.True(Vector3.Distance(a, p.transform.position) > 2f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void FatalFallSkipsTheDyingAnimationAndCreativeClearsTheInventoryWithoutASack()
		{
			PlayerController p = OnGround("Creative");
			p.inventory.PickUpItem(32, 10f);
			// An 80 m drop is enough to be fatal, and the state goes straight to Dead without
			// passing through Dying.
			p.transform.position += Vector3.up * 80f;
			Game.Until(() => p.Health == 0f, 4f);
			Assert.Equal(State.Dead, p.ActiveState);
			// An item id of 0 marks an empty slot, so every slot must be empty.
			Assert.All(p.inventory.inventoryItems, i => Assert.Equal(0, i.ItemId));
			EngineLoop.RunSeconds(0.5f);
			// Half a second is allowed for anything dropped to appear, and no chest entity may
			// show up.
			Assert.Empty(Object.FindObjectsOfType<ChestEntity>());
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void WadesIntoTheLakeBesideTheSpawnAndDrownsStayingUnderInAdventure()
		{
			PlayerController p = OnGround("Adventure");
			// Only z is changed, so the player walks forward into the water beside the spawn.
			p.transform.position = new Vector3(p.transform.position.x, p.transform.position.y, 97f);
			Game.Do("key W 8", 7f);
			Assert.True(p.transform.position.z > 105f);
			// At the surface the player hovers and treads water without counting as underwater.
			Assert.True(p.motor.hoverMode && p.animator.GetBool(PlayerController.treadingWaterBool));
			Assert.False(p.animator.GetBool(PlayerController.underWaterBool));

			Game.Do("key LeftShift 3", 0f);
			Game.Until(() => p.animator.GetBool(PlayerController.underWaterBool), 3f);
			// The player has spent 19.5 s fully underwater without any damage, and damage appears
			// within the next 2 s.
			Game.Do("wait 0", 19.5f);
			Assert.Equal(100f, p.Health);
			Game.Do("wait 0", 2f);
			Assert.InRange(p.Health, 70f, 90f);
			Game.Do("key Space 3", 3.5f);
			float health = p.Health;
			Game.Do("wait 0", 3f);
			// Once the player is back at the surface, health no longer falls.
			Assert.True(p.Health >= health);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void HungerDrainsInAdventureAndAnEmptyStomachStopsSprinting()
		{
			PlayerController p = OnGround("Adventure");
			float energy = Get(p, Attr.Energy);
			Game.Do("wait 0", 2f);
			// Two seconds of play drain between 0.1 and 0.3 energy in Adventure.
			Assert.InRange(energy - Get(p, Attr.Energy), 0.1f, 0.3f);

			p.attributeSystem.SetValue(Attr.Energy, 0f);
			Game.Do("key LeftShift 2", 0f);
			Game.Do("key W 2", 1.8f);
			// With energy at zero, shift and W together give only walking speed.
			Assert.InRange(Speed(p), 3.2f, 3.8f);
			Assert.Empty(Game.Errors);
		}
	}
}
