/*
 * Menu for opening the running game to multiplayer. It collects the name, motto, player limit and
 * discoverability, then calls App.ActivateMultiplayer. Awake builds a warning text that includes
 * the server port and, when it is known, the external address.
 */
using UnityEngine;
using UnityEngine.UI;

using BeardedManStudios.Network;

using jalbevik.creatures.client.ui;

namespace jalbevik.creatures.client.ui
{
	public class HostGameMenu : UIMenu
	{
		public Button returnButton;
		public Button launchButton;
		public Toggle discoverableToggle;
		public InputField serverNameInputField;
		public InputField maxPlayerInputField;
		public InputField mottoInputField;
		public Text warningText;

		protected void Awake()
		{
			base.Awake();

			returnButton.onClick.AddListener(Cancel);
			launchButton.onClick.AddListener(Launch);

			// When the external address is null, the sentence about reachability is left out.
			string externalAddress = Networking.GetExternalIPAddress();
			warningText.text = string.Format("<color='red'>Please note multiplayer is currently in alpha.  A stable release is coming soon.</color>\nPlease make sure your network firewall is configured to allow access to port <color='red'>{0}</color> in order to allow players to join your game.{1}", App.serverPort, externalAddress != null ? "  Your game will be reachable at <color=red>" + externalAddress + "</color>." : string.Empty);
		}

		void Cancel()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}

		void Launch()
		{
			int maxPlayers;
			// Accepts 2 to 16 inclusive. Text that is not a number fails TryParse and shows the
			// toast.
			if(int.TryParse(maxPlayerInputField.text, out maxPlayers) && maxPlayers > 1 && maxPlayers <= 16)
			{
				// The discoverable toggle is inverted before it is passed, and the limit passed is
				// one less than entered, so 8 becomes 7.
				App.ActivateMultiplayer(!discoverableToggle.isOn, serverNameInputField.text, mottoInputField.text, maxPlayers-1);
				App.UI.PopWindow();
				// Pops twice, to close this menu and the window beneath it.
				App.UI.PopWindow();
				jalbevik.creatures.client.ui.GameUI.PlayMenuDismissSound();
			}
			else
			{
				App.UI.MessageBox.Toast("Bad server setting.  Max players must be between 2 and 16", 8);
			}
		}
	}
}
