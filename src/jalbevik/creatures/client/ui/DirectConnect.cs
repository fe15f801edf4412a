/*
 * Single-field dialog that checks a typed address and, if it is valid, closes itself and switches
 * the app into the client state with a HostInfo built from that address and the fixed server port.
 * The join button stays disabled until the field holds text.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Net;
using BeardedManStudios.Network;

using jalbevik.creatures.client.ui;
using System.Collections.Generic;

namespace jalbevik.creatures.client.ui
{
	public class DirectConnect : UIMenu {
        public InputField serverIPField;
		public Button joinButton;
		public Button returnButton;

		protected void Awake()
		{
			base.Awake();

			returnButton.onClick.AddListener(ReturnToMenu);
			joinButton.onClick.AddListener(Join);
            serverIPField.onValueChange.AddListener(IPChanged);

            joinButton.interactable = false;
        }

        void Join()
        {
            if (TestIPAddress())
            {
                App.UI.PopWindow();
                jalbevik.creatures.client.ui.GameUI.PlayMenuDismissSound();

                HostInfo hostInfo = new HostInfo();
                hostInfo.ipAddress = serverIPField.text.Trim();
                hostInfo.port = App.serverPort;

                // The client state gets its target through this argument dictionary, under the
                // "hostInfo" key.
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("hostInfo", hostInfo);

                App.SetActiveState(App.AppStateType.Client, args);
            }
            else
            {
                App.UI.MessageBox.Toast("Invalid IP Address", 5);
            }
        }

        void ReturnToMenu()
		{
			GameUI.PlayMenuDismissSound();
			App.UI.PopWindow();
		}

        private void IPChanged(string value)
        {
            joinButton.interactable = !value.Equals(string.Empty);
        }

		bool TestIPAddress()
		{
			// Requires a dot, so bare numbers and IPv6 text, which IPAddress.TryParse accepts, are
			// rejected.
			if(!serverIPField.text.Trim().Contains("."))
				return false;

            IPAddress address;
            return IPAddress.TryParse(serverIPField.text.Trim(), out address);
        }
    }
}
