/*
 * Boots the game as a single persistent Unity component. Awake brings up crash reporting, Steam,
 * tweening, the lobby server address and the three app states, then Init creates the shared
 * services that the rest of the game reaches through App's static fields. Start enters the menu
 * state, and SetActiveState is the only way to move between menu, server and client; it ends the
 * old state before starting the new one. ActivateMultiplayer and DisableMultiplayer open or close
 * a hosted game to other players and list or delist it on the lobby server. Two endless coroutines
 * age species memories and loaded eggs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using jalbevik.creatures.client;
using jalbevik.creatures.util.resourcePool;
using DarkTonic.MasterAudio;
using BehaviorDesigner.Runtime;
using jalbevik.creatures.networking;
using System.Net;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using System;
using jalbevik.creatures;
using jalbevik.creatures.client.cameras;
using jalbevik.creatures.client;
using jalbevik.creatures.util;
using jalbevik.creatures.entity.empathicintelligence;
using UnityEngine.CrashLog;
using System.Text;
using Steamworks;
using Holoville.HOTween;

namespace jalbevik.creatures {
	public class App : MonoBehaviour {
		/// <summary>
		/// Values double as indices into AppStates, so Menu, Server and Client must stay 0, 1 and 2
		/// to match the array built in Awake; Unset is -1 and must never be used as an index.
		/// </summary>
		public enum AppStateType { Unset=-1, Menu=0, Server=1, Client=2 }
		public enum GameplayType {Creative, Adventure}

		public static string Version = "0.1.03 Beta";
		public static int SAVE_FILE_SCHEMA_VERSION = 3;
		public static string UNITY_CLOUD_PROJECT_ID = "00000000-0000-0000-0000-000000000000";

		public static ChunkManager ChunkManager;
		public static ComboCam Cam;
		public static GameObject CharacterTouchControls;
		public static ParticleSpawner ParticleSpawner;
		public static GameData GameData;
		public static GameUI UI;
		public static GameLoop GameLoop;
		public static Cursor Cursor;
		public static ResourcePool Pool;
		public static Settings Settings;
		public static OnboardingHelper Onboarding;
		public static EntityFactory EntityFactory;
		public static TOD_Sky TimeOfDay;
		public static FruitSpawner FruitSpawner;
		public static EggHatcher EggHatcher;
		public static AttributeManager AttributeManager;
		public static GlobalRPC GlobalRPC;
		public static PlayerController LocalPlayer;
		public static class Layers {
			public static string Default { get { return  "Default"; } }
			public static string TransparentFX { get { return  "TransparentFX"; } }
			public static string IgnoreRaycast { get { return  "Ignore Raycast"; } }
			public static string Water { get { return  "Water"; } }
			public static string UI { get { return  "UI"; } }
			public static string StructurePlane {get {return "StructurePlane"; } }
			public static string BlockMoveNoPlacement { get { return "BlockMoveNoPlacement"; } }
			public static string Heart { get { return "Heart"; } }
			public static string GeneBeamPreview {get {return "GeneBeamPreview"; } }
			public static string EntityMovementBlock { get { return "EntityMovementBlock"; } }
			public static string EntityMovement { get { return "EntityMovement"; } }
			public static string NonblockMove { get { return "NonblockMove"; } }
			public static string BlockMove { get { return "BlockMove"; } }
			public static string Terrain { get { return "Terrain"; } }
			public static string FragmentBlock { get { return "FragmentBlock"; } }
			public static string TilledGround { get { return "TilledGround"; } }
			public static string TutorialTrigger { get { return "TutorialTrigger"; } }
			public static string Sky {get {return "Sky"; } }
		}

		/// <summary>
		/// Built once in Awake with one reusable instance per state, so a state's fields carry over
		/// from one run of that state to the next.
		/// </summary>
		private static AppState[] AppStates;

		public static AppState ActiveState {
			// Reading this while CurrentState is still Unset would index -1 and throw, which is
			// why SetActiveState skips End on the first switch.
			get { return AppStates[(int)CurrentState]; }
		}

		public static PlayerStateTracker tracker;

		public static float GameStartedTime;

		private static GameplayType gameplayMode;
		/// <summary>
		/// Every set fans out through GameModeChanged, even when the new value equals the old one.
		/// </summary>
		public static GameplayType GameplayMode {
			get {
				return gameplayMode;
			} set {
				gameplayMode = value;
				GameModeChanged ();
			}
		}

		/// <summary>
		/// Adventure maps to 1 and Creative to 0; this number is what the gameBegun analytics event
		/// records.
		/// </summary>
		public static int GameplayTypeInt {
			get {
				if (GameplayMode == GameplayType.Adventure) {
					return 1;
				} else if (GameplayMode == GameplayType.Creative) {
					return 0;
				}

				return -1;
			}
		}

		/// <summary>
		/// Used for hosting, for the lobby listing and for the menu's first-run firewall check.
		/// </summary>
		public static ushort serverPort = 10677;
		/// <summary>
		/// Filled in Awake by resolving the lobby host name. It stays empty if the lookup fails,
		/// and ServerAppState then skips player-count updates.
		/// </summary>
		public static string masterServerIp = string.Empty;
		public static bool useNATPunchThrough = false;

		public static AppStateType CurrentState = AppStateType.Unset;
		public static float WaterLevel = 24f;
		private static bool multiplayer = false;

		public static bool Multiplayer {
			get { return multiplayer; }
		}


		private static bool registeredToMaster = false;

		public static bool RegisteredToMaster {
			get { return registeredToMaster; }
		}

		/// <summary>
		/// Turn ON Multiplayer
		/// </summary>
		public static void ActivateMultiplayer (bool closedGame, string serverName, string motto, int maxPlayers) {
			multiplayer = true;

			Analytics.Track("hostedMultiplayer", null);

			// The external address is only shown in the toast; when it is null, the sentence
			// saying where the game is reachable is left out.
			string ip = Networking.GetExternalIPAddress ();
			string text = string.Format ("Multiplayer game active!  Please make sure your network firewall is configured to allow access to port <color='red'>{0}</color>.  {1}", serverPort.ToString (), ip != null ? "Your game is reachable at <color=red>" + ip + "</color>" : string.Empty);
			UI.MessageBox.Toast (text, 20);

			// Lets up to maxPlayers peers join the already-hosting socket; DisableMultiplayer sets
			// this back to zero.
			Networking.PrimarySocket.MaxConnections = maxPlayers;

			// A closed game is never listed, so registeredToMaster stays false and
			// ServerAppState's player-count updates do nothing.
			if (!closedGame) {
				registeredToMaster = true;
				ForgeMasterServer.RegisterServer (masterServerIp, serverPort, maxPlayers, serverName, GameplayMode.ToString(), motto, string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// Turn OFF Multiplayer
		/// </summary>
		public static void DisableMultiplayer () {
			// The flag always clears, but players are only kicked, the limit zeroed and the
			// listing removed while the primary socket is connected.
			multiplayer = false;

			if (Networking.PrimarySocket != null && Networking.PrimarySocket.Connected) {
				for (int i = 0; i < Networking.PrimarySocket.Players.Count; i++) {
					Networking.PrimarySocket.Disconnect (Networking.PrimarySocket.Players [i], "Game session no longer available");
				}

				UI.MessageBox.Toast ("Multiplayer session closed.", 5);

				Networking.PrimarySocket.MaxConnections = 0;

				// Only removes a listing that ActivateMultiplayer made, then clears the flag so a
				// repeated call skips this step.
				if (RegisteredToMaster) {
					ForgeMasterServer.UnRegisterServer (masterServerIp, serverPort);
					registeredToMaster = false;
				}
			}
		}

		private Steamworks.SteamAPIWarningMessageHook_t steamAPIWarningMessageHook;

		private static bool steamInitialized;

		/// <summary>
		/// Forwards Steam's warning text to the Unity console; OnEnable installs it only after
		/// Steam has started.
		/// </summary>
		private static void SteamAPIDebugTextHook (int nSeverity, StringBuilder pchDebugText) {
			Debug.LogWarning (pchDebugText);
		}

		/// <summary>
		/// Strips an http or https prefix and everything from the first slash on, then resolves the
		/// remaining host name by DNS and returns the first address as text. A lookup failure is
		/// logged and returns an empty string, and so does an empty address list.
		/// </summary>
		public static string GetIPFromURL (string url) {
			url = url.Replace ("http://", string.Empty);
			url = url.Replace ("https://", string.Empty);

			// The index must be above zero, so a leading slash is not cut off as a path.
			if (url.IndexOf ("/") > 0)
				url = url.Substring (0, url.IndexOf ("/"));
			
			try {
				IPHostEntry entry = Dns.GetHostEntry (url);
				if (entry.AddressList.Length > 0) {
					return entry.AddressList [0].ToString ();
				}
			} catch {
				Debug.LogError ("Could not get IP for URL " + url);
			}

			return string.Empty;
		}

		/// <summary>
		/// Steam must start here because OnEnable, which runs right after Awake, installs the
		/// warning hook only if steamInitialized is set. The lobby address is resolved before
		/// ForgeMasterServer is given it, and AppStates must exist before Start calls
		/// SetActiveState.
		/// </summary>
		void Awake () {
			Profiler.maxNumberOfSamplesPerFrame = 7999999;
			NavMesh.avoidancePredictionTime = 4f;
			Application.targetFrameRate = 60;

			CrashReporting.Init (UNITY_CLOUD_PROJECT_ID, Version, string.Empty);

			SteamInit ();

			HOTween.Init (false, false, true);
			HOTween.EnableOverwriteManager (true);

			//===Setup Master Server
			masterServerIp = GetIPFromURL ("master.lobby.example");

			ForgeMasterServer.SetIp (masterServerIp);
			
			// The order of this array must match the AppStateType values.
			AppStates = new AppState[3] { new MenuAppState (), new ServerAppState (), new ClientAppState () };

			Networking.GetExternalIPAddress ();

			// Created before any state runs, because the states use MainThreadManager.Run to move
			// socket callbacks onto Unity's main thread.
			MainThreadManager.Create ();

			Init ();

			// Runs for the life of this component, calling SpeciesMemory.DecayMemories every
			// EmpathicIntelligence.DecayRefresh seconds.
			StartCoroutine (DecaySpeciesMemories ());
		}

		/// <summary>
		/// The version checks only log an error. A restart request or a missing native library
		/// quits the application, and a failed SteamAPI.Init leaves steamInitialized false, so
		/// every later Steam call in this class is skipped.
		/// </summary>
		private void SteamInit () {
			// steamInitialized is static, so a second App whose Awake runs after a successful
			// start throws here instead of initializing again.
			if (steamInitialized) {
				throw new System.Exception ("Tried to Initialize the SteamAPI twice in one session!");
			}
			
			if (!Packsize.Test()) {
				Debug.LogError ("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
			}
			
			if (!DllCheck.Test()) {
				Debug.LogError ("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
			}
			
			try {
				if (SteamAPI.RestartAppIfNecessary (new AppId_t (0u))) {
					Application.Quit ();
					return;
				}
			} catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
				Debug.LogError ("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
				
				Application.Quit ();
				return;
			}
			
			steamInitialized = SteamAPI.Init ();
			
			if (!steamInitialized) {
				Debug.LogError ("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
				return;
			}
		}

		/// <summary>
		/// The old state is ended first, except on the very first call when CurrentState is still
		/// Unset. optionalInfo goes to the new state's Start, which keeps it for its later
		/// callbacks.
		/// </summary>
		public static void SetActiveState(AppStateType state, Dictionary<string, object> optionalInfo = null) {
			if (CurrentState != AppStateType.Unset)
				ActiveState.End ();
			
			CurrentState = state;
			ActiveState.Start (optionalInfo);
		}

		/// <summary>
		/// Creates the shared services and parents them under this object. GameLoop must exist
		/// before EggHatcher, whose constructor starts its coroutine on it, and Settings must exist
		/// before its SoundVolume is copied into MasterAudio.
		/// </summary>
		void Init () {
			gameObject.transform.position = Vector3.zero;

			ChunkManager = gameObject.AddComponent<ChunkManager> ();

			Settings = new Settings ();
			GameLoop = GameLoop.Create ();
			GameLoop.gameObject.transform.parent = gameObject.transform;
			Cursor = new Cursor ();
			Pool = ResourcePool.Create ();
			Pool.gameObject.transform.parent = gameObject.transform;
			EntityFactory = new EntityFactory ();

			GameObject camObj = Instantiate (Resources.Load ("Prefabs/App/Free Look Camera Rig")) as GameObject;
			camObj.transform.parent = gameObject.transform;
			// If the scene has no SpawnPoints, GetSpawnPoint creates a single point at the origin,
			// so the camera still has a position.
			camObj.transform.position = GetSpawnPoint (false).position;
			Cam = camObj.GetComponent<ComboCam> ();

			CharacterTouchControls = Instantiate (Resources.Load ("Prefabs/App/DualTouchMobileControls")) as GameObject;
			CharacterTouchControls.transform.SetParent (gameObject.transform);

			GameData = GameData.Load ();

			GameObject canvas = Instantiate (Resources.Load ("Prefabs/App/GameCanvas")) as GameObject;
			canvas.transform.SetParent (gameObject.transform, false);
			UI = canvas.GetComponent<GameUI> ();

			GameObject particleSpawner = Instantiate (Resources.Load ("Prefabs/App/ParticleSpawner")) as GameObject;
			particleSpawner.transform.parent = gameObject.transform;
			ParticleSpawner = particleSpawner.GetComponent<ParticleSpawner> ();

			GameObject behaviorManagerObj = new GameObject ("BehaviorManager");
			behaviorManagerObj.transform.parent = gameObject.transform;
			BehaviorManager bm = behaviorManagerObj.AddComponent<BehaviorManager> ();
			// With a manual update interval the behavior trees do not tick on their own.
			bm.UpdateInterval = UpdateIntervalType.Manual;

			Onboarding = gameObject.AddComponent<OnboardingHelper> ();
			GlobalRPC = gameObject.AddComponent<GlobalRPC> ();

			MasterAudio.MasterVolumeLevel = Settings.SoundVolume;

			CreatureIKObjects = new GameObject ("CreatureIKObjects").transform;
			CreatureIKObjects.parent = transform;
			CreatureIKObjects.position = Vector3.zero;

			// Both are found among this object's children, so they must already sit under App in
			// the scene; the server and client states later call tracker.Init.
			TimeOfDay = GetComponentInChildren<TOD_Sky> ();
			tracker = GetComponentInChildren<PlayerStateTracker> ();

			EggHatcher = new EggHatcher ();
		}

		/// <summary>
		/// Enters the menu state first, then starts analytics. The scene start is recorded with the
		/// Steam ID, or a fixed placeholder when Steam did not start, and the upload is forced at
		/// once.
		/// </summary>
		void Start () {
			SetActiveState (AppStateType.Menu);

			Analytics.Init();

			if (steamInitialized) {
				Analytics.steamID = SteamUser.GetSteamID().ToString();
			} else {
				Analytics.steamID = "NON_STEAM_USER";
			}

			Analytics.Track("gameSceneStarted", new Dictionary<string, object> {
				{"steamID", Analytics.steamID }
			});

			Analytics.ForceUpload();
		}

		void OnEnable () {
			if (steamInitialized) {
				// The null check keeps the hook from being installed again when the component is
				// disabled and re-enabled.
				if (steamAPIWarningMessageHook == null) {
					steamAPIWarningMessageHook = new Steamworks.SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
					Steamworks.SteamClient.SetWarningMessageHook(steamAPIWarningMessageHook);
				}
			}
		}
		
		void Update () {
			if (steamInitialized) {
				// Steam only delivers callbacks while RunCallbacks is pumped, so it runs every
				// frame while Steam is up.
				Steamworks.SteamAPI.RunCallbacks();
			}
		}

		#region switch gameplay mode

		/// <summary>
		/// Notifies each connected player's controller, the local player, the HUD and the crafting
		/// UI. Sky time then runs only in Adventure mode and is frozen in Creative.
		/// </summary>
		private static void GameModeChanged () {
			for (int i = 0; i < Networking.PrimarySocket.Players.Count; i++) {
				((PlayerController)Networking.PrimarySocket.Players[i].PlayerObject).GameModeChanged();
			}

			if (LocalPlayer != null) {
				LocalPlayer.GameModeChanged();
			}

			UI.HUD.GameplayModeChanged();
			UI.Crafting.GameplayModeChanged();

			if (gameplayMode == GameplayType.Adventure) {
				TOD_Sky.Instance.Components.Time.ProgressTime = true;
			} else {
				TOD_Sky.Instance.Components.Time.ProgressTime = false;
			}
		}

		#endregion

		/// <summary>
		/// Uses the first SpawnPoints in the scene. If there is none, it creates one at the origin
		/// whose only spawn transform is itself, and later calls find and reuse it.
		/// </summary>
		public static Transform GetSpawnPoint (bool creatureOnly=false) {
			SpawnPoints points = (SpawnPoints)GameObject.FindObjectOfType (typeof(SpawnPoints));
			if (points == null) {
				GameObject gameObject = new GameObject ("SpawnPoint");
				gameObject.transform.position = new Vector3 (0f, 0f, 0f);
				points = gameObject.AddComponent<SpawnPoints> ();
				points.spawnTransforms = new Transform[1];
				points.spawnTransforms [0] = gameObject.transform;
			}

			if (creatureOnly) {
				return points.GetCreatureSpawn ();
			} else {
				return points.GetRandomSpawn ();
			}
		}

		private IEnumerator DecaySpeciesMemories () {
			while (true) {
				yield return new WaitForSeconds (EmpathicIntelligence.DecayRefresh);
				SpeciesMemory.DecayMemories ();
			}
		}

		/// <summary>
		/// Parent for creature IK helper objects; Init creates it at the world origin under App.
		/// </summary>
		public static Transform CreatureIKObjects;

		/// <summary>
		/// Ending the active state on quit means a hosted game is saved and its sockets closed
		/// before analytics records the end of the game.
		/// </summary>
		void OnApplicationQuit () {
			ActiveState.End ();

			Analytics.GameEnded();
		}

		/// <summary>
		/// Steam is shut down only if it started.
		/// </summary>
		void OnDestroy () {
			if (steamInitialized) {
				SteamAPI.Shutdown();
			}
		}
	}

	/// <summary>
	/// Holds the eggs that are currently loaded and, every ten seconds, adds ten to each egg's
	/// loaded time through AddTimeLoaded. The coroutine runs on App.GameLoop, so App.GameLoop must
	/// be set before this is constructed.
	/// </summary>
	public class EggHatcher {
		public List<EggEntity> eggs;

		public EggHatcher () {
			eggs = new List<EggEntity> ();
			App.GameLoop.StartCoroutine (EggHatch ());
		}

		/// <summary>
		/// The list allows duplicates: an egg added twice ages twice per tick, and one RemoveEgg
		/// call removes only one of its entries.
		/// </summary>
		public void AddEgg (EggEntity egg) {
			eggs.Add (egg);
		}

		public void RemoveEgg (EggEntity egg) {
			eggs.Remove (egg);
		}

		private IEnumerator EggHatch () {
			while (true) {
				yield return new WaitForSeconds (10);

				for (int i = 0; i < eggs.Count; i++) {
					eggs [i].AddTimeLoaded (10);
				}
			}
		}
	}
}
