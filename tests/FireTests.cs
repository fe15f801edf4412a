/*
 * Exercises fire items through the player's inventory, using BuildingTests helpers imported
 * statically to equip by item id, aim with Look and LookAt, place blocks and count items.
 * Something counts as burning when it carries a FireDamage component. Items start fire on what
 * they strike or on the player, and a bucket item filled at the lake puts the fire out. Two tests
 * check only the errors logged after the count taken when the game started.
 */
using System.Collections.Generic;
using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using UnityEngine;
using Xunit;
using static Tests.BuildingTests;

namespace Tests
{
	public class FireTests
	{
		/// <summary>
		/// Durability of the inventory slot that the equipped item occupies.
		/// </summary>
		static float Durability { get { return Inv.inventoryItems[Inv.EquippedItem.currentInventorySlot].Durability; } }
		/// <summary>
		/// Unity's null comparison also treats a destroyed component as null, so an object that has
		/// burned away reads as not burning.
		/// </summary>
		static bool Burning(Component c) { return c != null && c.GetComponent<FireDamage>() != null; }

		// a tree three units ahead; the player looks level at it again
		static LifeBlock PlantTree()
		{
			// Item 61 is placed while looking down, then the view is levelled; tree 0 of the
			// current chunk, the one just planted in a fresh world, gives its first block.
			Equip(61);
			Look(-0.3f);
			Game.Do("key Mouse0", 1f);
			Look(0.3f);
			return Chunk().GetTree(0).blocks[0];
		}

		[Fact]
		public void TorchLightsFlickersBurnsDownAndGoesOut()
		{
			Game.NewGame("Creative");
			int mark = Game.Errors.Count;
			Equip(27);
			GameObject torch = Inv.EquippedItem.characterGameObject;
			Light light = torch.GetComponentInChildren<Light>(true);
			Assert.False(light.enabled);

			// The light stays off until first use, then must come on within 3 seconds, along with
			// the effects object.
			Game.Do("key Mouse0", 0f);
			Game.Until(() => light.enabled, 3f);
			Assert.True(torch.transform.Find("Effects").gameObject.activeSelf);
			var seen = new HashSet<float>();
			// Over 60 frames the intensity stays between 1.05 and 1.65, which is 0.7 and 1.1 times
			// 1.5, and takes more than 10 distinct values.
			for (int i = 0; i < 60; i++)
			{
				EngineLoop.Step(1f / 60f);
				seen.Add(light.intensity);
				Assert.InRange(light.intensity, 1.5f * 0.7f, 1.5f * 1.1f);
			}
			Assert.True(seen.Count > 10);
			float durability = Durability;
			EngineLoop.RunSeconds(2f);
			// Two lit seconds must cost 0.1 durability, compared to two decimal places.
			Assert.Equal(durability - 0.1f, Durability, 2);

			Game.Do("key Mouse0", 1f);
			Assert.True(light.enabled);
			// Placing the item gives a block with hash id 117 and empties the stack, so the held
			// light and effects go off.
			LifeBlock placed = Place(27);
			Assert.Equal(117, placed.Model.Data.HashId);
			Assert.Equal(0, Count(27));
			Assert.False(light.enabled);
			Assert.False(torch.transform.Find("Effects").gameObject.activeSelf);
			Assert.Empty(ErrorsSince(mark));
		}

		[Fact]
		public void LitTorchSetsWhatItStrikesAlight()
		{
			Game.NewGame("Creative");
			LifeBlock trunk = PlantTree();
			Equip(27);
			Game.Do("key Mouse0", 2f);
			// Strikes up to eight times, 1.2 seconds apart, stopping as soon as the trunk burns.
			for (int i = 0; i < 8 && !Burning(trunk); i++) Game.Do("key Mouse1", 1.2f);
			Assert.True(Burning(trunk));
		}

		[Fact]
		public void LanternBurstsIntoFireAroundTheBlowAndIsUsedUp()
		{
			Game.NewGame("Creative");
			PlantTree();
			Equip(28);
			// One strike uses the item up and sets the player alight; the fire must go out within
			// 10 seconds and leave health between 40 and 60.
			Game.Do("key Mouse1", 1.2f);
			Assert.Equal(0, Count(28));
			Assert.True(Burning(App.LocalPlayer));

			Game.Until(() => !Burning(App.LocalPlayer), 10f);
			Assert.InRange(App.LocalPlayer.Health, 40f, 60f);
		}

		[Fact]
		public void FireSpreadsToWhatStaysNearIt()
		{
			Game.NewGame("Creative");
			PlantTree();
			Equip(28);
			Game.Do("key Mouse1", 0f);
			Game.Until(() => Burning(App.LocalPlayer), 2f);

			Equip(62);
			Look(-1f);
			Game.Do("key Mouse0", 0f);
			// The bush is placed at the burning player's feet; it must not catch before 1.5
			// seconds near the fire and must catch within 3.
			Game.Until(() => Chunk().GetBreakableEntity(0) != null, 1f);
			BreakableEntityController bush = Chunk().GetBreakableEntity(0);
			float near = Time.time;
			Game.Until(() => Burning(bush), 3f);
			Assert.True(Time.time - near >= 1.5f);
		}

		[Fact]
		public void BucketScoopsWaterAndPutsOutFire()
		{
			Game.NewGame("Creative");
			int mark = Game.Errors.Count;
			PlantTree();
			Transform player = App.LocalPlayer.transform;
			Vector3 spawn = player.position;
			// on the shore of the scene's lake, beside the spawn region, facing the water
			player.position = new Vector3(spawn.x, spawn.y, 102f);
			EngineLoop.RunSeconds(1f);

			Equip(59);
			// Used on land the empty item fills nothing; aimed at the water surface 2.5 units
			// ahead, it turns into one filled item.
			Game.Do("key Mouse0", 0.5f);
			Assert.Equal(0, Count(60));
			LookAt(new Vector3(player.position.x, App.WaterLevel, 104.5f));
			Game.Do("key Mouse0", 0.5f);
			Assert.Equal(1, Count(60));
			Assert.Equal(0, Count(59));

			player.position = spawn;
			EngineLoop.RunSeconds(0.5f);
			LookAt(Camera.main.transform.position + Vector3.forward * 10f);
			Equip(28);
			// Back at spawn and looking level, the player is set alight; the filled item puts the
			// fire out and becomes the empty one again.
			Game.Do("key Mouse1", 1.2f);
			Assert.True(Burning(App.LocalPlayer));
			Equip(60);
			Game.Do("key Mouse0", 0.5f);
			Assert.False(Burning(App.LocalPlayer));
			Assert.Equal(1, Count(59));
			Assert.Empty(ErrorsSince(mark));
		}
	}
}
