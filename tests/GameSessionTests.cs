/*
 * Checks whole-session flow: booting to the menu, hosting a creative world and saving it on quit,
 * and streaming regions out to their save files and back in as the player moves. The region test
 * teleports the player. It then waits until the region under a target point has a loaded chunk
 * controller.
 */
using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class GameSessionTests
	{
		[Fact]
		public void BootsToTheMainMenu()
		{
			Game.Boot();

			Assert.Equal(App.AppStateType.Menu, App.CurrentState);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void NewGameHostsAWorldThenQuitSavesIt()
		{
			Game.NewGame("Creative");
			Assert.Equal(App.AppStateType.Server, App.CurrentState);
			Assert.Equal(App.GameplayType.Creative, App.GameplayMode);
			Vector3 start = App.LocalPlayer.transform.position;
			// The player spawns between the water level and 2 units above it.
			Assert.InRange(start.y, App.WaterLevel, App.WaterLevel + 2f);

			// Holding forward for a second must move the player more than 1 unit.
			Game.Do("key W 1", 1.5f);
			Assert.True(Vector3.Distance(start, App.LocalPlayer.transform.position) > 1f);

			Game.Do("key Escape");
			Assert.True(Game.Shown("InGameMenu"));
			Game.Click("InGameMenu/QuitButton", 2f);
			Game.Until(() => App.CurrentState == App.AppStateType.Menu && Game.Shown("MainMenu"), 30f);

			Game.Click("MainMenu/ContinueButton");
			// After quitting, Continue must list exactly the one save this boot made.
			Assert.Single(Object.FindObjectsOfType<SavedGamePanel>());
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void RegionsLeftBehindAreSavedAndLoadBackEachFromItsOwnFile()
		{
			Game.NewGame("Creative");
			Transform player = App.LocalPlayer.transform;
			float y = player.position.y;
			// Chunk controller of the region holding a point, or null while that region is not
			// loaded.
			System.Func<float, float, ChunkController> region = (x, z) =>
			{
				SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(new Vector3(x, 0f, z));
				return scene == null ? null : App.ChunkManager.ChunkControllerForChunk(scene);
			};
			// Teleports at the starting height and waits up to 60 seconds for the target region to
			// load.
			System.Action<float, float> go = (x, z) =>
			{
				player.position = new Vector3(x, y, z);
				Game.Until(() => region(x, z) != null, 60f);
			};
			// Counts item-32 entities whose position lies in the same region as (150, 50).
			System.Func<int> stones = () => App.ChunkManager.entities.OfType<ItemEntity>().Count(e => e.ItemDefinitionRef.id == 32 && region(e.transform.position.x, e.transform.position.z) == region(150f, 50f));

			// more entities in one region than a byte counts
			go(150f, 50f);
			// 256 stones is one more than a byte can count, laid in a 16 by 16 grid from (110, 10)
			// to (125, 25).
			for (int i = 0; i < 256; i++)
				App.EntityFactory.InstantiateItem(32, new Vector3(110f + i % 16, y + 1f, 10f + i / 16), Quaternion.identity);
			EngineLoop.RunSeconds(1f);
			Assert.Equal(256, stones());
			// Far away the region unloads, so none are counted; coming back must load all 256 from
			// its file.
			go(650f, 50f);
			Game.Until(() => stones() == 0, 40f);
			go(150f, 50f);
			Game.Until(() => stones() == 256, 40f);

			// regions (-11, 0) and (-1, 10), each beside the edge of the playable box, keep their own structures
			go(-950f, 50f);
			// The region holding x −1050 starts at x −1100, index −11 at 100 units per region, and
			// the one holding (−50, 1050) starts at (−100, 0, 1000).
			Assert.Equal(-1100f, region(-1050f, 50f).transform.position.x);
			go(50f, 50f);
			EngineLoop.RunSeconds(10f);
			go(-50f, 950f);
			Game.Until(() => region(-50f, 1050f) != null, 10f);
			Assert.Equal(new Vector3(-100f, 0f, 1000f), region(-50f, 1050f).transform.position);
			Assert.Empty(Game.Errors);
		}
	}
}
