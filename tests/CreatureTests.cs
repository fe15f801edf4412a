/*
 * Drives a running game to check creature behaviour end to end. Each test starts a fresh world
 * with Game.NewGame or Game.Boot, then spawns a creature, either from the saved model asset or
 * from block models attached by hand. It feeds the creature input through typed commands and
 * stepped engine time, then asserts on its emotion, command, position, attributes and the captured
 * error log. Build, BuildStrong and OrbBuilt hand their result to Wait, which polls every
 * AI-controlled creature in the scene against a predicate such as a block count. The helpers read
 * App.LocalPlayer, so they can only run after a game has started.
 */
using System.Linq;
using com.jalbevik.practicalik;
using jalbevik.creatures;
using jalbevik.creatures.ai;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;
using UnityEngine;
using Xunit;
using Emotion = jalbevik.creatures.ai.CreatureAI.EmotionalState;
using Orientation = jalbevik.creatures.lifeblock.LifeBlockModel.Orientation;

namespace Tests
{
	public class CreatureTests
	{
		/// <summary>
		/// Block ids for body parts and item ids for equipping; OrbBuilt relies on the three leg
		/// parts having the ids right after LegId, so nodes 0, 1 and 2 get 6, 7 and 8.
		/// </summary>
		const int BodyId = 2, EyeId = 3, MouthId = 4, LegId = 5, SaddleId = 20, Berry = 40, Ball = 50, Whistle = 54;

		/// <summary>
		/// Read fresh on every use, because the player moves and a new game brings a new player
		/// object.
		/// </summary>
		internal static Vector3 Player { get { return App.LocalPlayer.transform.position; } }

		/// <summary>
		/// Height of the terrain under a point, with every other layer ignored.
		/// </summary>
		internal static float Ground(Vector3 at)
		{
			RaycastHit hit;
			// The ray starts 20 units above the point and reaches 100 units down, so it finds
			// terrain from 20 above to 80 below the point; for a point at y 5 that is from 25 down
			// to −75, and callers pass points that lie over terrain in that span.
			Physics.Raycast(at + Vector3.up * 20f, Vector3.down, out hit, 100f, 1 << LayerMask.NameToLayer(App.Layers.Terrain));
			return hit.point.y;
		}

		/// <summary>
		/// Steps the engine until some AI-controlled creature passes the predicate and returns it;
		/// Game.Until throws a TimeoutException if none does within the given seconds.
		/// </summary>
		internal static CreatureController Wait(System.Func<CreatureController, bool> found, float seconds = 10f)
		{
			CreatureController c = null;
			// The scene is searched on every step and c keeps the match made inside the lambda;
			// creatures in any other state, such as Frozen, Dead or PlayerControlled, never match,
			// and Wait(x => true) returns whichever match comes first, so it identifies a creature
			// only when one is present.
			Game.Until(() => (c = Object.FindObjectsOfType<CreatureController>().FirstOrDefault(x => x.ActiveState == CreatureController.ControllerState.AIControlled && found(x))) != null, seconds);
			return c;
		}

		// The saved creature with more blocks attached to its body, built where the player looks.
		internal static CreatureController Build(Vector3 at, params (int id, Orientation side, Vector3 offset)[] extra)
		{
			LifeBlockModel model = LifeBlockModel.Deserialize(((TextAsset)Resources.Load("SavedCreatures/Creature")).bytes);
			// Each extra block is attached to the root of the deserialized model at the given face
			// and offset, with index 0.
			foreach (var e in extra) new LifeBlockModel(e.id).AttachToParent(model, e.side, 0, e.offset);
			App.EntityFactory.AddCreature(model, at, true);
			// The creature counts as built once its live blocks match the whole model chain: the
			// saved body has 11 blocks, as the first test asserts, so BuildStrong's three extras
			// make Wait look for 14.
			return Wait(x => x.Creature.blocks.Count == model.GetBlocksInChain().Count);
		}

		// Extra mouths: attack 20 (15 with the saddle) against the player's 15, so the player is no threat to it.
		internal static CreatureController BuildStrong(Vector3 at, bool saddled = false)
		{
			// Two mouths sit on the back face, 0.25 above and below centre, and a third block goes
			// on the top face, which is the saddle when saddled is true; either way the creature
			// has 14 blocks.
			return Build(at, (MouthId, Orientation.Back, new Vector3(0, 0.25f, -0.75f)), (MouthId, Orientation.Back, new Vector3(0, -0.25f, -0.75f)), (saddled ? SaddleId : MouthId, Orientation.Up, new Vector3(0, 0.65f, 0)));
		}

		// Quits to the menu, which saves the world, and plays the save again.
		internal static void SaveAndReload()
		{
			// Escape opens the in-game menu; the quit click gets 2 seconds, then the wait allows
			// up to 30 for the main menu.
			Game.Do("key Escape");
			Game.Click("InGameMenu/QuitButton", 2f);
			Game.Until(() => App.CurrentState == App.AppStateType.Menu && Game.Shown("MainMenu"), 30f);
			Game.Click("MainMenu/ContinueButton");
			// Single() expects exactly one saved game panel, which holds because Boot points the
			// save folder at a new directory each time; the panel's object name completes its
			// click path in the load list.
			Game.Do("click " + Game.Canvas + "LoadGameMenu/List/" + Object.FindObjectsOfType<jalbevik.creatures.client.ui.SavedGamePanel>().Single().name);
			Game.Click("LoadGameMenu/PlayButton");
		}

		[Fact]
		public void ACreatureSpawnsFromItsSavedModelAndStandsOnTheGround()
		{
			// Spawned 25 units ahead and 2 up, then given 2 seconds to drop and settle before the
			// body is measured.
			Game.NewGame("Creative");
			App.GlobalRPC.AddCreature(Player + Vector3.forward * 25f + Vector3.up * 2f);
			CreatureController c = Wait(x => true);
			EngineLoop.RunSeconds(2f);

			Creature body = c.Creature;
			Assert.Equal(11, body.blocks.Count);
			// One eye, one mouth and two limbs; the Cast below needs every limb to be a LegLimb or
			// it throws.
			Assert.Equal((1, 1, 2), (body.eyeBlocks.Count, body.mouthBlocks.Count, body.LimbManager.limbs.Count));
			Assert.Equal(50f, c.Health);
			Assert.Equal(Emotion.Neutral, c.ai.CurrentEmotion);
			float ground = Ground(c.transform.position);
			Assert.True(c.motor.Grounded);
			foreach (LegLimb leg in body.LimbManager.limbs.Cast<LegLimb>())
				Assert.InRange(leg.TipOfFoot.y, ground - 0.2f, ground + 0.3f);
			Assert.InRange(body.rootBlock.transform.position.y, ground + 1f, ground + 2f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AWeakCreatureFleesFromThePlayerOnceItSensesHim()
		{
			Game.NewGame("Creative");
			App.GlobalRPC.AddCreature(Player + Vector3.forward * 26f + Vector3.up * 2f);
			CreatureController c = Wait(x => true);
			// Half a second after spawning 26 units away, the player is still unsensed and the
			// creature neutral.
			EngineLoop.RunSeconds(0.5f);
			Assert.Equal(Emotion.Neutral, c.ai.CurrentEmotion);
			Assert.DoesNotContain(App.LocalPlayer, c.sensing.Targets);

			// Commands.Execute starts three seconds of forward movement without stepping; the
			// Until below advances the engine while the player closes in.
			Commands.Execute("key W 3");
			Game.Until(() => c.ai.CurrentEmotion == Emotion.Scared, 3f);
			Assert.Same(App.LocalPlayer, c.ai.ThreatEntity);
			// The player must be within 20.5 units by the time the creature has turned scared.
			Assert.True(Vector3.Distance(Player, c.transform.position) < 20.5f);
			Vector3 from = c.transform.position, fromPlayer = from - Player;
			EngineLoop.RunSeconds(2f);

			Vector3 away = c.transform.position - from;
			// Heights are dropped from both vectors so slope does not count: in 2 seconds the
			// creature must cover more than 8 units on the flat, within 45 degrees of the line
			// from the player through its start point.
			away.y = fromPlayer.y = 0f;
			Assert.True(away.magnitude > 8f, "fled " + away.magnitude);
			Assert.True(Vector3.Angle(away, fromPlayer) < 45f, "fled towards " + away + " from the player at " + fromPlayer);
			Assert.True(c.motor.Grounded);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ACreatureGoesOnActingOnItsTreeAfterAnEggBesideItBreaks()
		{
			Game.NewGame("Creative");
			App.GlobalRPC.AddCreature(Player + Vector3.forward * 26f + Vector3.up * 2f);
			CreatureController c = Wait(x => true);
			EggEntity egg = null;
			// The egg is laid 2 units to the right with the creature's own model and hash, and the
			// wait lasts until the creature senses it.
			App.EntityFactory.InstantiateEgg(c.transform.position + Vector3.right * 2f, Quaternion.identity, c.Creature.rootBlock.Model, c.EmpathicHash, e => egg = e);
			Game.Until(() => egg != null && c.sensing.Targets.Contains(egg), 2f);

			// 30 damage exceeds the 25 health an egg starts with, as EggTests asserts, so the egg
			// breaks and its reference reads as null.
			App.GlobalRPC.DamageEntity(egg, App.LocalPlayer, 30f);
			Game.Until(() => egg == null, 2f);
			EngineLoop.RunSeconds(1f);
			// One point of damage, a second after the egg is gone, must still make the creature
			// scared and carry it more than 5 units further from the player within 2 seconds.
			App.GlobalRPC.DamageEntity(c, App.LocalPlayer, 1f);
			Vector3 from = c.transform.position;
			EngineLoop.RunSeconds(2f);

			Assert.Equal(Emotion.Scared, c.ai.CurrentEmotion);
			Assert.True(Vector3.Distance(from, Player) + 5f < Vector3.Distance(c.transform.position, Player));
			Assert.Empty(Game.Errors);
		}

		// a strong creature beside the player, befriended as by petting and called with one whistle, so that the
		// player holds its command
		static CreatureController Friend()
		{
			CreatureController c = BuildStrong(Player + new Vector3(4f, 0f, 2f));
			// A petting interaction of PetWeight times 20 is recorded before the whistle; the
			// Follow assertion fails here if the call did not take.
			c.empathicIntelligence.AddInteraction(App.LocalPlayer, InteractionType.PetByEntity, EmpathicIntelligence.PetWeight * 20);
			BuildingTests.Equip(Whistle);
			Game.Do("key Mouse0", 1.5f);
			Assert.Equal(CreatureAI.AICommand.Follow, c.ai.ActiveCommand);
			return c;
		}

		/// <summary>
		/// Horizontal distance: a takes b's height, so (0, 5, 0) and (3, 0, 4) give 5; the caller's
		/// vectors are unchanged because Vector3 is passed by value.
		/// </summary>
		static float Flat(Vector3 a, Vector3 b) { a.y = b.y; return Vector3.Distance(a, b); }

		// two quick whistles while looking at the ground ahead: Go To there
		static void WhistleTwiceAtTheGroundAhead()
		{
			// Looking slightly down puts a ground point in view; the second click comes 0.1
			// seconds after the first, and the 1.2 seconds that follow let the command settle
			// before callers read it.
			BuildingTests.Look(-0.15f);
			Game.Do("key Mouse0", 0.1f);
			Game.Do("key Mouse0", 1.2f);
		}

		[Fact]
		public void AFriendWhistledAtTwiceWalksToThePointInViewAndStaysThere()
		{
			Game.NewGame("Creative");
			CreatureController c = Friend();

			WhistleTwiceAtTheGroundAhead();
			Assert.Equal(CreatureAI.AICommand.GotoPosition, c.ai.ActiveCommand);
			Vector3 point = c.ai.CommandPosition;
			// The commanded point lies 5 to 20 units from the player on the flat and on the
			// terrain, its height matching Ground to one decimal place.
			Assert.InRange(Flat(point, Player), 5f, 20f);
			Assert.Equal(Ground(point), point.y, 1);

			// The creature must arrive within 2.5 units inside 15 seconds, then stay there for 4
			// more seconds.
			Game.Until(() => Flat(c.transform.position, point) < 2.5f, 15f);
			EngineLoop.RunSeconds(4f);
			Assert.True(Flat(c.transform.position, point) < 2.5f, "at " + c.transform.position + " sent to " + point);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AFriendWhistledAtABallWithMouse1FetchesIt()
		{
			Game.NewGame("Creative");
			CreatureController c = Friend();
			// The friend is first sent ahead and waited for, so the fetch starts with it away from
			// the player.
			WhistleTwiceAtTheGroundAhead();
			Game.Until(() => Flat(c.transform.position, c.ai.CommandPosition) < 2.5f, 15f);

			// The player strafes right for 2 seconds and looks up before the throw; Single()
			// requires the thrown ball to be the only item in the world.
			Game.Do("key D 2", 2f);
			BuildingTests.Look(0.15f);
			BuildingTests.Equip(Ball);
			Game.Do("key Mouse0", 3f);
			ItemEntity ball = Object.FindObjectsOfType<ItemEntity>().Single();
			// The analytics counter is read before the fetch, so the later check needs exactly one
			// more retrieval.
			int fetched = jalbevik.Analytics.ballRetrievedCount;
			BuildingTests.Equip(Whistle);
			for (int i = 0; i < 2; i++)
			{
				Vector3 ahead = Camera.main.transform.forward, d = ball.transform.position - Player;
				ahead.y = d.y = 0f;
				// Turns by the signed flat angle between the view and the ball, divided by 58; the
				// second pass corrects whatever the first left over.
				BuildingTests.Turn(Vector3.SignedAngle(ahead, d, Vector3.up) / 58f);
			}
			BuildingTests.LookAt(ball.transform.position);
			// With the whistle equipped and the ball in view, Mouse1 must give the interact
			// command aimed at this very ball.
			Game.Do("key Mouse1", 1f);
			Assert.Equal(CreatureAI.AICommand.InteractWithEntity, c.ai.ActiveCommand);
			Assert.Same(ball, c.ai.CommandInteractionEntity);

			// Once the ball is picked up, its object is destroyed and Unity's null comparison ends
			// the wait; the ball must then be in the creature's inventory, and the creature must
			// turn happy within 3 seconds.
			Game.Until(() => ball == null, 15f);
			Assert.Equal(fetched + 1, jalbevik.Analytics.ballRetrievedCount);
			Assert.Contains(c.inventory.inventoryItems, x => x.ItemId == Ball);
			Game.Until(() => c.ai.CurrentEmotion == Emotion.Happy, 3f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ACreatureDefendsItsEggByPursuingAndBitingThePlayer()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + new Vector3(4f, 0f, 8f));
			EggEntity egg = null;
			// The egg is placed 1.5 units in front of the player with the creature's model and
			// hash, so the player's click lands on it while the creature stands about 9 units off.
			App.EntityFactory.InstantiateEgg(Player + Vector3.forward * 1.5f, Quaternion.identity, c.Creature.rootBlock.Model, c.EmpathicHash, e => egg = e);
			EngineLoop.RunSeconds(0.5f);
			Assert.Equal(Emotion.Neutral, c.ai.CurrentEmotion);
			float health = App.LocalPlayer.Health;

			// The click must damage the egg, and within that second the creature must turn angry
			// at the player.
			Game.Do("key Mouse0", 1f);

			Assert.True(egg.Health < egg.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Health));
			Assert.Equal(Emotion.Angry, c.ai.CurrentEmotion);
			Assert.Same(App.LocalPlayer, c.ai.ThreatEntity);
			// Biting shows as a drop in the player's health within 8 seconds, with the creature
			// then within 3 units of the player.
			Game.Until(() => App.LocalPlayer.Health < health, 8f);
			Assert.True(Vector3.Distance(c.transform.position, Player) < 3f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AHungryCreatureWalksToABushAndEatsItsFruit()
		{
			Game.NewGame("Creative");
			App.GlobalRPC.AddCreature(Player + Vector3.forward * 30f + Vector3.up * 2f);
			CreatureController c = Wait(x => true);
			// The bush is created in the chunk of the region where the creature stands, offset 4
			// by 3 units from it and set on the terrain.
			ChunkController chunk = App.ChunkManager.ChunkControllerForChunk(App.ChunkManager.ModelStreamer.GetSceneAtPosition(c.transform.position));
			Vector3 at = c.transform.position + new Vector3(4f, 0f, 3f);
			chunk.CreateBreakable(new Vector3(at.x, Ground(at), at.z), Quaternion.identity, 0);
			EngineLoop.RunSeconds(0.2f);
			// FindObjectOfType takes the first fruit interaction in the scene, the new bush's in a
			// fresh world, and its fruit is made available directly.
			FruitInteraction fruit = Object.FindObjectOfType<FruitInteraction>();
			fruit.NetworkFruitAvailable(true);
			float max = c.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Energy);
			// Energy is set to 40% of its maximum; eating must bring it above 90%, with the
			// creature within 2 units of the bush.
			c.attributeSystem.SetValue(AttributeSystem.AttributeType.Energy, max * 0.4f);

			Game.Until(() => !fruit.FruitAvailable, 8f);

			Assert.True(c.attributeSystem.GetValue(AttributeSystem.AttributeType.Energy) > max * 0.9f);
			Assert.True(Vector3.Distance(c.transform.position, at) < 2f);
			Assert.Empty(Game.Errors);
		}

		// Body, Eye, two Mouths and two Legs put on the body's bottom face, as the edit orb adds them: a leg
		// on the bottom turns to the side (GeneBeam.ReorientateLimb) and gets its thigh, calf and foot
		static CreatureController OrbBuilt(Vector3 at)
		{
			LifeBlockModel body = new LifeBlockModel(BodyId);
			new LifeBlockModel(EyeId).AttachToParent(body, Orientation.Forward, 0, new Vector3(0f, 0.33f, 0.75f));
			foreach (float x in new[] { -0.33f, 0.33f })
			{
				new LifeBlockModel(MouthId).AttachToParent(body, Orientation.Forward, 0, new Vector3(x, -0.33f, 0.75f));
				LifeBlockModel leg = new LifeBlockModel(LegId);
				// An x below zero picks the left face, so the leg at −0.33 goes left and the one
				// at 0.33 goes right.
				leg.AttachToParent(body, x < 0 ? Orientation.Left : Orientation.Right, 0, new Vector3(x, -0.75f, 0f));
				// Each leg gets three parts on nodes 0 to 2 with ids LegId+1+node; body, eye and
				// two sides of mouth, leg and three parts give 1 + 1 + 2 × 5 = 12 blocks, the
				// count waited for.
				for (byte node = 0; node < 3; node++) new LifeBlockModel(LegId + 1 + node).AttachToParent(leg, Orientation.Forward, 0, Vector3.zero, node);
			}
			App.EntityFactory.AddCreature(body, at, true);
			return Wait(x => x.Creature.blocks.Count == 12);
		}

		[Fact]
		public void ABerryThrownBesideACreatureIsEatenAndFeedsIt()
		{
			Game.NewGame("Creative");
			CreatureController c = OrbBuilt(Player + new Vector3(3f, 0f, 9f));
			float max = c.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Energy);
			// Energy starts at half; the berry must lift it above 75%, raise the player's fed
			// count and give the player a positive friend index.
			c.attributeSystem.SetValue(AttributeSystem.AttributeType.Energy, max * 0.5f);
			int fed = App.LocalPlayer.playerAnalytics.fedCreatureCount;

			BuildingTests.Equip(Berry);
			// Looking 0.1 down aims the throw at the ground near the creature; Single() needs the
			// berry to be the only item, and its destruction ends the wait.
			BuildingTests.Look(-0.1f);
			Game.Do("key Mouse0", 0.5f);
			ItemEntity berry = Object.FindObjectsOfType<ItemEntity>().Single();
			Game.Until(() => berry == null, 10f);

			Assert.True(c.attributeSystem.GetValue(AttributeSystem.AttributeType.Energy) > max * 0.75f);
			Assert.True(App.LocalPlayer.playerAnalytics.fedCreatureCount > fed);
			Assert.True(c.empathicIntelligence.FriendIndex(App.LocalPlayer) > 0f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ThePlayerRidesATameCreatureBySaddle()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 1.8f, true);
			// A fed interaction of 100 is recorded before the mount key is pressed.
			c.empathicIntelligence.AddInteraction(App.LocalPlayer, jalbevik.creatures.entity.empathicintelligence.InteractionType.FedByEntity, 100f);
			EngineLoop.RunSeconds(0.5f);
			Vector3 start = c.transform.position;

			// E mounts: the player takes control of the creature and is parented to the saddle's
			// MountPoint.
			Game.Do("key E");
			Assert.Same(c, App.LocalPlayer.ControlledCreature);
			Assert.Equal(CreatureController.ControllerState.PlayerControlled, c.ActiveState);
			Assert.Equal("MountPoint", App.LocalPlayer.transform.parent.name);

			Game.Do("key W 2", 2f);
			// The creature was built ahead along +z, so riding forward for 2 seconds must add more
			// than 4 units of z, with the player above the root block.
			Assert.True(c.transform.position.z - start.z > 4f, "rode to " + c.transform.position);
			Assert.True(Player.y > c.Creature.rootBlock.transform.position.y);

			// E again dismounts, unparents the player and returns the creature to AI control.
			Game.Do("key E");
			Assert.Null(App.LocalPlayer.ControlledCreature);
			Assert.Null(App.LocalPlayer.transform.parent);
			Assert.Equal(CreatureController.ControllerState.AIControlled, c.ActiveState);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ATiredCreatureSleepsKneelingUntilSomethingHitsIt()
		{
			Game.Boot();
			EngineLoop.RunSeconds(12f, 0.25f);	// a creature naps 16 s into the game at the earliest
			// Boot and the clicks stand in for Game.NewGame here, whose own Boot would reset the
			// engine loop and lose the 12 seconds run on the menu.
			Game.Click("MainMenu/NewGameButton");
			Game.Click("NewGameMenu/CreativeButton");
			Game.Click("NewGameMenu/StartButton");
			Game.Until(() => App.LocalPlayer != null && Game.Shown("InGameHUD"), 60f);
			CreatureController c = BuildStrong(Player + Vector3.forward * 4f);
			// Rest is set to 20 before waiting for sleep.
			c.attributeSystem.SetValue(AttributeSystem.AttributeType.Rest, 20f);

			Game.Until(() => c.Sleeping, 5f);
			EngineLoop.RunSeconds(0.5f);
			Assert.True(c.Kneeling);
			Assert.Equal(Creature.CreatureAnimationState.EYECLOSED, c.Creature.animationState);
			// Asleep means kneeling, eyes closed and zero movement input.
			Assert.Equal(Vector3.zero, c.Command.moveInput);

			// Item 32 is dropped 2 units above the root block so it falls onto the creature; the
			// creature must wake within 3 seconds and stop kneeling.
			App.EntityFactory.InstantiateItem(32, c.Creature.rootBlock.transform.position + Vector3.up * 2f, Quaternion.identity, null, null, -1, -1, item => item.Drop());
			Game.Until(() => !c.Sleeping, 3f);
			Assert.False(c.Kneeling);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void PettingByAStrangerAngersACreature()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 3f);

			// No interaction with the player is recorded first, so the pet comes from a stranger;
			// the creature must turn angry at the player without fighting to kill.
			App.GlobalRPC.PetCreature(c, App.LocalPlayer);
			EngineLoop.RunSeconds(0.5f);

			Assert.Equal(Emotion.Angry, c.ai.CurrentEmotion);
			Assert.False(c.ai.FightToKill);
			Assert.Same(App.LocalPlayer, c.ai.ThreatEntity);
			Assert.Equal(Creature.CreatureAnimationState.ANGRY, c.Creature.animationState);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AStarvingCreatureTurnsSadAndKneels()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 3f);

			// Energy of 1 must make the creature sad within 2 seconds; half a second later it
			// kneels with the sad animation.
			c.attributeSystem.SetValue(AttributeSystem.AttributeType.Energy, 1f);
			Game.Until(() => c.ai.CurrentEmotion == Emotion.Sad, 2f);
			EngineLoop.RunSeconds(0.5f);

			Assert.True(c.Kneeling);
			Assert.Equal(Creature.CreatureAnimationState.SAD, c.Creature.animationState);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void AKilledCreatureFallsApartIntoTheItemsOfItsBlocks()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 4f);
			// Items already in the world are counted first.
			int items = Object.FindObjectsOfType<ItemEntity>().Length;

			// 1000 damage is far above the 50 health the saved creature spawns with, so it is dead
			// after a tenth of a second and then removed.
			App.GlobalRPC.DamageEntity(c, App.LocalPlayer, 1000f);
			EngineLoop.RunSeconds(0.1f);
			Assert.Equal(CreatureController.ControllerState.Dead, c.ActiveState);
			Game.Until(() => c == null, 5f);

			int[] dropped = Object.FindObjectsOfType<ItemEntity>().Select(i => i.ItemDefinitionRef.id).OrderBy(i => i).ToArray();
			// Drop ids are sorted, so order does not matter; as many leading entries as there were
			// earlier items are skipped before the rest are matched against the eight expected
			// ids.
			Assert.Equal(new[] { 1, 2, 3, 3, 3, 3, 4, 4 }, dropped.Skip(items));
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ACreatureInAnEditOrbIsFrozenUntilTheOrbCloses()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 5f);
			// The orb is created at the creature, owned by the local player and bound to the
			// creature by networked id; the creature must be frozen within 3 seconds.
			App.GlobalRPC.CreateEditOrb(c.transform.position, App.LocalPlayer.NetworkedId, c.NetworkedId);
			Game.Until(() => c.ActiveState == CreatureController.ControllerState.Frozen, 3f);
			float rest = c.attributeSystem.GetValue(AttributeSystem.AttributeType.Rest);

			// A pet like the one that angers a stranger's creature leaves this frozen one neutral,
			// and its rest does not change over 2 seconds.
			App.GlobalRPC.PetCreature(c, App.LocalPlayer);
			EngineLoop.RunSeconds(2f);
			Assert.True(c.AllowEdit && c.motor.hoverMode && c.Creature.Frozen);
			Assert.Equal(Emotion.Neutral, c.ai.CurrentEmotion);
			Assert.Equal(rest, c.attributeSystem.GetValue(AttributeSystem.AttributeType.Rest));

			// Turning edit mode off closes the orb; the creature returns to AI, unfreezes, lands
			// within 5 seconds and leaves hover mode with its root 1 to 2 units above the ground.
			Object.FindObjectOfType<EditOrbTrigger>().SetEditModeActive(false);
			Game.Until(() => c.ActiveState == CreatureController.ControllerState.AIControlled, 2f);
			Assert.False(c.Creature.Frozen);
			Game.Until(() => c.motor.Grounded, 5f);
			EngineLoop.RunSeconds(1f);
			Assert.False(c.motor.hoverMode);
			Assert.InRange(c.Creature.rootBlock.transform.position.y, Ground(c.transform.position) + 1f, Ground(c.transform.position) + 2f);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ACreatureKeepsItsBodyAndWhatItKnowsOfThePlayerThroughSaveAndLoad()
		{
			Game.NewGame("Creative");
			CreatureController c = BuildStrong(Player + Vector3.forward * 5f, true);
			c.empathicIntelligence.AddInteraction(App.LocalPlayer, jalbevik.creatures.entity.empathicintelligence.InteractionType.FedByEntity, 100f);
			// Hash and position are read before the save so the reloaded creature can be checked
			// against them.
			string kind = c.EmpathicHash;
			Vector3 at = c.transform.position;

			SaveAndReload();
			// c is looked up again in the loaded world, with 30 seconds allowed for it to appear.
			c = Wait(x => true, 30f);

			Assert.Equal(kind, c.EmpathicHash);
			// The 11 saved blocks plus three extras make 14, and the saddle must still be among
			// them.
			Assert.Equal(14, c.Creature.blocks.Count);
			Assert.Contains(c.Creature.blocks, b => b.Model.Data.HashId == SaddleId);
			Assert.True(Vector3.Distance(at, c.transform.position) < 1f);
			// The fed interaction of 100 must come back as a friend index from 0.2 to 0.3.
			Assert.InRange(c.empathicIntelligence.FriendIndex(App.LocalPlayer), 0.2f, 0.3f);
			Assert.Empty(Game.Errors);
		}
	}
}
