/*
 * Dialog that either adds a new server entry to the join list or edits an existing one, depending
 * on whether LoadServerInfo has handed it a panel. OnShow resets it to add mode, so LoadServerInfo
 * must run after the window is shown to switch it to edit mode. On confirm, Add checks the
 * address, builds a HostInfo, passes it to JoinGame or to the panel, and then has JoinGame save
 * the list.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Net;
using BeardedManStudios.Network;

using jalbevik.creatures.client.ui;

namespace jalbevik.creatures.client.ui
{
	public class AddEditServer : UIMenu
	{
		HostInfoPanel hostInfoPanel;
		public InputField serverIPField;
		public InputField servernameField;
		public Button addButton;
		public Button returnButton;

		public JoinGame JoinGameMenu;

		public Text title;

		protected void Awake()
		{
			base.Awake();

			returnButton.onClick.AddListener(ReturnToMenu);
			addButton.onClick.AddListener(Add);
            serverIPField.onValueChange.AddListener(IPChanged);
		}

		/// <summary>
		/// The dot check rejects input that IPAddress.TryParse would still accept, such as a bare
		/// number like "5" or an IPv6 address.
		/// </summary>
		bool TestIPAddress()
		{
			if(!serverIPField.text.Trim().Contains("."))
				return false;

			IPAddress address;
			return IPAddress.TryParse(serverIPField.text.Trim(), out address);
		}

        void Add()
		{
			if(!TestIPAddress())
			{
				App.UI.MessageBox.Toast("Invalid IP Address", 5);
				return;
			}

			App.UI.PopWindow();
			jalbevik.creatures.client.ui.GameUI.PlayMenuDismissSound();

			HostInfo hostInfo = new HostInfo();
			hostInfo.ipAddress = serverIPField.text.Trim();
			hostInfo.port = App.serverPort;

			string name = servernameField.text.Trim();
			// An empty name falls back to a fixed default name.
			if(name.Equals(string.Empty))
				name = "A CHKN Server";
			
			hostInfo.name = name;
			
			// Null means add mode. A panel set by LoadServerInfo is updated in place instead, so
			// editing does not add a duplicate entry.
			if(hostInfoPanel == null)
			{
				JoinGameMenu.AddHostToList(hostInfo);
			}
			else
			{
				hostInfoPanel.Refresh(hostInfo);
			}

			JoinGameMenu.SaveServers();
		}

        private void ReturnToMenu()
        {
            GameUI.PlayMenuDismissSound();
            App.UI.PopWindow();
        }

        private void IPChanged(string value)
        {
            // Only emptiness is checked here; the address itself is checked when Add is clicked.
            addButton.interactable = !value.Equals(string.Empty);
        }

        public override void OnShow()
		{
			serverIPField.text = string.Empty;
			servernameField.text = string.Empty;
			title.text = "Add Server";
			addButton.interactable = false;
			hostInfoPanel = null;
		}

		public void LoadServerInfo(HostInfoPanel hostInfoPanel)
		{
			this.hostInfoPanel = hostInfoPanel;
			serverIPField.text = hostInfoPanel.HostInfo.ipAddress;
			servernameField.text = hostInfoPanel.HostInfo.name;
			title.text = "Edit Server";
		}
	}
}
