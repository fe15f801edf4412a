/*
 * End-to-end multiplayer tests that drive this game frame by frame and, where two players are
 * needed, a second copy of the game in its own process. A lobby service and a sign-up service
 * start once for the whole class, and tests read the lobby's host list through Listed. The local
 * game is steered through UI paths under the canvas, and the peer through typed commands whose
 * printed output is read back from its log. Wait is the shared pacing loop: it steps this game in
 * real time while the peer runs on its own, so a condition on either side can come true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BeardedManStudios.Network;
using jalbevik.creatures;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tests share static app state and the two class-wide services, so each test sets up its
	/// own world and leaves the services running.
	/// </summary>
	public class MultiplayerTests
	{
		const string Ui = Game.Canvas;
		/// <summary>
		/// Kept in a field so the sign-up test can read the subscribers it has received.
		/// </summary>
		static readonly Services.SignUp signUp = new Services.SignUp(80);

		static MultiplayerTests()
		{
			// Starting these in the static constructor means they run once, before the first test,
			// and stay up for every later test.
			new Services.Lobby(15940).Start();
			signUp.Start();
		}

		// Each test starts a new game, as a new process would (the app state is static).
		public MultiplayerTests() { App.CurrentState = App.AppStateType.Unset; }

		// A second game: the start program in its own process, driven by typed commands ("UI/" is its canvas).
		sealed class Peer : IDisposable
		{
			/// <summary>
			/// The peer's standard input is redirected, so Send can type commands into it.
			/// </summary>
			readonly Process process;
			/// <summary>
			/// The output and error handlers fire on pool threads, so every read and write of this
			/// buffer takes a lock on it.
			/// </summary>
			readonly StringBuilder log = new StringBuilder();

			public Peer()
			{
				ProcessStartInfo info = new ProcessStartInfo("dotnet", "Start.dll") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
				// A fresh directory per peer keeps its saved data apart from this game and from
				// other peers.
				info.Environment["CREATURES_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "creatures-tests", Guid.NewGuid().ToString("N"));
				process = Process.Start(info);
				process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
				process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
				// Asynchronous reading has to start after the handlers are attached, or early
				// lines would be lost.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}

			public string Log { get { lock (log) return log.ToString(); } }

			public void Send(params string[] lines)
			{
				// Commands are written with a canvas-neutral "UI/" prefix, which is swapped for
				// the real canvas path here.
				foreach (string line in lines) process.StandardInput.WriteLine(line.Replace("UI/", Ui));
				process.StandardInput.Flush();
			}

			/// <summary>
			/// While waiting, this game keeps stepping frames, so it can still answer the peer's
			/// network traffic.
			/// </summary>
			public void Until(string text, double seconds = 40) { Wait(() => Log.Contains(text), seconds, () => Log); }

			// What the peer prints for the command.
			public string Ask(string command)
			{
				// The log is snapshotted before sending, so only the output printed after this
				// point is returned.
				string mark = "mark" + Guid.NewGuid().ToString("N"), all = Log;
				// The peer rejects the unique marker as an unknown command, and its error line
				// marks where the command's output ends.
				Send(command, mark);
				Until("Unknown command: " + mark);
				return Log.Substring(all.Length);
			}

			/// <summary>
			/// The peer prints a "No active object" line for a path with no active object, so the
			/// absence of that line means the object is shown.
			/// </summary>
			public bool Shown(string path) { return !Ask("tree " + path).Contains("No active object at " + path.Replace("UI/", Ui)); }

			/// <summary>
			/// Each check runs a full Ask round trip, so every poll takes at least one command
			/// exchange with the peer.
			/// </summary>
			public void UntilShown(string path, bool shown = true) { Wait(() => Shown(path) == shown, 40, () => Log); }

			public void Dispose()
			{
				// The peer is killed rather than asked to quit, and the bounded wait keeps Dispose
				// from hanging when the kill is slow.
				if (!process.HasExited) process.Kill();
				process.WaitForExit(5000);
				process.Dispose();
			}
		}

		// Runs this game's frames no faster than real time (the peer runs in real time) until the condition holds.
		static void Wait(Func<bool> condition, double seconds, Func<string> peerLog = null)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Played time advances by one 60 Hz frame per step, and the sleep keeps it from
			// running ahead of the stopwatch. For example, after 30 steps played is 0.5 s; if only
			// 0.2 s have passed, the loop sleeps 0.3 s.
			for (double played = 0; !condition(); played += 1.0 / 60)
			{
				// The timeout uses wall-clock time rather than played time, and it reports the
				// game's errors plus, when given, the peer's log.
				if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("not met in " + seconds + " s; errors:\n" + string.Join("\n", Game.Errors) + (peerLog != null ? "\npeer:\n" + peerLog() : ""));
				EngineLoop.Step(1f / 60f);
				double ahead = played - watch.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
		}

		static HostInfo[] Listed()
		{
			HostInfo[] hosts = null;
			// The callback sets hosts, and the Wait below steps frames until it arrives or 10 s
			// pass. If it never comes, Wait throws.
			ForgeMasterServer.GetHosts(App.masterServerIp, 0, h => hosts = h);
			Wait(() => hosts != null, 10);
			return hosts;
		}

		/// <summary>
		/// The text currently in the message box, which the tests treat as the latest toast
		/// message.
		/// </summary>
		static string Toast { get { return App.UI.MessageBox.messageTextBox.text; } }
		/// <summary>
		/// GameObject.Find only finds active objects, so a path to a hidden window makes this throw
		/// rather than return null.
		/// </summary>
		static T Get<T>(string path) where T : Component { return GameObject.Find(Ui + path).GetComponent<T>(); }
		static void Click(string path) { Game.Click(path, 0.1f); }
		static void Type(string field, string text) { Game.Do("type " + Ui + field + " " + text, 0.1f); }

		static void Reboot()
		{
			// The data path is restored after the engine reset, so the rebooted game sees the
			// files the test wrote before it.
			string data = Application.persistentDataPath;
			Networking.Disconnect();
			EngineLoop.Reset();
			Application.persistentDataPath = data;
			// Reboot returns only once the main menu is the active window.
			Start.Scenes.Open();
			Game.Until(() => App.UI != null && App.UI.ActiveWindow == GameUI.Window.MainMenu, 30f);
		}

		// The in-game menu's Multiplayer button, then the host menu's settings and Launch.
		static void OpenToOthers(string name, string maxPlayers, bool listed)
		{
			Game.Do("key Escape", 0.1f);
			Click("InGameMenu/MultiplayerButton");
			Type("HostGameMenu/ServerNameInputField", name);
			Type("HostGameMenu/MaxPlayersInputField", maxPlayers);
			Type("HostGameMenu/MottoInputField", "come in");
			// A click flips the toggle, so it is clicked only when its current state differs from
			// the one wanted.
			if (Get<Toggle>("HostGameMenu/DiscoverableToggle").isOn != listed) Click("HostGameMenu/DiscoverableToggle");
			Click("HostGameMenu/LaunchButton");
		}

		// The peer starts a new world and opens it to others (listed on the lobby) through its in-game menu.
		static void HostOn(Peer host)
		{
			// Each step waits for a line the peer logs before typing the next commands, because
			// input sent before that point would reach a UI that is not ready.
			host.Until("gameSceneStarted");
			host.Send("click UI/MainMenu/NewGameButton", "click UI/NewGameMenu/CreativeButton", "click UI/NewGameMenu/StartButton");
			host.Until("gameBegun");
			host.UntilShown("UI/LoadingScreen", false);
			// Unlike OpenToOthers, this clicks the discoverable toggle without reading its state
			// first.
			host.Send("key Escape", "click UI/InGameMenu/MultiplayerButton", "type UI/HostGameMenu/ServerNameInputField Hosted",
				"type UI/HostGameMenu/MaxPlayersInputField 4", "type UI/HostGameMenu/MottoInputField \"come in\"", "click UI/HostGameMenu/DiscoverableToggle", "click UI/HostGameMenu/LaunchButton");
			host.Until("hostedMultiplayer");
			// The host counts as ready only once this game can see "Hosted" in the lobby's list.
			Wait(() => Listed().Any(h => h.name == "Hosted"), 10);
		}

		[Fact]
		public void HostingOpensTheWorldToOthersAndListsItOnlyWhenDiscoverable()
		{
			Game.NewGame("Creative");
			// 17 is over the allowed maximum, so the launch is refused and the host menu stays
			// open.
			OpenToOthers("Solo", "17", false);
			Assert.Contains("Max players must be between 2 and 16", Toast);
			Assert.True(Game.Shown("HostGameMenu"));
			Assert.False(App.Multiplayer);

			Type("HostGameMenu/MaxPlayersInputField", "4");
			Click("HostGameMenu/LaunchButton");
			Assert.True(App.Multiplayer);
			// Four players leave three connection slots, since the host takes one of the four. The
			// lobby listing below also reports 3.
			Assert.Equal(3, Networking.PrimarySocket.MaxConnections);
			Assert.Equal(GameUI.Window.InGameHUD, App.UI.ActiveWindow);
			// Launched with discoverable off, so the session is open but not listed.
			Assert.DoesNotContain(Listed(), h => h.name == "Solo");

			Game.Do("key Escape", 0.1f);
			Assert.Equal("Close Game to Singleplayer", Get<Text>("InGameMenu/MultiplayerButton/Text").text);
			Click("InGameMenu/MultiplayerButton");
			Assert.False(App.Multiplayer);
			// Closing the session drops the socket's connection limit to zero.
			Assert.Equal(0, Networking.PrimarySocket.MaxConnections);
			Assert.Equal("Multiplayer session closed.", Toast);

			OpenToOthers("Solo", "4", true);
			// Single fails if the listing appears twice, so this also checks that a relaunch does
			// not list the same world a second time.
			HostInfo listed = Listed().Single(h => h.name == "Solo");
			Assert.Equal("come in", listed.comment);
			Assert.Equal(3, listed.maxPlayers);
			Assert.Equal(App.serverPort, listed.port);

			Game.Do("key Escape", 0.1f);
			Click("InGameMenu/MultiplayerButton");
			Assert.DoesNotContain(Listed(), h => h.name == "Solo");
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void ServerListAddsEditsAndDeletesServersKeptInServerConfig()
		{
			Game.Boot();
			string config = Path.Combine(Application.persistentDataPath, JoinGame.SERVER_CONFIG + ".json");
			Click("MainMenu/JoinGameButton");
			Click("JoinGame/AddButton");
			// Add stays disabled until an address is typed.
			Assert.False(Get<Button>("AddEditServer/AddButton").interactable);
			Type("AddEditServer/ServerIPField", "localhost");
			// A hostname is rejected here, so the field needs a numeric IP address.
			Click("AddEditServer/AddButton");
			Assert.Equal("Invalid IP Address", Toast);
			Assert.True(Game.Shown("AddEditServer"));

			Type("AddEditServer/ServerIPField", "127.0.0.1");
			Type("AddEditServer/ServerNameField", "Friend");
			Click("AddEditServer/AddButton");
			Click("JoinGame/AddButton");
			Type("AddEditServer/ServerIPField", "127.0.0.2");
			Click("AddEditServer/AddButton");
			// The second server was added without a name and shows a default one. Discovered games
			// are filtered out so that only saved entries are compared.
			Assert.Equal(new[] { "Friend", "A CHKN Server" }, Get<Transform>("JoinGame/List").GetComponentsInChildren<HostInfoPanel>().Where(p => !p.HostInfo.DiscoveredGame).Select(p => p.serverName.text));
			Assert.Contains("Friend", File.ReadAllText(config));

			// GameObject.Find returns the first active row with this name, which is the top saved
			// server.
			Click("JoinGame/List/HostInfoPanel(Clone)");
			Assert.True(Get<Button>("JoinGame/EditButton").interactable && Get<Button>("JoinGame/DeleteButton").interactable);
			// A selected saved server enables Edit and Delete, while Join stays disabled.
			Assert.False(Get<Button>("JoinGame/JoinButton").interactable);
			Click("JoinGame/EditButton");
			Assert.Equal("Edit Server", Get<Text>("AddEditServer/Title").text);
			Assert.Equal("127.0.0.1", Get<InputField>("AddEditServer/ServerIPField").text);
			Type("AddEditServer/ServerNameField", "Buddy");
			Click("AddEditServer/AddButton");
			// The edited entry keeps its place at the top of the list.
			Assert.Equal("Buddy", Get<Transform>("JoinGame/List").GetComponentInChildren<HostInfoPanel>().serverName.text);

			Click("JoinGame/List/HostInfoPanel(Clone)");
			Click("JoinGame/DeleteButton");
			Assert.DoesNotContain("Buddy", File.ReadAllText(config));

			// After a reboot, only the second saved server should remain.
			Reboot();
			Click("MainMenu/JoinGameButton");
			HostInfoPanel kept = Get<Transform>("JoinGame/List").GetComponentsInChildren<HostInfoPanel>().Single(p => !p.HostInfo.DiscoveredGame);
			Assert.Equal("A CHKN Server", kept.serverName.text);
			Assert.Equal("127.0.0.2", kept.HostInfo.ipAddress);
			Click("JoinGame/List/HostInfoPanel(Clone)");
			Click("JoinGame/DeleteButton");
			// A second reboot checks that the last delete was saved as well.
			Reboot();
			Click("MainMenu/JoinGameButton");
			Assert.DoesNotContain(Get<Transform>("JoinGame/List").GetComponentsInChildren<HostInfoPanel>(), p => !p.HostInfo.DiscoveredGame);
			Assert.Empty(Game.Errors);
		}

		[Fact]
		public void DirectConnectToNoGameGivesUpAndReturnsToTheMenu()
		{
			Game.Boot();
			Click("MainMenu/JoinGameButton");
			Click("JoinGame/DirectButton");
			Assert.False(Get<Button>("DirectConnect/JoinButton").interactable);
			Type("DirectConnect/ServerIPField", "nowhere");
			Click("DirectConnect/JoinButton");
			Assert.Equal("Invalid IP Address", Toast);
			Assert.Equal(App.AppStateType.Menu, App.CurrentState);

			Type("DirectConnect/ServerIPField", "127.0.0.1");
			// No game listens on this address in this test, so the client state lasts only until
			// the connection attempt gives up.
			Click("DirectConnect/JoinButton");
			Assert.Equal(App.AppStateType.Client, App.CurrentState);
			Wait(() => App.CurrentState == App.AppStateType.Menu, 15);
			Assert.Equal("Connection could not be established", Toast);
			Game.Until(() => Game.Shown("MainMenu"), 5f);
		}

		[Fact]
		public void JoinsAListedGameChatsListsPlayersAndIsDroppedWhenTheHostCloses()
		{
			using (Peer host = new Peer())
			{
				Game.Boot();
				App.Settings.PlayerName = "Joiner";
				HostOn(host);
				Click("MainMenu/JoinGameButton");
				// The row is looked up again on every call, because the list is rebuilt as
				// discovery results arrive.
				Func<HostInfoPanel> row = () => UnityEngine.Object.FindObjectsOfType<HostInfoPanel>().FirstOrDefault(p => p.HostInfo.DiscoveredGame && p.Available);
				Wait(() => row() != null, 30);
				Assert.Equal("Hosted", row().serverName.text);
				Assert.Equal("come in", row().motto.text);
				// The host alone fills one of the four slots.
				Assert.StartsWith("1/4", row().serverStatus.text);
				// The same hosted game also shows up as a LAN entry.
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<HostInfoPanel>(), p => p.HostInfo.LANGame);

				Click("JoinGame/List/HostInfoPanel(Clone)");
				Click("JoinGame/JoinButton");
				// The peer's player appears here under the name "Player", while this game's own
				// player is the owned one.
				Wait(() => App.LocalPlayer != null && UnityEngine.Object.FindObjectsOfType<PlayerController>().Any(p => !p.IsOwner && p.name == "Player"), 30, () => host.Log);
				Assert.Equal(App.AppStateType.Client, App.CurrentState);
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<ChunkController>());
				// On the peer, the joiner's player object is named after the joiner's name, so the
				// peer can be asked whether it is shown.
				Wait(() => host.Shown("Joiner"), 10, () => host.Log);

				Wait(() => App.UI.ActiveWindow == GameUI.Window.InGameHUD, 10);
				Game.Do("key T", 0.1f);
				Type("Chat/ChatInput", "hello there");
				Wait(() => App.UI.Messages.MessageBox.text.Contains("Joiner: hello there"), 10);
				Assert.Contains("Joiner: hello there", host.Ask("show UI/Messages/Log"));

				Game.Do("key Tab", 0.1f);
				Wait(() => UnityEngine.Object.FindObjectsOfType<PlayerRow>().Length == 2, 10);
				// OrderBy on the bool puts "Player" first, because false sorts before true.
				Assert.Equal(new[] { "Player", "Joiner" }, UnityEngine.Object.FindObjectsOfType<PlayerRow>().Select(r => r.playerName.text).OrderBy(n => n != "Player"));
				// Neither row has an active kick button on a joined client.
				Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<PlayerRow>(), r => r.kickButton.gameObject.activeSelf);
				Game.Do("key Tab", 0.1f);

				// The host closing its session from its own menu should send this client back to
				// the main menu.
				host.Send("key Escape", "click UI/InGameMenu/MultiplayerButton");
				Wait(() => App.CurrentState == App.AppStateType.Menu, 20, () => host.Log);
				Assert.Equal("Connection ended. Game session no longer available", Toast);
				Assert.DoesNotContain(Listed(), h => h.name == "Hosted");
				Assert.Empty(Game.Errors);
			}
		}

		[Fact]
		public void HostSeesAJoiningPlayerChatsWithItAndKickingBansIt()
		{
			using (Peer guest = new Peer())
			{
				Game.NewGame("Creative");
				// A maximum of 2 leaves room for exactly one guest.
				OpenToOthers("Kicks", "2", false);
				guest.Until("gameSceneStarted");
				// The guest sets its name in Options before connecting, so that its player object
				// here is named "Guest".
				guest.Send("click UI/MainMenu/OptionsButton", "type UI/Options/PlayerNameInputField Guest", "click UI/Options/ReturnButton",
					"click UI/MainMenu/JoinGameButton", "click UI/JoinGame/DirectButton", "type UI/DirectConnect/ServerIPField 127.0.0.1", "click UI/DirectConnect/JoinButton");
				Func<PlayerController> guestPlayer = () => UnityEngine.Object.FindObjectsOfType<PlayerController>().FirstOrDefault(p => !p.IsOwner && p.name == "Guest");
				Wait(() => guestPlayer() != null, 40, () => guest.Log);
				Assert.Contains("Player 1 connected", App.UI.Messages.MessageBox.text);
				Assert.Single(Networking.PrimarySocket.Players);

				Game.Do("key T", 0.1f);
				Type("Chat/ChatInput", "hi guest");
				Assert.Contains("Player: hi guest", App.UI.Messages.MessageBox.text);
				Wait(() => guest.Ask("show UI/Messages/Log").Contains("Player: hi guest"), 20, () => guest.Log);

				Game.Do("key Tab", 0.1f);
				Wait(() => UnityEngine.Object.FindObjectsOfType<PlayerRow>().Length == 2, 10);
				// Only the guest's row has an active kick button, so Single both finds that row
				// and checks that the host's row has none.
				PlayerRow guestRow = UnityEngine.Object.FindObjectsOfType<PlayerRow>().Single(r => r.kickButton.gameObject.activeSelf);
				Assert.Equal("Guest", guestRow.playerName.text);
				Click("PlayerList/List/PlayerRow(Clone)/KickButton");
				Wait(() => guestPlayer() == null && Networking.PrimarySocket.Players.Count == 0, 10);
				Assert.Contains("Guest disconnected", App.UI.Messages.MessageBox.text);
				guest.UntilShown("UI/MainMenu");
				Assert.Contains("You were banned", guest.Ask("show UI/MessageBox/Text"));

				// The guest rejoins without retyping the address, which relies on the
				// direct-connect field still holding the one typed before.
				guest.Send("click UI/MainMenu/JoinGameButton", "click UI/JoinGame/DirectButton", "click UI/DirectConnect/JoinButton");
				Wait(() => guest.Ask("show UI/MessageBox/Text").Contains("You are banned from this game"), 20, () => guest.Log);
				Assert.Empty(Networking.PrimarySocket.Players);
				Assert.Empty(Game.Errors);
			}
		}

		[Fact]
		public void SignupPostsToTheCommunityServerOnceTheAddressIsValid()
		{
			Game.Boot();
			Click("MainMenu/SignupButton");
			Type("Signup/NameInput", "Ann");
			// An address with nothing after the at sign is rejected, and the submit button stays
			// enabled.
			Type("Signup/EmailInput", "ann@");
			Click("Signup/SubmitButton");
			Assert.Equal("Invalid Email Address", Toast);
			Assert.True(Get<Button>("Signup/SubmitButton").interactable);

			Type("Signup/EmailInput", "ann@mail.net");
			// A zero delay lets the next line see the button while the request is still in flight.
			Game.Click("Signup/SubmitButton", 0f);
			Assert.False(Get<Button>("Signup/SubmitButton").interactable);
			Wait(() => Game.Shown("SignupComplete"), 10);
			// The sign-up service fills this collection from its own side, so it is read under a
			// lock on it.
			lock (signUp.Subscribers) Assert.Contains(new System.Collections.Generic.KeyValuePair<string, string>("ann@mail.net", "Ann"), signUp.Subscribers);
			Assert.Equal(1, PlayerPrefs.GetInt("CommunityRegistered"));

			Click("SignupComplete/DoneButton");
			Assert.True(Game.Shown("MainMenu"));
			// Once registered, the main menu's sign-up button shows a different label.
			Assert.Equal("Read Latest News!", Get<Text>("MainMenu/SignupButton/Text").text);
			Assert.Empty(Game.Errors);
		}
	}
}
