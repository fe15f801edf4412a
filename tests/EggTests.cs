/*
 * Checks the egg life cycle: a happy creature lays an egg of its own kind, an egg hatches once its
 * time near reaches its hatch time, the egg keeps that state through save and load, and breaking
 * it drops items. Eggs are either laid by a creature or placed with Lay from the saved model. The
 * tests borrow Player, BuildStrong, Wait and SaveAndReload from CreatureTests. They force hatching
 * by writing timeSpentNear directly.
 */
using System.Linq;
using jalbevik.creatures;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;
using UnityEngine;
using Xunit;
using Emotion = jalbevik.creatures.ai.CreatureAI.EmotionalState;

namespace Tests
{
	public class EggTests
	{
		static Vector3 Player { get { return CreatureTests.Player; } }

		static LifeBlockModel Saved() { return LifeBlockModel.Deserialize(((TextAsset)Resources.Load("SavedCreatures/Creature")).bytes); }

		/// <summary>
		/// Classifies the saved model to get its species hash, then asks the factory for an egg;
		/// the callback sets egg during the 0.2 seconds run, so the result is null if the egg is
		/// not made by then.
		/// </summary>
		static EggEntity Lay(Vector3 at)
		{
			LifeBlockModel model = Saved();
			CreatureClassification kind = new CreatureClassification();
			kind.BuildClassification(model);
			EggEntity egg = null;
			App.EntityFactory.InstantiateEgg(at, Quaternion.identity, model, kind.SpeciesHash, e => egg = e);
			EngineLoop.RunSeconds(0.2f);
			return egg;
		}

		[Fact]
		public void AHappyCreatureLaysAnEggOfItsKindThatHatchesIntoACreatureOfItsOwn()
		{
			Game.NewGame("Creative");
			CreatureController c = CreatureTests.BuildStrong(Player + Vector3.forward * 4f);
			c.empathicIntelligence.AddInteraction(App.LocalPlayer, InteractionType.FedByEntity, 100f);

			// Two feedings on top of the recorded interaction must make the creature happy, and an
			// egg must appear within 3 seconds.
			c.ai.ReactToBeingFed(App.LocalPlayer, EmpathicIntelligence.FedWeight);
			c.ai.ReactToBeingFed(App.LocalPlayer, EmpathicIntelligence.FedWeight);
			Game.Until(() => c.ai.CurrentEmotion == Emotion.Happy, 2f);
			Game.Until(() => Object.FindObjectOfType<EggEntity>() != null, 3f);

			EggEntity egg = Object.FindObjectOfType<EggEntity>();
			Assert.Equal(c.EmpathicHash, egg.EmpathicHash);
			Assert.True(Vector3.Distance(egg.transform.position, c.transform.position) < 2f);
			Assert.Equal(25f, egg.Health);
			// Hatch time falls between 300 and 540 seconds; a second later there is still just one
			// egg.
			Assert.InRange(egg.hatchTime, 300f, 540f);
			EngineLoop.RunSeconds(1f);
			Assert.Single(Object.FindObjectsOfType<EggEntity>());

			// Setting the time near to the full hatch time makes the egg hatch within the wait;
			// the young one is any AI-controlled creature other than the parent.
			egg.timeSpentNear = egg.hatchTime;
			Game.Until(() => egg == null, 12f);
			CreatureController young = CreatureTests.Wait(x => x != c);
			int blocks = c.Creature.blocks.Count;
			// After the parent is killed and removed, the young creature must still have the
			// parent's block count and be AI-controlled.
			App.GlobalRPC.DamageEntity(c, App.LocalPlayer, 1000f);
			Game.Until(() => c == null, 5f);
			EngineLoop.RunSeconds(1f);
			Assert.Equal((blocks, CreatureController.ControllerState.AIControlled), (young.Creature.blocks.Count, young.ActiveState));
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AnEggHatchesIntoTheCreatureOfItsModelWhenItsTimeIsUp()
		{
			Game.NewGame("Creative");
			EggEntity egg = Lay(Player + Vector3.forward * 5f);
			Vector3 at = egg.transform.position;
			// Five seconds short of hatching: after half a second the egg is still there, and it
			// must hatch within 11.
			egg.timeSpentNear = egg.hatchTime - 5f;
			EngineLoop.RunSeconds(0.5f);
			Assert.True(egg != null);

			Game.Until(() => egg == null, 11f);
			CreatureController c = CreatureTests.Wait(x => true);
			Assert.Equal(11, c.Creature.blocks.Count);
			// The hatchling has the saved model's 11 blocks and stands within 1 unit of the egg on
			// the flat.
			Assert.True(Vector3.Distance(new Vector3(at.x, 0, at.z), new Vector3(c.transform.position.x, 0, c.transform.position.z)) < 1f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AnEggKeepsItsKindAndHatchingTimeThroughSaveAndLoad()
		{
			Game.NewGame("Creative");
			EggEntity egg = Lay(Player + Vector3.forward * 5f);
			// A known time near of 120 is set, and after the reload both it and the hatch time
			// must match exactly.
			egg.timeSpentNear = 120f;
			string kind = egg.EmpathicHash;
			float hatchTime = egg.hatchTime;
			Vector3 at = egg.transform.position;

			CreatureTests.SaveAndReload();
			Game.Until(() => Object.FindObjectOfType<EggEntity>() != null, 30f);

			egg = Object.FindObjectOfType<EggEntity>();
			Assert.Equal(kind, egg.EmpathicHash);
			Assert.Equal((120f, hatchTime), (egg.timeSpentNear, egg.hatchTime));
			Assert.True(Vector3.Distance(at, egg.transform.position) < 0.5f);
			// The loaded egg must be registered with the hatcher again.
			Assert.Contains(egg, App.EggHatcher.eggs);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ABrokenEggDropsItsBlocksAsItems()
		{
			Game.NewGame("Creative");
			EggEntity egg = Lay(Player + Vector3.forward * 5f);

			// 30 damage exceeds the egg's 25 health; the whole item list must then be exactly ids
			// 1 to 4 in sorted order, so the new world must hold no other items, and the hatcher
			// must no longer list the egg.
			App.GlobalRPC.DamageEntity(egg, App.LocalPlayer, 30f);
			Game.Until(() => egg == null, 2f);
			EngineLoop.RunSeconds(0.5f);

			int[] dropped = Object.FindObjectsOfType<ItemEntity>().Select(i => i.ItemDefinitionRef.id).OrderBy(i => i).ToArray();
			Assert.Equal(new[] { 1, 2, 3, 4 }, dropped);
			Assert.Empty(App.EggHatcher.eggs);
			Assert.Empty(Game.Errors);
		}
	}
}
