/*
 * Turns whistle input into creature commands that are sent over the network. OwnerUpdate reads the
 * item inputs. One primary press queues a follow command once the double-press window has passed,
 * two presses within it queue a go-to-position command, and the secondary input queues an interact
 * command. Each Start method enters the whistle animation state and stores the command, and
 * Interact1Action later runs the stored one: it plays a cue, gathers creatures in range, logs
 * analytics and calls the WhistleCommand RPC for each creature. One layer mask serves both the
 * sphere search and the cursor raycasts.
 */
using System;
using System.Collections.Generic;
using jalbevik.creatures.ai;
using jalbevik.creatures.entity;
using jalbevik.creatures.networking;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.items
{
	public class WhistleItemLogic : ItemLogic
	{
		/// <summary>
		/// Built once in the constructor; it limits both the creature search and the cursor
		/// raycasts to these layers.
		/// </summary>
		private LayerMask layerMask;
		/// <summary>
		/// Holds the command queued by a Start method until Interact1Action consumes it; None means
		/// nothing is pending.
		/// </summary>
		private CreatureAI.AICommand activeCommand;
		private float lastWhistleTime;
		private bool clicked;

		private float whistleSoundRange = 30;
		private float maxTravelDistance = 60;
		/// <summary>
		/// Seconds allowed between two primary presses for them to count as a double press.
		/// </summary>
		private float catchTime = 0.25f;

		public WhistleItemLogic(EquippedItemController controller) : base(controller)
		{
			layerMask = LayerMaskExtensions.Create(
				App.Layers.BlockMove,
				App.Layers.NonblockMove,
				App.Layers.Heart,
				App.Layers.BlockMoveNoPlacement,
				App.Layers.StructurePlane,
				App.Layers.Terrain
			);

			InstructionalTextInteract1 = "Movement";
			InstructionalTextInteract2 = "Action";
		}

		public override void Interact1Action()
		{
			switch(activeCommand)
			{
			case CreatureAI.AICommand.Follow:
				AttentionCommand();
				break;
			case CreatureAI.AICommand.GotoPosition:
				//trigger gotoposition
				GotoPositionCommand();
				break;
			case CreatureAI.AICommand.InteractWithEntity:
				GoAndInteractCommand();
				break;
			}
			// Cleared after dispatch, so a repeated action call sends nothing until another
			// command is queued.
			activeCommand = CreatureAI.AICommand.None;
		}

		private void InitiateWhistle()
		{
			if (playerController)
			{
				// Skipped while animator layer 1 is transitioning or while throwing, but the Start
				// methods still queue their command either way.
				if (!playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Throw)
				{
					playerController.SetActiveState(PlayerController.ControllerState.BlowDart);
				}
			}
		}

		public override void OwnerUpdate()
		{
			if(playerController == null) return;

			if (playerController.Command.itemInteract1) 
			{
				// With catchTime 0.25, a press at 1.00 sets clicked; a second press at 1.10 falls
				// inside the window, so it queues go-to-position and cancels the pending single
				// press.
				if (Time.time - lastWhistleTime < catchTime) 
				{
					StartGotoPositionCommand();
					clicked = false;
				} 
				else
				{
					clicked = true;
				}

				lastWhistleTime = Time.time;
			}
			else if (playerController.Command.itemInteract2) 
			{
				StartGoAndInteractCommand();
			}

			// With no second press, clicked stays set until Time.time passes 1.25; then the single
			// press becomes a follow command.
			if (clicked && Time.time - catchTime > lastWhistleTime) 
			{
				StartAttentionCommand();
				clicked = false;
			}

		}

		//Whistle group commands
		//===========================================================================================================
		private void StartAttentionCommand()
		{		
			InitiateWhistle();
			activeCommand = CreatureAI.AICommand.Follow;
		}

		private void AttentionCommand()
		{
			//select creatures closest to using item
			//send command and interactentity in range
			MasterAudio.PlaySound3DFollowTransformAndForget("Whistle", itemController.characterGameObject.transform, 1.0f, 1.0f, 0, "FluteCallCmd");

			CreatureController[] closestCreatures = FindClosestCreatures(playerController.transform.position, whistleSoundRange, true);

			// actionCount logs the counter before its post-increment, so the first command reports
			// 0; worldPosition is the player's x:y:z.
			Analytics.Track ("whistleCommandSent", new Dictionary<string, object> {
				{"commandType", "Attention"},
				{"targetCount", closestCreatures.Length},
				{"actionCount", playerController.playerAnalytics.whistleCommandGivenCount++},
				{"gameMode", App.GameplayTypeInt},
				{"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)},
				{"steamID", Analytics.steamID},
				{"worldPosition", playerController.transform.position.x + ":" + playerController.transform.position.y + ":" + playerController.transform.position.z}
			});

            for (var i = 0; i < closestCreatures.Length; i++)
            {
                App.GlobalRPC.WhistleCommand(CreatureAI.AICommand.Follow, playerController, closestCreatures[i], playerController);
                // Assigned locally after the RPC, making the whistling player this creature's
                // FriendEntity.
                closestCreatures[i].ai.FriendEntity = playerController;
            }
			
		}

		private void StartGotoPositionCommand()
		{		
			InitiateWhistle();
			activeCommand = CreatureAI.AICommand.GotoPosition;
		}

		private void GotoPositionCommand()
		{
			//select creatures closest to using item
			//get position + send command
			MasterAudio.PlaySound3DFollowTransformAndForget("Whistle", itemController.characterGameObject.transform, 1.0f, 1.0f, 0, "FluteGoToPosCmd");

			CreatureController[] closestCreatures = FindClosestCreatures(playerController.transform.position, whistleSoundRange, false);
			Analytics.Track ("whistleCommandSent", new Dictionary<string, object> {
				{"commandType", "Go To"},
				{"targetCount", closestCreatures.Length},
				{"actionCount", playerController.playerAnalytics.whistleCommandGivenCount++},
				{"gameMode", App.GameplayTypeInt},
				{"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)},
				{"steamID", Analytics.steamID},
				{"worldPosition", playerController.transform.position.x + ":" + playerController.transform.position.y + ":" + playerController.transform.position.z}
			});

			for (int i = 0; i < closestCreatures.Length; i++) 
			{
				// GetPositionAtCursor runs once per creature, so the raycast is repeated for each
				// one.
				App.GlobalRPC.WhistleCommand(CreatureAI.AICommand.GotoPosition, playerController, closestCreatures[i], GetPositionAtCursor());
			}

		}

		private void StartGoAndInteractCommand()
		{		
			InitiateWhistle();
			activeCommand = CreatureAI.AICommand.InteractWithEntity;
		}

		private void GoAndInteractCommand()
		{
			//select creature closest to using item
			//get entity and send command with context
			MasterAudio.PlaySound3DFollowTransformAndForget("Whistle", itemController.characterGameObject.transform, 1.0f, 1.0f, 0, "FluteInteractCmd");
			IEntity entity = GetEntityAtCursor();
			// When nothing valid is under the cursor, only the cue plays and no creature is
			// commanded.
			if (!entity.IsNullOrDestroyed())
			{
				CreatureController[] closestCreatures = FindClosestCreatures(playerController.transform.position, whistleSoundRange, false);
				
				if(closestCreatures != null)
				{
					Analytics.Track ("whistleCommandSent", new Dictionary<string, object> {
						{"commandType", "Interact"},
						{"targetCount", closestCreatures.Length},
						{"actionCount", playerController.playerAnalytics.whistleCommandGivenCount++},
						{"gameMode", App.GameplayTypeInt},
						{"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)},
						{"steamID", Analytics.steamID},
						{"worldPosition", playerController.transform.position.x + ":" + playerController.transform.position.y + ":" + playerController.transform.position.z}
					});
				}

				for (int i = 0; i < closestCreatures.Length; i++) 
				{
					App.GlobalRPC.WhistleCommand(CreatureAI.AICommand.InteractWithEntity, playerController, closestCreatures[i], entity);
				}
			}
		}

		//Helpers
		//===========================================================================================================
		//use for non structural interactives like sheep, dogs, birds
		private IEntity GetEntityAtCursor()
		{
			IEntity entity = Entity.GetEntityAtCameraForward(playerController, layerMask, maxTravelDistance, playerController);

			// Destroyed results are turned into a plain null for callers.
			if (!entity.IsNullOrDestroyed())
			{
				return entity;
			}

			return null;
		}

		//use if structural object like a mushroom, water fountain
		private Vector3 GetPositionAtCursor()
		{
			Ray ray = new Ray(playerController.CameraPosition, playerController.CameraRotation * Vector3.forward);
			// RaycastAll returns hits in no set order, so they are sorted by distance before the
			// nearest is picked.
			RaycastHit[] hits = Physics.RaycastAll(ray, maxTravelDistance, (int)layerMask);
			var results = new List<RaycastHit>(hits);
			results.Sort(new Comparison<RaycastHit>((r1, r2) => r1.distance.CompareTo(r2.distance)));

			foreach (RaycastHit r in results)
			{
				IEntity entity = Entity.GetEntity(r.collider.gameObject);
				// The player's own colliders are passed over; the first other hit point is
				// returned even if that collider has no entity.
				if (entity == playerController)
				{
					//skip the first one
				}
				else
				{
					//structure objects can be scriptless so use frombox collider hit specific method
					return r.point;
				}
			}
			
			//default no objects hit and still want to position
			Vector3 defaultPos = playerController.transform.position + playerController.CameraRotation * Vector3.forward * maxTravelDistance;
			// When nothing is hit, the fallback point lies 60 units ahead of the player along the
			// camera direction, with its height sampled from the terrain of the scene chunk there.
			SceneSplit ss = App.ChunkManager.TerrainStreamer.GetSceneAtPosition(defaultPos);
			Terrain t = ss.sceneGo.GetComponentInChildren<Terrain>();
			defaultPos.y = t.SampleHeight(defaultPos);
			return defaultPos;
		}

		private CreatureController[] FindClosestCreatures(Vector3 center, float radius, bool inFront)
		{
			// Returns every matching creature inside the radius in overlap order; the results are
			// not sorted by distance.
			Collider[] hitColliders = Physics.OverlapSphere(center, radius, (int)layerMask);
			List<CreatureController> creaturesList = new List<CreatureController>();

			for (int i = 0; i < hitColliders.Length; i++) 
			{
				IEntity entity = Entity.GetEntity(hitColliders[i].gameObject);
				// The Contains check drops duplicates, since one creature can own several
				// colliders inside the sphere.
				if (!entity.IsNullOrDestroyed() && entity.EntityType == EntityType.Creature && !creaturesList.Contains((CreatureController)entity)) 
				{
					//don't whistle other humans or playercontrolled creatures - they have their own controller
					if(entity.EntityType == EntityType.Creature && ((CreatureController)entity).ActiveState == CreatureController.ControllerState.PlayerControlled)
					{
						continue;
					}

					if (inFront) 
					{
						Vector3 dir = (entity.transform.position - playerController.transform.position).normalized;
						// A dot product of 0.25 with camera forward is about 75.5 degrees, so
						// follow keeps only creatures within that cone around the view direction.
						if (Vector3.Dot(Camera.main.transform.forward, dir) < 0.25f) 
						{
							continue;
						}
					}
						
					creaturesList.Add((CreatureController)entity);
				}
			}

			return creaturesList.ToArray();
		}
	}
}
