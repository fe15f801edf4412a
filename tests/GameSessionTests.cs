using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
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
			Assert.InRange(start.y, App.WaterLevel, App.WaterLevel + 2f);

			Game.Do("key W 1", 1.5f);
			Assert.True(Vector3.Distance(start, App.LocalPlayer.transform.position) > 1f);

			Game.Do("key Escape");
			Assert.True(Game.Shown("InGameMenu"));
			Game.Click("InGameMenu/QuitButton", 2f);
			Game.Until(() => App.CurrentState == App.AppStateType.Menu && Game.Shown("MainMenu"), 30f);

			Game.Click("MainMenu/ContinueButton");
			Assert.Single(Object.FindObjectsOfType<SavedGamePanel>());
			Assert.Empty(Game.Errors);
		}
	}
}
