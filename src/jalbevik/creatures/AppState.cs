/*
 * Implements the three app states that App switches between: the menu, a hosting server and a
 * joining client. Each state is started with an optional info dictionary and ended before the next
 * one starts. The networked states open a Forge socket and subscribe to its events. Once
 * connected, they show the in-game HUD and load or create the world through MainThreadManager.Run,
 * since socket events can arrive on other threads. Ending a networked state removes those
 * handlers, disconnects, pops the UI back to the main menu and cleans up the world, saving it
 * first when hosting.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BeardedManStudios;
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using jalbevik.creatures.client.ui;
using jalbevik.creatures;

// State machine pattern
namespace jalbevik.creatures {
	public abstract class AppState {
		/// <summary>
		/// Set by Start and read later from connection callbacks; it is null when no info was
		/// passed.
		/// </summary>
		protected Dictionary<string, object> dict;

		protected AppState () {}

		public virtual void Start (Dictionary<string, object> optionalInfo) {
			dict = optionalInfo;
		}
		
		public virtual void End () {}
	}

	public class MenuAppState : AppState {
		
		public MenuAppState () : base () {}
		
		public override void Start (Dictionary<string, object> optionalInfo) {
			base.Start (optionalInfo);

			// The firewall check runs only the first time the menu opens on this machine, recorded
			// by this PlayerPrefs key.
			if (!PlayerPrefs.HasKey ("FireWallChecked")) {
				Networking.InitializeFirewallCheck (App.serverPort);

				PlayerPrefs.SetInt ("FireWallChecked", 1);
			}
		}

		public override void End () {
			// Clears the world when leaving the menu, so the next state starts from an empty
			// ChunkManager.
			App.ChunkManager.CleanUp (null);
		}
	}

	/// <summary>
	/// Base for networked states
	/// </summary>
	public abstract class NetworkedAppState : AppState {
		protected NetWorker socket;

		/// <summary>
		/// Test settings: proximity updates are off by default, and packet drop and latency
		/// simulation are zero for UDP sockets.
		/// </summary>
		protected bool proximityBasedUpdates = false;
		protected float proximityDistance = 5f;

		protected float packetDropSimulationChance=0f;

		protected int networkLatencySimulationTime = 0;

		protected NetworkedAppState () : base () {}

		public override void End () {
			base.End ();
			
			// Pops windows until the main menu is on top, so leaving a game leaves neither the HUD
			// nor dialogs open; the main menu must be somewhere on the window stack.
			while (App.UI.ActiveWindow != GameUI.Window.MainMenu) {
				App.UI.PopWindow (true);
			}
		}

		/// <summary>
		/// Subscribed to Networking.networkReset on start. It unsubscribes itself and drops the
		/// socket, so End skips removing handlers after a reset.
		/// </summary>
		protected void RemoveSocketReference () {
			Networking.networkReset -= RemoveSocketReference;
			this.socket = null;
		}

		protected bool IsWinRT {	
			get {
				return Application.platform == RuntimePlatform.MetroPlayerARM ||
					   Application.platform == RuntimePlatform.MetroPlayerX86 ||
					   Application.platform == RuntimePlatform.MetroPlayerX64;
			}
		}
		
		/// <summary>
		/// Logs the error, disconnects, switches to the menu (which ends this state) and then shows
		/// the message.
		/// </summary>
		protected void PrimarySocket_error (Exception exception) {
			UnityEngine.Debug.LogException (exception);

			socket.Disconnect ();
			
			MainThreadManager.Run (delegate {
				App.SetActiveState (App.AppStateType.Menu);

				if (!(exception is NetworkException) && !(exception is System.Net.Sockets.SocketException)) {
					App.UI.MessageBox.Toast ("Application Error: " + exception.Message, 5);
				} else if (exception is NetworkException) {
					App.UI.MessageBox.Toast ("Network Error: " + exception.Message, 5);
				} else if (exception is System.Net.Sockets.SocketException) {
					App.UI.MessageBox.Toast ("Network Error: " + exception.Message, 5);
				} else {
					App.UI.MessageBox.Toast ("Error: " + exception.Message, 5);
				}
			});
		}
	}
	
	public class ServerAppState : NetworkedAppState {
		public ServerAppState () : base () {}
		
		public override void Start (Dictionary<string, object> optionalInfo) {
			base.Start (optionalInfo);

			// Closes any earlier multiplayer session before a new host socket is opened.
			App.DisableMultiplayer ();
			
			socket = Networking.Host (App.serverPort, Networking.TransportationProtocolType.UDP, 0, IsWinRT, null, false, true, App.useNATPunchThrough, PrimarySocket_error);
			// The host's auth hash is the game version, and ClientAppState connects with the same
			// App.Version string.
			socket.AuthHash = App.Version;

			if (socket is CrossPlatformUDP) {
				((CrossPlatformUDP)socket).packetDropSimulationChance = this.packetDropSimulationChance;
				((CrossPlatformUDP)socket).networkLatencySimulationTime = this.networkLatencySimulationTime;
			}
			
			socket.playerConnected += PlayerConnected;
			socket.playerDisconnected += PlayerDisconnected;
			Networking.networkReset += RemoveSocketReference;
			
			if (proximityBasedUpdates) {
				socket.MakeProximityBased (proximityDistance);
			}
			
			socket.clientReady += ClientReady;
			
			// Hosting may finish at once; otherwise ServerStarted waits on the connected event and
			// removes itself from it, so it runs only once.
			if (socket.Connected) {
				ServerStarted ();
			} else {
				socket.connected += ServerStarted;
			}
		}

		void PlayerConnected (NetworkingPlayer player) {
			App.UI.Messages.SendSystemMessage (string.Format ("{0} connected", player.Name));

			// Player-count updates need a lobby address, and UpdatePlayerCount also requires that
			// this game was listed.
			if (!string.IsNullOrEmpty (App.masterServerIp)) {
				UpdatePlayerCount ();
			}
		}

		void PlayerDisconnected (NetworkingPlayer player) {
			App.UI.Messages.SendSystemMessage (string.Format ("{0} disconnected", player.Name));

			if (!string.IsNullOrEmpty (App.masterServerIp)) {
				UpdatePlayerCount ();
			}
		}

		void UpdatePlayerCount () {
			if (App.RegisteredToMaster) {
				ForgeMasterServer.UpdateServer (App.masterServerIp, socket.Port, socket.Players.Count);
			}
		}

		void ClientReady (NetworkingPlayer player) {
		}

		/// <summary>
		/// Makes this socket the primary one. Then, on the main thread, it shows the HUD, applies
		/// any GameMode from the info dictionary, and loads the save named by LoadGame or else
		/// starts a new world named by SaveName.
		/// </summary>
		void ServerStarted () {
			socket.connected -= ServerStarted;

			Networking.SetPrimarySocket (socket);

			MainThreadManager.Run (delegate {
				App.UI.PushWindow (GameUI.Window.InGameHUD, true);

				if (this.dict != null) {
					if (this.dict.ContainsKey ("GameMode")) {
						App.GameplayMode = ((string)this.dict["GameMode"]).ToEnum<App.GameplayType>();
					}
				}

				string type = "New";

				if (this.dict != null && this.dict.ContainsKey("LoadGame")) {
					App.ChunkManager.LoadGame ((string)this.dict ["LoadGame"]);
					type = "Continue";
				} else {
					App.ChunkManager.NewGame (this.dict != null ? (string)this.dict ["SaveName"] : string.Empty);
				}

				// Stores the mode in the Cache, where joining clients ask for it in ClientStarted.
				Cache.Set<string>("GameMode", App.GameplayMode.ToString());

				Analytics.StartNewSession();

				bool newGame = true;
				if(type == "Continue") {
					newGame = false;
				}

				Analytics.Track("gameBegun", new Dictionary<string, object> {
					{"gameMode", App.GameplayTypeInt },
					{"steamID", Analytics.steamID },
					{"newGame", newGame }
				});

				App.GameStartedTime = Time.time;
				App.tracker.Init ();
				
				// Saving is turned on only after the world is loaded or created; End turns it off
				// again in its cleanup callback.
				App.ChunkManager.saveData = true;
				App.ChunkManager.ModelStreamer.StartStreaming ();

				return;
			});
		}

		/// <summary>
		/// Removes every handler and kicks connected players, then closes networking. The game is
		/// saved before cleanup so the world is written while it still exists.
		/// </summary>
		public override void End () {
			base.End ();

			//Close Server

			if (socket != null) {
				socket.error -= PrimarySocket_error;
				socket.playerConnected -= PlayerConnected;
				socket.playerDisconnected -= PlayerDisconnected;
				socket.connected -= ServerStarted;
				socket.clientReady -= ClientReady;

				if (socket.Connected) {
					for (int i = 0; i < Networking.PrimarySocket.Players.Count; i++) {
						Networking.PrimarySocket.Disconnect (Networking.PrimarySocket.Players[i], "Server Shutdown");
					}
				}
			}

			Networking.Disconnect();

			App.ChunkManager.SaveGame ();
			App.ChunkManager.CleanUp (delegate {
				App.ChunkManager.saveData = false;
			});
			App.UI.Messages.ClearMessages ();
		}
	}
	
	/// <summary>
	/// Client state
	/// </summary>
	public class ClientAppState : NetworkedAppState {
		
		public ClientAppState () : base () {}
		
		/// <summary>
		/// Needs optionalInfo with a HostInfo under the key hostInfo. It shows the loading screen,
		/// then connects, passing App.Version to match the host's auth hash.
		/// </summary>
		public override void Start (Dictionary<string, object> optionalInfo) {
			base.Start (optionalInfo);

			App.UI.PushWindow (GameUI.Window.LoadingScreen, true);

			Analytics.Track("attemptedToJoinMultiplayer", null);

			HostInfo info = (HostInfo)optionalInfo["hostInfo"];
			
			socket = Networking.Connect (info.ipAddress, info.port, Networking.TransportationProtocolType.UDP, 
			                             IsWinRT, App.useNATPunchThrough, false, App.Version);

			// If the socket is not yet connected, ConnectTimeout fires after five seconds and
			// returns to the menu.
			if (!socket.Connected) {
				//Give us 5 seconds to connect otherwise abort and go back to menu
				socket.ConnectTimeout = 5000;
				socket.connectTimeout += ConnectTimeout;
			}

			if (socket is CrossPlatformUDP) {
				((CrossPlatformUDP)socket).networkLatencySimulationTime = this.networkLatencySimulationTime;
			}
			
			Networking.networkReset += RemoveSocketReference;

			if (proximityBasedUpdates) {
				socket.MakeProximityBased (proximityDistance);
			}
			
			socket.serverDisconnected += ConnectionDisconnected;
			socket.error += PrimarySocket_error;
			
			// Same pattern as the server: start now if already connected, otherwise wait for the
			// connected event, which ClientStarted removes itself from.
			if (socket.Connected) {
				ClientStarted ();
			} else {
				socket.connected += ClientStarted;
			}
		}

		/// <summary>
		/// Runs once per connection. On the main thread it starts an empty world to be streamed
		/// from the host, asks the host's cache for the game mode and, once the local player
		/// exists, calls GlobalRPC.RequestTime.
		/// </summary>
		void ClientStarted () {
			socket.connected -= ClientStarted;
				
			MainThreadManager.Run (delegate {
				Analytics.StartNewSession();

				Analytics.Track("joinedMultiplayer", null);

				App.UI.PushWindow (GameUI.Window.InGameHUD, true);

				Networking.SetPrimarySocket (socket);
				App.GameStartedTime = Time.time;

				App.tracker.Init ();

				App.ChunkManager.NewGame (string.Empty);
				App.ChunkManager.ModelStreamer.StartStreaming ();

				// The cache reply can arrive off the main thread, so the mode is set inside
				// another MainThreadManager.Run.
				Cache.Request<string>("GameMode", (obj) => {
					MainThreadManager.Run (delegate {
						App.GameplayMode = ((string)obj).ToEnum<App.GameplayType>();
					});
				});

				App.GameLoop.StartCoroutine (
					UnityUtils.WaitForLocalPlayerToInstantiate (
	                	delegate {
							App.GlobalRPC.RequestTime ();
						}
					)
				);
			});
		}

		/// <summary>
		/// Switching to the menu ends this state, and its End removes the remaining handlers.
		/// </summary>
		void ConnectTimeout () {
			socket.connectTimeout -= ConnectTimeout;
			
			socket.Disconnect ();

			MainThreadManager.Run (delegate {
				UnityEngine.Debug.LogWarning ("Connection could not be established");
				App.SetActiveState (App.AppStateType.Menu);
				App.UI.MessageBox.Toast ("Connection could not be established", 5);
				return;
			});
		}

		/// <summary>
		/// Removes itself first so the handler runs only once, then goes back to the menu and shows
		/// the reason the host gave.
		/// </summary>
		void ConnectionDisconnected (string reason) {
			socket.serverDisconnected -= ConnectionDisconnected;

			MainThreadManager.Run (delegate {
				App.SetActiveState (App.AppStateType.Menu);
				App.UI.MessageBox.Toast ("Connection ended. " + reason, 5);
				return;
			});
		}

		public override void End () {
			base.End ();

			// Handlers are removed only while a socket is still held; after a network reset the
			// socket is already null.
			if (socket != null) {
				socket.connectTimeout -= ConnectTimeout;
				socket.serverDisconnected -= ConnectionDisconnected;
				socket.connected -= ClientStarted;
				socket.error -= PrimarySocket_error;
			}

			Networking.Disconnect();
			App.ChunkManager.CleanUp (null);
			App.UI.Messages.ClearMessages ();
		}
	}
}
