/*
 * Pause menu that leads to options, help, hosting, the community site or a return to the title.
 * OnShow relabels buttons from the current app state: a connected client gets a disconnect label
 * and no multiplayer button, while a local game gets a save label and a button that opens or
 * closes multiplayer. Each action plays a show or dismiss sound and pushes or pops a window on
 * App.UI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using jalbevik.creatures.client.ui;

namespace jalbevik.creatures.client.ui
{
	public class InGameMenu : UIMenu {

		public Button returnButton;
		public Button optionsButton;
		public Button multiplayerButton;
		public Button quitButton;
		public Button helpButton;
		public Button communityButton;

		Text multiplayerButtonLabel;
		Text quitButtonLabel;

		protected void Awake()
		{
			base.Awake();

			returnButton.onClick.AddListener(ReturnToGame);
			optionsButton.onClick.AddListener(ShowOptions);
			multiplayerButton.onClick.AddListener(ToggleMultiplayer);
			helpButton.onClick.AddListener(ToggleHelp);
			quitButton.onClick.AddListener(SaveAndQuit);
			communityButton.onClick.AddListener(LaunchBrowser);

			// The labels are cached once, so OnShow can rewrite them without searching the
			// children each time.
			multiplayerButtonLabel = multiplayerButton.GetComponentInChildren<Text>();
			quitButtonLabel = quitButton.GetComponentInChildren<Text>();
		}

		void ReturnToGame()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}

		void ShowOptions()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow(GameUI.Window.Options);
		}

		void ToggleHelp()
		{
			GameUI.PlayMenuShowSound();
			App.UI.PushWindow(GameUI.Window.Help);
		}

		void ToggleMultiplayer()
		{
			// Closing multiplayer happens at once and closes this menu; opening it pushes the host
			// settings window instead.
			if(App.Multiplayer)
			{
				App.DisableMultiplayer();
				App.UI.PopWindow();
				GameUI.PlayMenuDismissSound();
			}
			else
			{
				App.UI.PushWindow(GameUI.Window.HostServer);
				GameUI.PlayMenuShowSound();
			}
		}

		void LaunchBrowser()
		{
			Application.OpenURL("http://www.community.example/");
		}

		void SaveAndQuit()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
			App.SetActiveState(App.AppStateType.Menu);

			// The analytics event is built after the state switch, so it uses whatever
			// App.GameStartedTime holds at that point.
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime));
			properties.Add("gameMode", App.GameplayTypeInt);
			properties.Add("steamID", Analytics.steamID);
			Analytics.Track("saveAndQuit", properties);
		}

		public override void OnShow()
		{
			base.OnShow();

			// The quit label and the multiplayer button's visibility depend only on whether the
			// app is in the client state.
			if(App.CurrentState == App.AppStateType.Client)
			{
				quitButtonLabel.text = "Disconnect and return to title";

				//Disable multiplayerButton if we are an active client.
				multiplayerButton.gameObject.SetActive(false);
			}
			else
			{
				quitButtonLabel.text = "Save and return to title";

				multiplayerButton.gameObject.SetActive(true);
			}

			// The label names the action ToggleMultiplayer will take.
			if(App.Multiplayer)
			{
				multiplayerButtonLabel.text = "Close Game to Singleplayer";
			}
			else
			{
				multiplayerButtonLabel.text = "Open Game to Multiplayer";
			}
		}
	}
}
