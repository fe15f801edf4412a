/*
 * Tests of the tutorial hints, which read the text shown by the onboarding displays as a new
 * game's player takes each step. World and Item return the current text of the world hint and the
 * held-item hint. Ahead places spawned objects in front of the camera so that they come into view.
 */
using jalbevik.creatures;
using jalbevik.creatures.client;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TutorialTests
	{
		static string World { get { return OnboardingHelperWorldDisplay.instance.BindingText1.text; } }
		static OnboardingHelperItemDisplay Item { get { return OnboardingHelperItemDisplay.instance; } }
		static Vector3 Ahead(float metres) { Transform cam = App.Cam.CameraTransform; return cam.position + cam.forward * metres; }

		[Fact]
		public void NewGameTutorialMessagesAdvanceAsThePlayerDoesTheSteps()
		{
			Game.NewGame("Adventure");
			// A new Adventure game starts with tutorial mode on and the world hint shown.
			Assert.True(App.Settings.TutorialMode && OnboardingHelperWorldDisplay.instance.gameObject.activeInHierarchy);
			Assert.StartsWith("Use W,A,S and D", World);
			Assert.Equal("Slap", Item.BindingText1.text);
			Game.Do("key I", 0.1f);
			// Opening the inventory swaps the held-item hint for the inventory hint, and closing
			// it swaps them back.
			Assert.True(OnboardingHelperInventoryDisplay.instance.gameObject.activeInHierarchy && !Item.gameObject.activeInHierarchy);
			Assert.StartsWith("You can craft basic items", OnboardingHelperInventoryDisplay.instance.BindingText1.text);
			Game.Do("key I", 0.1f);
			Assert.True(Item.gameObject.activeInHierarchy && !OnboardingHelperInventoryDisplay.instance.gameObject.activeInHierarchy);
			// Eight seconds of play alone do not move the world hint on from the movement step.
			EngineLoop.RunSeconds(8f, 0.1f);
			Assert.StartsWith("Use W,A,S and D", World);

			App.EntityFactory.InstantiateItem(172, Ahead(4f), Quaternion.identity);
			EngineLoop.RunSeconds(0.2f);
			Assert.StartsWith("TOOL", World);
			// Exactly one active display tracks the TOOL type while the item is in view.
			Assert.Single(Object.FindObjectsOfType<OnboardingHelperDisplay>(), d => d.gameObject.activeInHierarchy && d.type == OnboardingHelperDisplay.TrackingType.TOOL);
			// Walking forward picks up the item into the first slot, and the hint returns to the
			// movement step.
			Game.Do("key W 1", 1.5f);
			Assert.Equal(172, App.LocalPlayer.inventory.GetItemAtSlot(0).ItemId);
			Assert.StartsWith("Use W,A,S and D", World);
			Game.Do("key Alpha1", 0.1f);
			Assert.Equal("Strike", Item.BindingText1.text);
			App.LocalPlayer.inventory.PickUpItem(54, 10f);
			App.LocalPlayer.inventory.PickUpItem(61, 10f);
			// Selecting each slot changes both hints to match the item held there.
			Game.Do("key Alpha2", 0.1f);
			Assert.StartsWith("Left Click once to summon", World);
			Assert.Equal("Movement", Item.BindingText1.text);
			Game.Do("key Alpha3", 0.1f);
			Assert.StartsWith("You must till the ground", World);
			Game.Do("key Alpha1", 0.1f);
			Assert.StartsWith("Use W,A,S and D", World);

			LifeBlockModel model = LifeBlockModel.Deserialize(((TextAsset)Resources.Load("SavedCreatures/Creature")).bytes);
			CreatureClassification species = new CreatureClassification();
			species.BuildClassification(model);
			EggEntity egg = null;
			// The callback hands the spawned egg to the test, which watches it below.
			App.EntityFactory.InstantiateEgg(Ahead(3f), Quaternion.identity, model, species.SpeciesHash, e => egg = e);
			EngineLoop.RunSeconds(0.2f);
			Assert.Contains("Break this egg", World);
			Game.Do("key Mouse0", 1.3f);
			Assert.Contains("Keep breaking!", World);
			// Each click gets 0.7 s, and the loop stops early once the egg is gone. Unity's ==
			// treats a destroyed object as null, so egg == null becomes true once the egg is
			// destroyed.
			for (int i = 0; i < 3 && egg != null; i++) Game.Do("key Mouse0", 0.7f);
			Assert.True(egg == null);
			Assert.Contains("Grab those LifeBlocks", World);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void TutorialModeOffInTheGameHidesTheHints()
		{
			Game.NewGame("Creative");
			Game.Do("key I", 0.1f);
			// Creative mode shows a different inventory hint from Adventure.
			Assert.StartsWith("Use the toolbox", OnboardingHelperInventoryDisplay.instance.BindingText1.text);
			// The two Escapes leave the inventory and open the in-game menu, where the Options
			// button is.
			Game.Do("key Escape", 0.1f);
			Game.Do("key Escape", 0.1f);
			Game.Click("InGameMenu/OptionsButton", 0.1f);
			Game.Do("click " + Game.Canvas + "Options/TutorialModeToggle", 0.05f);
			Game.Click("Options/ReturnButton", 0.1f);
			Game.Do("key Escape");
			Assert.False(App.Settings.TutorialMode);
			// Turning tutorial mode off hides the hints that are already shown, and the inventory
			// hint no longer appears when the inventory is opened again.
			Assert.False(Item.gameObject.activeInHierarchy || OnboardingHelperWorldDisplay.instance.gameObject.activeInHierarchy);
			Game.Do("key I", 0.1f);
			Assert.False(OnboardingHelperInventoryDisplay.instance.gameObject.activeInHierarchy);
			Assert.Empty(Game.Errors);
		}
	}
}
