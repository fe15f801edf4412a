/*
 * One row of the server list, showing a HostInfo's name, motto, status and latency. Setup or
 * Refresh marks the row unavailable until PingReceived reports a latency and switches it to
 * online. Its select button is enabled only while the pointer is over it or while JoinGame's
 * selected panel is this one, and clicking it makes this row the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using BeardedManStudios.Network;

namespace jalbevik.creatures.client.ui
{
	public class HostInfoPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		HostInfo hostInfo;
		[System.NonSerialized]
		public JoinGame JoinGameMenu;

		public Text serverName;
		public Text motto;
		public Text serverStatus;
		public Text serverLatency;

		public Button selectButton;

		bool available;

		public HostInfo HostInfo { get { return hostInfo; } }

		void Awake()
		{
			selectButton.onClick.AddListener(ServerSelected);
			selectButton.interactable = false;
			serverLatency.text = motto.text = serverStatus.text = serverName.text = string.Empty;
		}

		public void Setup(JoinGame joinGame, HostInfo hostInfo)
		{
			this.hostInfo = hostInfo;
			JoinGameMenu = joinGame;
			serverName.text = hostInfo.name;
			motto.text = hostInfo.comment;
			// Until a ping arrives, the row reads as unavailable.
			Available = false;
		}

		public void Refresh(HostInfo hostInfo)
		{
			this.hostInfo = hostInfo;
			serverName.text = hostInfo.name;
			motto.text = hostInfo.comment;
			Available = false;
		}

		public bool Available
		{
			get { return available; }
			set 
			{ 
				available = value;
				if(available)
				{
					// One is added to both counts; for example, connectedPlayers 2 and maxPlayers
					// 7 display as 3/8.
					serverStatus.text = string.Format("{0}/{1} <color=lime>Online</color>", hostInfo.connectedPlayers + 1, hostInfo.maxPlayers + 1);
				}
				else
				{
					serverStatus.text = "<color=yellow>Unavailable</color>";
				}
			}
		}

		void ServerSelected()
		{
			JoinGameMenu.SelectedHostInfoPanel = this;
		}

		public void OnPointerEnter(PointerEventData ped)
		{
			selectButton.interactable = true;
		}

		public void OnPointerExit(PointerEventData ped)
		{
			// The selected row keeps its button enabled after the pointer leaves.
			if(JoinGameMenu.SelectedHostInfoPanel != this)
				selectButton.interactable = false;
		}

		public void PingReceived(int time)
		{
			serverLatency.text = string.Format("Latency: {0}ms", time.ToString());
			Available = true;
		}
	}
}
