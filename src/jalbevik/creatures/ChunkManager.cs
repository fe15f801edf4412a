/*
 * Streams world regions in and out of the game as the model streamer raises load and unload
 * events. Each region's saved entities are read from disk on a worker thread; with no saved file,
 * a fresh structure is spawned and the region's registered spawners are run. Unloads, cleanup and
 * the loading screen all wait on chunksLoading, so they act only once a region has finished
 * loading. Unloading gathers the region's entities by position, can serialize them into a
 * per-region file, and then destroys them. Whole-game save and load write the camera, time of day,
 * spawn pose and player to one file, and NewGame resets these before streaming starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Threading;
using UnityEngine;
using System.Collections.Generic;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.items;
using jalbevik.creatures.lifeblock;
using BeardedManStudios.Network.Unity;
using BeardedManStudios.Network;

namespace jalbevik.creatures
{
	public class ChunkManager : MonoBehaviour 
	{
		/// <summary>
		/// Seconds to pause between spawn batches, deserialized records and destroys, so region
		/// work is spread over many frames instead of one.
		/// </summary>
		const float LOAD_DELAY = 0.1f;
		/// <summary>
		/// When false, region files are never read on load and never written on unload, so every
		/// region loads with fresh content.
		/// </summary>
		public bool saveData;
		public Streamer TerrainStreamer;
		public Streamer ModelStreamer;
		public Streamer AmbientSoundStreamer;
		/// <summary>
		/// Folder name under SavedGameDirectory. LoadGame and NewGame replace it, and region reads
		/// and writes use whatever value is current when they run.
		/// </summary>
		string saveGameName = "SaveGame1";
		/// <summary>
		/// Spawners registered per region. They are run only when that region loads without saved
		/// data.
		/// </summary>
		Dictionary<SceneSplit, List<SpawnEntity>> spawnPointsPerChunk;
		/// <summary>
		/// One structure controller per loaded region. Dictionary.Add throws on a repeated key, so
		/// RemoveSpawnersFromChunk must drop a region's entry before that region can load again.
		/// </summary>
		public Dictionary<SceneSplit, ChunkController> chunkControllers;
		/// <summary>
		/// Regions whose deserialization or spawning coroutine is still running. Those coroutines
		/// remove their own entry when they finish, and waiters poll this list every frame.
		/// </summary>
		List<SceneSplit> chunksLoading;
		/// <summary>
		/// Latest file write thread per region, so a later read of that region waits for it.
		/// </summary>
		Dictionary<SceneSplit, Thread> pendingWrites = new Dictionary<SceneSplit, Thread>();
		/// <summary>
		/// All known entities. Unloading filters this set by position, and CleanUp destroys
		/// whatever is still in it.
		/// </summary>
		public HashSet<IEntity> entities;

		// Internal
		public int loadedCreatures;
		/// <summary>
		/// Set to the platform's persistent data folder in Awake, and every save path is built from
		/// it.
		/// </summary>
		public string AppPath;
		/// <summary>
		/// Spawn pose, chosen by NewGame or restored by LoadGame, and written back by SaveGame.
		/// </summary>
		public Vector3 spawnPosition;
		public Quaternion spawnRotation;

		#region Setup

		/// <summary>
		/// A save counts as existing when its folder exists; the save.csg file inside is not
		/// checked.
		/// </summary>
		public bool SavedGameExists(string saveGameName)
		{
			return Directory.Exists(SavedGamePath(saveGameName));
		}

		/// <summary>
		/// Removes the whole save folder recursively. A failure is only logged, so the caller gets
		/// no signal that files remain.
		/// </summary>
		public void DeleteSavedGame(string saveGameName)
		{
			if (this.SavedGameExists(saveGameName))
			{
				try
				{
					Directory.Delete(SavedGamePath(saveGameName), true);
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.Message);
				}
			}
		}

		/// <summary>
		/// Full paths of every save folder. The root folder is created first, so listing on a first
		/// run returns an empty array instead of throwing.
		/// </summary>
		public string[] SavedGames
		{
			get
			{
				// Create the directory if it does not exist.
				if (!System.IO.Directory.Exists(App.ChunkManager.SavedGameDirectory))
				{
					Directory.CreateDirectory(App.ChunkManager.SavedGameDirectory);
				}
				return System.IO.Directory.GetDirectories(App.ChunkManager.SavedGameDirectory);
			}
		}

		public string SavedGameDirectory
		{
			get { return Path.GetFullPath (string.Format ("{0}/SavedGames", AppPath)); }
		}

		string SavedGamePath (string saveName)
		{
			return Path.GetFullPath (string.Format ("{0}/{1}", SavedGameDirectory, saveName));
		}

		/// <summary>
		/// Region file path built from the region indices, e.g. save SaveGame1 with posX 3 and posZ
		/// 12 gives SavedGames/SaveGame1/Chunks/3_12.csc.
		/// </summary>
		string SavedChunkPath (string saveName, int posX, int posZ)
		{
			return Path.GetFullPath (string.Format ("{0}/Chunks/{1}_{2}.csc", SavedGamePath (saveName), posX, posZ));
		}

		/// <summary>
		/// Streamers are chosen by child object name. Any child that is neither StreamerTerrain nor
		/// StreamerModels becomes the ambient sound streamer, so the last such child found wins.
		/// The model streamer's load and unload events then drive all region work in this class.
		/// </summary>
		void Awake()
		{
			this.entities = new HashSet<IEntity>();
			AppPath = Application.persistentDataPath;
			spawnPointsPerChunk = new Dictionary<SceneSplit, List<SpawnEntity>>();
			chunkControllers = new Dictionary<SceneSplit, ChunkController>();
			chunksLoading = new List<SceneSplit>();

			Streamer[] streamers = GetComponentsInChildren<Streamer>(true);
			foreach (Streamer s in streamers)
			{
				if (s.gameObject.name == "StreamerTerrain")
				{
					this.TerrainStreamer = s;
				}
				else if (s.gameObject.name == "StreamerModels")
				{
					this.ModelStreamer = s;
				}
				else
				{
					this.AmbientSoundStreamer = s;
				}
			}

			ModelStreamer.GenerateChunksIfNotFound = true;
			ModelStreamer.ChunkLoaded += LoadChunk;
			ModelStreamer.ChunkUnloaded += UnloadChunk;
		}

		/// <summary>
		/// Only the terrain and ambient sound streamers are started here; this method does not
		/// start the model streamer.
		/// </summary>
		void Start()
		{
			this.TerrainStreamer.StartStreaming();
			this.AmbientSoundStreamer.StartStreaming();
		}
		#endregion

		/// <summary>
		/// Tears down all streamed regions and entities behind a loading screen, then calls the
		/// callback once the teardown is done.
		/// </summary>
		public void CleanUp(Action callback=null)
		{
			StartCoroutine(CleanUpRoutine(callback));
		}

		IEnumerator CleanUpRoutine(Action callback)
		{
			// Show a loading screen
			App.UI.PushWindow(GameUI.Window.LoadingScreen, false);

			this.ModelStreamer.StopStreaming();

			// Wait for all chucks to finish loading.
			SceneSplit[] scenes = chunksLoading.ToArray();
			foreach (SceneSplit scene in scenes)
			{
				yield return StartCoroutine(WaitForChunkToFinishLoading(scene));
			}

			// Clean up the streamers
			this.ModelStreamer.CleanupStreamer();
			
			// Wait for all chuck controllers to be destroyed
			while(this.chunkControllers.Count != 0)
			{
				// Controllers leave the dictionary only through RemoveSpawnersFromChunk during
				// unloading, so this wait lasts until every region's unload routine has reached
				// that step.
				yield return null;
			}

			// Destroy any remaining entities.
			foreach (IEntity ent in this.entities)
			{
				// Destroyed through the networking layer rather than Object.Destroy, because each
				// entity is handled through its networked object. The set itself is not cleared
				// here.
				Networking.Destroy(ent.NetworkedObject);
			}

			App.UI.PopWindow(true);

			if(callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Registers a spawner for a region and creates that region's list on first use.
		/// </summary>
		public void AddSpawnerToChunk(SceneSplit chunk, SpawnEntity obj)
		{
			List<SpawnEntity> spawners;

			if (this.spawnPointsPerChunk.ContainsKey(chunk))
			{
				spawners = this.spawnPointsPerChunk[chunk];
			}
			else
			{
				spawners = new List<SpawnEntity>();
				this.spawnPointsPerChunk.Add(chunk, spawners);
			}

			spawners.Add(obj);
		}

		/// <summary>
		/// Drops both the region's spawners and its structure controller. It is called during
		/// unloading, and the emptied controller dictionary is what CleanUp waits for.
		/// </summary>
		public void RemoveSpawnersFromChunk(SceneSplit chunk)
		{
			if (this.spawnPointsPerChunk.ContainsKey(chunk))
			{
				this.spawnPointsPerChunk.Remove(chunk);
			}

			if(this.chunkControllers.ContainsKey(chunk))
			{
				this.chunkControllers.Remove(chunk);
			}
		}

		public ChunkController ChunkControllerForChunk(SceneSplit chunk)
		{
			if (this.chunkControllers.ContainsKey(chunk))
			{
				return this.chunkControllers[chunk];
			}

			return null;
		}

		#region Loading & Unloading
		/// <summary>
		/// Called by the model streamer when a region comes into range. Clients skip disk reads
		/// entirely. Elsewhere the file is read on a new thread so disk access does not stall the
		/// frame.
		/// </summary>
		public void LoadChunk(SceneSplit scene)
		{
			// don't load chunks from disk on the client.
			if(App.CurrentState == App.AppStateType.Client)
			{
				return;
			}

			chunksLoading.Add(scene);
			Thread pendingWrite;
			pendingWrites.TryGetValue(scene, out pendingWrite);
			Thread thread = new Thread(new ParameterizedThreadStart(ReadFromDisk));
			thread.Start(new object[] { scene, pendingWrite });
		}

		void ReadFromDisk(object args)
		{
			// A thread start takes a single object, so the region is packed into an array and
			// unpacked here.
			SceneSplit scene = (SceneSplit)(((object[])args)[0]);
			Thread pendingWrite = (Thread)(((object[])args)[1]);
			if (pendingWrite != null)
			{
				pendingWrite.Join();
			}
			byte[] data = null;

			string filePath = SavedChunkPath(this.saveGameName, scene.posX, scene.posZ);
			// With saving off or no file for this region, data stays null and ChunkDataReady
			// spawns a fresh region.
			if (saveData && File.Exists(filePath))
			{
				data = File.ReadAllBytes(filePath);
			}

			// Unity objects and coroutines may only be touched on the main thread, so the result
			// is handed back through MainThreadManager.
			MainThreadManager.Run(() =>
			{
				ChunkDataReady(scene, data);
			});
		}

		/// <summary>
		/// A saved region is deserialized, and that also restores its structure controller. An
		/// unsaved region gets a new structure placed at region index times region size, e.g. posX
		/// 2 with xSize 100 puts it at x = 200.
		/// </summary>
		void ChunkDataReady(SceneSplit scene, byte[] data)
		{
			if (data != null)
			{
				// Already marked as loading in LoadChunk, so an unload that arrives
				// meanwhile waits for it.
				StartCoroutine(Deserialize(data, scene));
			}
			else
			{
				// Spawn the global structure.
				LifeBlockModel model = new LifeBlockModel(LifeblockFactory.StructurePlaneID);
				App.EntityFactory.InstantiateChunk(model, new Vector3 (scene.posX * ModelStreamer.sceneCollection.xSize, 0, scene.posZ * ModelStreamer.sceneCollection.zSize), Quaternion.identity, (ChunkController ctrl) =>
				{
					chunkControllers.Add(scene, ctrl);
					ctrl.name = "GlobalStructure " + scene.posX + " " + scene.posZ;

					// A region stays marked as loading only when it has spawners. Without them, it
					// counts as loaded as soon as its controller is registered.
					if (spawnPointsPerChunk.ContainsKey(scene))
					{
						StartCoroutine(StartNewObjects(scene, spawnPointsPerChunk[scene]));
					}
					else
					{
						chunksLoading.Remove(scene);
					}
				});
			}
		}

		/// <summary>
		/// Starts each spawner and pauses LOAD_DELAY after indices 0, 100, 200 and so on. A
		/// destroyed spawner ends the loop early, but the region is still marked as loaded
		/// afterwards.
		/// </summary>
		IEnumerator StartNewObjects(SceneSplit scene, List<SpawnEntity> spawnPointsPerChunk)
		{
			SpawnEntity[] spawnEnts = spawnPointsPerChunk.ToArray();
			for (int i = 0; i < spawnEnts.Length; i++)
			{
				if (spawnEnts[i] == null) { break; } // The spawner has been destroyed, abort.
				spawnEnts[i].StartGame();

				if (i%100 == 0)
				{
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}

			chunksLoading.Remove(scene);
		}

		/// <summary>
		/// Called by the model streamer when a region leaves range. saveData is captured at this
		/// call, and overFrames spaces each destroy by LOAD_DELAY.
		/// </summary>
		public void UnloadChunk(SceneSplit scene, bool overFrames)
		{
			StartCoroutine(UnloadChunkRoutine(this.saveData, scene, overFrames));
		}

		IEnumerator WaitForChunkToFinishLoading(SceneSplit scene)
		{
			while(chunksLoading.Contains(scene))
			{
				yield return null;
			}
		}
		/// <summary>
		/// The order matters. Waiting for loading first means no half-built entity is missed.
		/// Gathering entities before saving means the file holds exactly the set that is then
		/// destroyed.
		/// </summary>
		IEnumerator UnloadChunkRoutine(bool save, SceneSplit scene, bool overFrames)
		{
			// Wait for the chunk to finish loading before unloading it.
			yield return StartCoroutine(WaitForChunkToFinishLoading(scene));

			// Collected by current position, so an entity that walked in from a neighbouring
			// region is saved and destroyed with this one.
			HashSet<IEntity> entitiesSet = ChunkEntities(scene);

			if(save)
			{
				yield return StartCoroutine(SaveChunk(scene, entitiesSet));

			}

			this.RemoveSpawnersFromChunk(scene);

			foreach (IEntity entity in entitiesSet)
			{
				Networking.Destroy(entity.NetworkedObject);
				if (overFrames)
				{
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}

			// Temporary-tagged networked objects are destroyed but never saved.
			HashSet<SimpleNetworkedMonoBehavior> tempEnts = this.ChunkTempEntities(scene);
			foreach (SimpleNetworkedMonoBehavior entity in tempEnts)
			{
				Networking.Destroy(entity);
				if (overFrames)
				{
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}

			// Takes every Temporary-tagged object in the region, including those without a
			// networked component.
			HashSet<GameObject> tempObjs = this.ChunkTempObjects(scene);
			foreach (GameObject obj in tempObjs)
			{
				Destroy(obj);
				if (overFrames)
				{
					yield return new WaitForSeconds(LOAD_DELAY);
				}
			}
		}
		#endregion

		#region Entities in Chunks
		/// <summary>
		/// Filters the global entity set by which region the streamer maps each position to.
		/// Destroyed entries and positions outside any region are skipped.
		/// </summary>
		HashSet<IEntity> ChunkEntities(SceneSplit chunk)
		{
			HashSet<IEntity> chunkEnts = new HashSet<IEntity>();
			foreach (IEntity ent in this.entities)
			{
				if (ObjectUtility.IsNullOrDestroyed(ent))
				{
					continue;
				}

				var entChunk = ModelStreamer.GetSceneAtPosition(ent.transform.position);

				if (entChunk == null)
				{
					continue;
				}

				if (chunk == entChunk)
				{
					chunkEnts.Add(ent);
				}
			}

			return chunkEnts;
		}

		/// <summary>
		/// Uses the same position test as ChunkEntities, applied to Temporary-tagged objects that
		/// carry a networked component. Each call scans the whole scene for the tag.
		/// </summary>
		HashSet<SimpleNetworkedMonoBehavior> ChunkTempEntities(SceneSplit chunk)
		{
			HashSet<SimpleNetworkedMonoBehavior> chunkEnts = new HashSet<SimpleNetworkedMonoBehavior>();

			GameObject[] tempObjs = GameObject.FindGameObjectsWithTag("Temporary");
			foreach (GameObject obj in tempObjs)
			{
				SimpleNetworkedMonoBehavior networkedObj = obj.GetComponent<SimpleNetworkedMonoBehavior>();
				if (ObjectUtility.IsNullOrDestroyed(networkedObj))
				{
					continue;
				}

				var entChunk = ModelStreamer.GetSceneAtPosition(obj.transform.position);
				if (entChunk == null)
				{
					continue;
				}

				if (chunk == entChunk)
				{
					chunkEnts.Add(networkedObj);
				}
			}
			return chunkEnts;
		}

		HashSet<GameObject> ChunkTempObjects(SceneSplit chunk)
		{
			HashSet<GameObject> chunkEnts = new HashSet<GameObject>();

			GameObject[] tempObjs = GameObject.FindGameObjectsWithTag("Temporary");

			foreach (GameObject obj in tempObjs)
			{
				var entChunk = ModelStreamer.GetSceneAtPosition(obj.transform.position);
				if (entChunk == null)
				{
					continue;
				}

				if (chunk == entChunk)
				{
					chunkEnts.Add(obj);
				}
			}
			return chunkEnts;
		}
		#endregion

		#region Saving
		/// <summary>
		/// File format: a four-byte count, then for each entity a type byte followed by that entity's
		/// own data; Deserialize reads in the same order. Entities are written one per frame, and
		/// then the finished stream goes to disk on a new thread.
		/// </summary>
		IEnumerator SaveChunk(SceneSplit scene, HashSet<IEntity> entitiesSet)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			// Write out the number of entities.
			int entityCount = entitiesSet.Count;
			writer.Write(entityCount);

			foreach (IEntity entity in entitiesSet)
			{
				writer.Write((byte)entity.EntityType);
				entity.WriteData(writer); // The entity type is needed to allow deserialize to create the correct game object.

				// Yield after each entity.
				yield return null;
			}

			Thread writeThread = new Thread(new ParameterizedThreadStart(WriteToDisk));
			pendingWrites[scene] = writeThread;
			writeThread.Start(new object[] { stream, scene.posX, scene.posZ });
		}

		/// <summary>
		/// Runs on the writer thread. It creates the Chunks folder on the first save and overwrites
		/// any earlier file for the region.
		/// </summary>
		void WriteToDisk(object args)
		{
			MemoryStream stream = (MemoryStream)(((object[])args)[0]);
			int posX = (int)(((object[])args)[1]);
			int posZ = (int)(((object[])args)[2]);

			byte[] data = stream.ToArray();
			string filePath = SavedChunkPath(this.saveGameName, posX, posZ);

			// Ensure the dirs exist before writing
			Directory.CreateDirectory (filePath.Substring (0, filePath.LastIndexOf (Path.DirectorySeparatorChar)));

			File.WriteAllBytes(filePath, data);
		}
		#endregion

		#region Loading
		/// <summary>
		/// Reads the SaveChunk format and sends each record to its type's ReadData according to the
		/// type byte, pausing LOAD_DELAY after every record. Unknown types still count as loaded,
		/// so the final wait can finish.
		/// </summary>
		IEnumerator Deserialize(byte[] data, SceneSplit scene)
		{
			MemoryStream stream = new MemoryStream(data);
			BinaryReader reader = new BinaryReader(stream);

			int entityCount = reader.ReadInt32();
			int loadedEntities = 0;
			for (int i = 0; i < entityCount; i++)
			{
				EntityType entityType = (EntityType)reader.ReadByte();
				switch (entityType)
				{
					case EntityType.Creature:
						CreatureController.ReadData(reader);
						loadedEntities++;
						break;

					case EntityType.Item:
					case EntityType.Food:
					case EntityType.Ball:
					case EntityType.Bomb:
						ItemEntity.ReadData(reader);
						loadedEntities++;
						break;

					case EntityType.Chest:
						ChestEntity.ReadData(reader);
						loadedEntities++;
						break;

					case EntityType.Structure:
						// The structure arrives through a callback, possibly frames later. That is
						// why loadedEntities is polled below rather than assumed complete when the
						// loop ends.
						ChunkController.ReadData(reader, (ChunkController ctrl) =>
						{
							chunkControllers.Add(scene, ctrl);
							loadedEntities++;
						});
						break;
					case EntityType.Egg:
						EggEntity.ReadData(reader);
						loadedEntities++;
						break;

					default:
						Debug.LogError("Unknown entity: " + entityType);
						loadedEntities++;
						break;
				}

				// To prevent stutters, yield (in the editor anyways)
				yield return new WaitForSeconds(LOAD_DELAY);
			}

			// Wait until all the entities are loaded.
			while (loadedEntities != entityCount)
			{
				yield return null;
			}

			chunksLoading.Remove(scene);
		}
		#endregion

		#region Game State
		/// <summary>
		/// Writes the whole-game file, and LoadGame reads the fields back in exactly this order.
		/// The schema version comes first, so a mismatched file is refused before anything else is
		/// read. Does nothing without a local player. Region data is not written here, because
		/// regions save as they unload.
		/// </summary>
		public void SaveGame()
		{
			if (App.LocalPlayer == null) { return; }
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(App.SAVE_FILE_SCHEMA_VERSION);
			SpeciesMemory.Serialize(writer);
			writer.Write((byte)App.GameplayMode);
			Serialization.WriteVector3(App.Cam.CameraTransform.position, writer);
			writer.Write(TOD_Sky.Instance.Cycle.Hour);
			Serialization.WriteVector3 (spawnPosition, writer);
			Serialization.WriteQuaternion (spawnRotation, writer);
			App.LocalPlayer.WriteData(writer); // The entity type is needed to allow deserialize to create the correct game object.

			// The save name plus the file name, e.g. SavedGames/SaveGame1/save.csg.
			string filePath = Path.GetFullPath(SavedGamePath(saveGameName + "/save.csg"));

			// Ensure the dirs exist before writing
			Directory.CreateDirectory (filePath.Substring (0, filePath.LastIndexOf (Path.DirectorySeparatorChar)));

			File.WriteAllBytes(filePath, stream.ToArray());
		}

		/// <summary>
		/// Sets the save name before any region loads, so region files are read from the chosen
		/// save.
		/// </summary>
		public void LoadGame(string saveName)
		{
			App.UI.PushWindow(GameUI.Window.LoadingScreen, false);

			this.saveGameName = saveName;

			byte[] data;
			string filePath = Path.GetFullPath(SavedGamePath(saveGameName + "/save.csg"));
			if (File.Exists(filePath))
			{
				data = File.ReadAllBytes(filePath);
				MemoryStream stream = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(stream);
				int schemaVersion = reader.ReadInt32 ();
				// A version mismatch stops before any field is applied and sends the game back to
				// the menu.
				if (schemaVersion != App.SAVE_FILE_SCHEMA_VERSION)
				{
					Debug.LogError ("Save File version " + schemaVersion + " does not equal current version: " + App.SAVE_FILE_SCHEMA_VERSION + " can not load it");
					App.UI.MessageBox.Toast("Save game version mismatch.  Start a new game.", 10);
					App.SetActiveState(App.AppStateType.Menu);
					StartCoroutine (WaitToDismissLoadingScreen ());
					return;
				}
				SpeciesMemory.Deserialize(reader);
				App.GameplayMode = (App.GameplayType)reader.ReadByte ();
				// Streaming is seeded from the saved camera position, not the spawn point, so
				// regions load around where the camera last was.
				App.ChunkManager.SetStartingStreamPosition (Serialization.ReadVector3(reader));
				TOD_Sky.Instance.Cycle.Hour = reader.ReadSingle ();
				spawnPosition = Serialization.ReadVector3 (reader);
				spawnRotation = Serialization.ReadQuaternion(reader);

				PlayerController.ReadData(reader);
			}
			else
			{
				Debug.LogError("Failed to load game");
				App.UI.MessageBox.Toast("Failed to load game.  Start a new game.", 10);
				App.SetActiveState(App.AppStateType.Menu);
			}

			// Also reached when the file is missing, so the loading screen is dismissed in that
			// case too.
			StartCoroutine (WaitToDismissLoadingScreen ());
		}
			
		/// <summary>
		/// Starts a fresh game under saveName. Streaming and the camera are placed at the spawn
		/// point, species memory is cleared, and the player appears within 5 units of that point.
		/// </summary>
		public void NewGame (string saveName)
		{
			App.UI.PushWindow(GameUI.Window.LoadingScreen, false);

			this.saveGameName = saveName;

			spawnPosition = App.GetSpawnPoint (false).position;
			spawnRotation = App.GetSpawnPoint (false).rotation;
			this.SetStartingStreamPosition(spawnPosition);
			SpeciesMemory.Reset ();


			// Spawn the player
			App.EntityFactory.InstantiatePlayer(spawnPosition + UnityEngine.Random.insideUnitSphere*5, spawnRotation, null);

			// Adventure mode starts the clock at hour 7; every other mode starts at hour 15.
			if (App.GameplayMode == App.GameplayType.Adventure)
			{
				TOD_Sky.Instance.Cycle.Hour = 7;
			}
			else
			{
				TOD_Sky.Instance.Cycle.Hour = 15;
			}

			StartCoroutine (WaitToDismissLoadingScreen ());
		}

		/// <summary>
		/// After a fixed one-second delay, waits on a snapshot of the regions still loading;
		/// regions that start loading after the snapshot are not waited for. The window is popped
		/// only if the loading screen is still the active one.
		/// </summary>
		IEnumerator WaitToDismissLoadingScreen()
		{
			yield return new WaitForSeconds (1);

			// Wait for all chucks to finish loading.
			SceneSplit[] scenes = chunksLoading.ToArray();
			foreach (SceneSplit scene in scenes)
			{
				yield return StartCoroutine(WaitForChunkToFinishLoading(scene));
			}

			if (App.UI.ActiveWindow == GameUI.Window.LoadingScreen)
				App.UI.PopWindow(true);
		}

		/// <summary>
		/// Puts all three streamers and the camera at the same point, so streaming begins around
		/// it.
		/// </summary>
		void SetStartingStreamPosition(Vector3 pos)
		{
			TerrainStreamer.startingStreamingPosition = pos;
			AmbientSoundStreamer.startingStreamingPosition = pos;
			ModelStreamer.startingStreamingPosition = pos;
			App.Cam.CameraTransform.position = pos;
		}
		#endregion
	}
}
