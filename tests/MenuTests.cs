/*
 * Runs the title menus and save handling through typed clicks and keys. It covers opening and
 * leaving each window, quitting, continuing a save with the player and world restored, deleting
 * saves, reporting saves that fail to load, and options that persist across a restart and take
 * effect in play. Ui finds a component under the canvas by path, Menu means the app is in its menu
 * state with the main menu active, and Restart reboots the start scene on the same data folder.
 * MakeSaves creates save folders on disk and opens the Continue list so that they appear as rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BeardedManStudios.Network;
using DarkTonic.MasterAudio;
using jalbevik.creatures;
using jalbevik.creatures.client;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class MenuTests
	{
		static T Ui<T>(string path) where T : Component { return GameObject.Find(Game.Canvas + path).GetComponent<T>(); }
		static bool Menu { get { return App.CurrentState == App.AppStateType.Menu && App.UI.ActiveWindow == GameUI.Window.MainMenu; } }

		// Closes the game and starts it again on the same data folder (PlayerPrefs, saves).
		static void Restart()
		{
			Networking.Disconnect();
			EngineLoop.Reset();
			Start.Scenes.Open();
			// Waits up to 30 seconds for the main menu to show again.
			Game.Until(() => App.UI != null && App.UI.ActiveWindow == GameUI.Window.MainMenu, 30f);
		}

		static void StartNewGame()
		{
			Game.Click("MainMenu/NewGameButton");
			Game.Click("NewGameMenu/StartButton", 0.1f);
			// Returns once the local player exists and the HUD is shown, allowing 60 seconds for
			// world creation.
			Game.Until(() => App.LocalPlayer != null && Game.Shown("InGameHUD"), 60f);
		}

		static string[] MakeSaves(params string[] names)
		{
			// Empty folders are enough to be listed. Help is opened and closed with H before
			// Continue, and the names come back sorted so that tests can compare arrays.
			foreach (string name in names) Directory.CreateDirectory(Path.Combine(App.ChunkManager.SavedGameDirectory, name));
			Game.Click("MainMenu/HelpButton");
			Game.Do("key H");
			Game.Click("MainMenu/ContinueButton");
			return UnityEngine.Object.FindObjectsOfType<SavedGamePanel>().Select(p => p.SavedGameName).OrderBy(n => n).ToArray();
		}

		// rows share one name, so a typed click reaches the first one
		static string SelectFirstRow()
		{
			Game.Do("click " + Game.Canvas + "LoadGameMenu/List/SavedGamePanel(Clone)", 0.1f);
			return Ui<LoadGameMenu>("LoadGameMenu").SelectedSavedGame.SavedGameName;
		}

		[Fact]
		public void MainMenuOpensEachWindowAndQuitEndsTheLoop()
		{
			Game.Boot();
			Assert.False(Game.Shown("MainMenu/ContinueButton"));

			Game.Click("MainMenu/NewGameButton");
			Assert.Equal(GameUI.Window.NewGame, App.UI.ActiveWindow);
			Assert.True(Game.Shown("NewGameMenu"));
			Game.Click("NewGameMenu/ReturnButton");
			Assert.True(Menu);
			Game.Click("MainMenu/JoinGameButton");
			Assert.True(Game.Shown("JoinGame"));
			Game.Click("JoinGame/ReturnButton");
			Game.Click("MainMenu/HelpButton");
			Assert.True(Game.Shown("Help"));
			Game.Do("key H");
			Assert.True(Menu);
			Game.Click("MainMenu/OptionsButton");
			Assert.True(Game.Shown("Options"));
			Game.Do("key Escape");
			Assert.True(Menu);
			Game.Do("key Escape");
			Assert.True(Menu && Game.Shown("MainMenu"));

			// The script asks for 20 seconds of waiting after Quit; finishing in under 10 real
			// seconds shows that the quit ended the loop early.
			Stopwatch clock = Stopwatch.StartNew();
			EngineLoop.Run(new StringReader("click " + Game.Canvas + "MainMenu/QuitButton\nwait 20\n"));
			Assert.True(clock.Elapsed.TotalSeconds < 10);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ContinuePlaysTheSelectedSaveWithThePlayerAndTheWorldAsSaved()
		{
			Game.NewGame("Adventure");
			// Two pickups of id 30 should end as one stack of 2 in slot 1. A stone is dropped 6 m
			// away, and its position is read after the player walks forward for a second.
			App.LocalPlayer.inventory.PickUpItem(172, 100f);
			App.LocalPlayer.inventory.PickUpItem(30, 10f);
			App.LocalPlayer.inventory.PickUpItem(30, 10f);
			Vector3 dropped = App.LocalPlayer.transform.position + new Vector3(6f, 1f, 0f);
			App.EntityFactory.InstantiateItem(32, dropped, Quaternion.identity);
			Game.Do("key W 1", 1.5f);
			Vector3 saved = App.LocalPlayer.transform.position;
			Vector3 stone = App.ChunkManager.entities.OfType<ItemEntity>().Single().transform.position;
			Game.Do("key Escape");
			Game.Click("InGameMenu/QuitButton", 0.1f);
			Game.Until(() => Menu, 30f);

			// Quitting saved the game as Saved Game 1, listed beside the hand-made Other. Play
			// stays disabled until a row is selected, and Play then shows the loading screen.
			Assert.Equal(new[] { "Other", "Saved Game 1" }, MakeSaves("Other"));
			Assert.False(Ui<Button>("LoadGameMenu/PlayButton").interactable);
			Game.Click(UnityEngine.Object.FindObjectsOfType<SavedGamePanel>().Single(p => p.SavedGameName == "Saved Game 1"));
			Assert.Equal("Saved Game 1", Ui<LoadGameMenu>("LoadGameMenu").SelectedSavedGame.SavedGameName);
			Assert.True(Ui<Button>("LoadGameMenu/PlayButton").interactable && Ui<Button>("LoadGameMenu/DeleteButton").interactable);
			Game.Click("LoadGameMenu/PlayButton", 0.1f);
			Assert.Equal(GameUI.Window.LoadingScreen, App.UI.ActiveWindow);
			Game.Until(() => App.LocalPlayer != null && Game.Shown("InGameHUD"), 60f);

			Assert.Equal(App.GameplayType.Adventure, App.GameplayMode);
			// After loading, the mode, the position within 0.2 m, the first three slot ids, the
			// stack of 2 and the single stone entity's position all match what was saved.
			Assert.True(Vector3.Distance(saved, App.LocalPlayer.transform.position) < 0.2f);
			Assert.Equal(new[] { 172, 30, 0 }, Enumerable.Range(0, 3).Select(i => App.LocalPlayer.inventory.GetItemAtSlot(i).ItemId));
			Assert.Equal(2, App.LocalPlayer.inventory.GetItemAtSlot(1).Instances);
			ItemEntity item = App.ChunkManager.entities.OfType<ItemEntity>().Single();
			Assert.True(Vector3.Distance(stone, item.transform.position) < 0.2f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void DeleteRemovesTheSelectedSaveAndPlayIgnoresASaveThatIsGone()
		{
			Game.Boot();
			Assert.Equal(new[] { "A", "B" }, MakeSaves("A", "B"));

			// Delete removes the selected folder and its row, leaves the other row, and disables
			// itself while nothing is selected.
			string first = SelectFirstRow();
			Game.Click("LoadGameMenu/DeleteButton", 0.1f);
			Assert.False(Directory.Exists(Path.Combine(App.ChunkManager.SavedGameDirectory, first)));
			Assert.NotEqual(first, UnityEngine.Object.FindObjectsOfType<SavedGamePanel>().Single().SavedGameName);
			Assert.False(Ui<Button>("LoadGameMenu/DeleteButton").interactable);

			// The remaining folder is deleted outside the menu. Play on its row then leaves the
			// app in the menu on the Continue window, and with no saves left, Continue is hidden
			// on the main menu.
			Directory.Delete(Path.Combine(App.ChunkManager.SavedGameDirectory, SelectFirstRow()));
			Game.Click("LoadGameMenu/PlayButton");
			Assert.Equal(App.AppStateType.Menu, App.CurrentState);
			Assert.Equal(GameUI.Window.ContinueGame, App.UI.ActiveWindow);
			Game.Click("LoadGameMenu/ReturnButton");
			Assert.True(Menu);
			Assert.False(Game.Shown("MainMenu/ContinueButton"));
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ASaveThatCannotBeLoadedReturnsToTheMenuWithAMessage()
		{
			Game.Boot();
			MakeSaves("Old");
			// A file holding only the schema version minus one gives a version mismatch message,
			// and an empty save folder fails with a general load error. Both return to the menu
			// without a player, and exactly these two errors are logged, in that order.
			File.WriteAllBytes(Path.Combine(App.ChunkManager.SavedGameDirectory, "Old", "save.csg"), BitConverter.GetBytes(App.SAVE_FILE_SCHEMA_VERSION - 1));
			SelectFirstRow();
			Game.Click("LoadGameMenu/PlayButton");
			Game.Until(() => Menu, 10f);
			Assert.Contains("version mismatch", Ui<MessageBox>("MessageBox").messageTextBox.text);

			Directory.Delete(Path.Combine(App.ChunkManager.SavedGameDirectory, "Old"), true);
			MakeSaves("Empty");
			SelectFirstRow();
			Game.Click("LoadGameMenu/PlayButton");
			Game.Until(() => Menu, 10f);
			Assert.Contains("Failed to load game", Ui<MessageBox>("MessageBox").messageTextBox.text);
			Assert.True(App.LocalPlayer == null);
			Assert.Collection(Game.Errors, e => Assert.StartsWith("Save File version", e), e => Assert.StartsWith("Failed to load game", e));
		}

		[Fact]
		public void OptionsAreKeptAcrossARestartAndAppliedInTheGame()
		{
			Game.Boot();
			Game.Click("MainMenu/OptionsButton");
			// Defaults: look sensitivity 5 and the name Player.
			Assert.Equal(5f, Ui<Slider>("Options/LookSensitivitySlider").value);
			Assert.Equal("Player", Ui<InputField>("Options/PlayerNameInputField").text);
			// Clicking the slider focuses it. Three right presses and one left press leave it two
			// steps up; each step is 0.9, so the value after the restart is 5 + 1.8 = 6.8.
			Game.Do("click " + Game.Canvas + "Options/LookSensitivitySlider", 0.05f);
			for (int i = 0; i < 3; i++) Game.Do("key RightArrow", 0.05f);
			Game.Do("key LeftArrow", 0.05f);
			Ui<Slider>("Options/SoundVolumeSlider").value = 0.25f;
			// Each toggle click flips its default; the restored values show invert look on and the
			// other four off.
			foreach (string toggle in new[] { "InvertLook", "AutoPickup", "TutorialMode", "ShowCrosshair", "ShowHUD" })
				Game.Do("click " + Game.Canvas + "Options/" + toggle + "Toggle", 0.05f);
			Game.Do("type " + Game.Canvas + "Options/PlayerNameInputField Ada", 0.1f);

			// After the restart, the settings, the master volume and the option widgets all show
			// the changed values.
			Restart();
			Settings s = App.Settings;
			Assert.Equal(5f + 2 * 0.9f, s.LookSensitivity, 4);
			Assert.Equal(new object[] { true, false, false, 0.25f, false, false, "Ada" },
				new object[] { s.LookInverted, s.AutoPickup, s.TutorialMode, s.SoundVolume, s.ShowCrosshair, s.ShowHUD, s.PlayerName });
			Assert.Equal(0.25f, MasterAudio.MasterVolumeLevel);
			Game.Click("MainMenu/OptionsButton");
			Assert.True(Ui<Toggle>("Options/InvertLookToggle").isOn && !Ui<Toggle>("Options/ShowHUDToggle").isOn);
			Assert.Equal("Ada", Ui<InputField>("Options/PlayerNameInputField").text);
			Game.Click("Options/ReturnButton");

			// In the new game the name is applied, the crosshair, HUD and hotbar are hidden, and
			// the onboarding display is inactive with tutorial mode off. With auto-pickup off,
			// walking into an item 4 m ahead leaves it in the world.
			StartNewGame();
			Assert.Equal("Ada", App.LocalPlayer.name);
			Assert.False(App.UI.Crosshair.Visible || App.UI.HUD.Visible || App.UI.Hotbar.Visible);
			Assert.False(OnboardingHelperWorldDisplay.instance.gameObject.activeInHierarchy);
			Transform cam = App.Cam.CameraTransform;
			App.EntityFactory.InstantiateItem(172, cam.position + cam.forward * 4f, Quaternion.identity);
			Game.Do("key W 1", 1.5f);
			Assert.Equal(0, App.LocalPlayer.inventory.GetItemAtSlot(0).ItemId);
			Assert.Single(App.ChunkManager.entities.OfType<ItemEntity>());

			// first person: the mouse up turns the inverted view down, by half the sensitivity a frame
			float pitch = cam.localEulerAngles.x;
			Game.Do("axis \"Mouse Y\" 0.5 0", 0.1f);
			// With sensitivity 6.8 the expected change is 0.5 × 6.8 / 2 = 1.7 degrees.
			Assert.Equal(0.5f * s.LookSensitivity / 2f, Mathf.DeltaAngle(pitch, cam.localEulerAngles.x), 3);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void EscapeOpensTheInGameMenuWhoseOptionsApplyAtOnce()
		{
			Game.Boot();
			// Third person is set, so pitch is read from the camera's parent pivot.
			App.Settings.FirstPersonModeActive = false;
			StartNewGame();
			Transform pivot = App.Cam.CameraTransform.parent;

			Game.Do("key I", 0.1f);
			// With the inventory open, the first Escape only closes it. The second opens the
			// in-game menu, unlocking the cursor and hiding the crosshair, and Return locks and
			// shows them again.
			Game.Do("key Escape", 0.1f);
			Assert.False(App.UI.Inventory.Visible);
			Assert.Equal(GameUI.Window.InGameHUD, App.UI.ActiveWindow);
			Game.Do("key Escape", 0.1f);
			Assert.True(Game.Shown("InGameMenu"));
			Assert.False(App.Cursor.lockCursor || App.UI.Crosshair.Visible);
			Assert.Equal("Save and return to title", Ui<Text>("InGameMenu/QuitButton/Text").text);
			Game.Click("InGameMenu/ReturnButton", 0.1f);
			Assert.True(App.Cursor.lockCursor && App.UI.Crosshair.Visible);

			float pitch = pivot.localEulerAngles.x;
			Game.Do("axis \"Mouse Y\" 0.5 0.3", 0.7f);
			float down = Mathf.DeltaAngle(pitch, pivot.localEulerAngles.x);
			Game.Do("key Escape", 0.1f);
			// H closes Help back to the in-game menu, and Options returns there too.
			Game.Click("InGameMenu/HelpButton", 0.1f);
			Game.Do("key H", 0.1f);
			Assert.Equal(GameUI.Window.InGameMenu, App.UI.ActiveWindow);
			Game.Click("InGameMenu/OptionsButton", 0.1f);
			Game.Do("click " + Game.Canvas + "Options/InvertLookToggle", 0.05f);
			Game.Do("click " + Game.Canvas + "Options/ShowCrosshairToggle", 0.05f);
			Ui<Slider>("Options/LookSensitivitySlider").value = 10f;
			Game.Click("Options/ReturnButton", 0.1f);
			Assert.Equal(GameUI.Window.InGameMenu, App.UI.ActiveWindow);
			Game.Do("key Escape", 0.1f);
			// Leaving the menu applies the options at once, so the crosshair stays hidden.
			Assert.True(App.Cursor.lockCursor && !App.UI.Crosshair.Visible);

			pitch = pivot.localEulerAngles.x;
			Game.Do("axis \"Mouse Y\" 0.5 0.3", 0.7f);
			float up = Mathf.DeltaAngle(pitch, pivot.localEulerAngles.x);
			// With look inverted and sensitivity doubled from 5 to 10, the same mouse motion turns
			// twice as far in the opposite direction.
			Assert.Equal(-2f * down, up, 1);
			Assert.Empty(Game.Errors);
		}
	}
}
