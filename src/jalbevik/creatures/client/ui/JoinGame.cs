/*
 * Drives the server browser: it keeps a list of HostInfoPanel rows built from a saved JSON server
 * list, from the master server's host list and from any game found by LAN discovery. It enables
 * the join, edit and delete buttons according to the selected row. Showing the window marks every
 * row unavailable, refreshes the master-server hosts and starts two coroutines, one repeating LAN
 * discovery and one pinging every row. Ping replies arrive through a Networking event and mark
 * their rows answered, while rows still unanswered after the wait become unavailable. Only
 * manually added servers are written back to the JSON file, so discovered and LAN rows last only
 * while the program runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BeardedManStudios;
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using WyrmTale;

namespace jalbevik.creatures.client.ui
{
    // Gets all the servers from the master server
    public class JoinGame : UIMenu
    {
        /// <summary>
        /// File name, without the .json extension, that SaveServers and LoadServers both place
        /// under Application.persistentDataPath.
        /// </summary>
        public const string SERVER_CONFIG = "ServerConfig";

        public Button joinButton;
        public Button directButton;
        public Button addButton;
        public Button editButton;
        public Button deleteButton;
        public Button returnButton;
        public Transform listTransform;
        public GameObject hostInfoPanelPrefab;
        
        /// <summary>
        /// Every row currently listed, in the order it was added. The save, ping, LAN-scan and
        /// refresh passes all iterate this list, and RemoveHostFromList is the only path that takes
        /// rows out and destroys them.
        /// </summary>
        List<HostInfoPanel> hosts;
        HostInfoPanel selectedHostInfoPanel;
        IEnumerator scanLanRoutine;
        IEnumerator pingHostsRoutine;

        /// <summary>
        /// The setter is the single place that recomputes the action buttons for a selection.
        /// Assigning null disables edit, delete and join together.
        /// </summary>
        public HostInfoPanel SelectedHostInfoPanel
        {
            get { return selectedHostInfoPanel; }
            set
            {
                // deselect previously selected
                if ( selectedHostInfoPanel != null )
                {
                    selectedHostInfoPanel.selectButton.interactable = false;
                }
                
                // as we manage our own selection, we need to tell the event system that we are no
                // longer using the default selection even if this button isn't the one selected.
                EventSystem.current.SetSelectedGameObject( gameObject );
                
                selectedHostInfoPanel = value;
                // update selected button for new selection
                if ( selectedHostInfoPanel != null )
                {
                    // Discovered and LAN rows are rebuilt from the network and skipped by
                    // SaveServers, so editing or deleting them would have nothing to persist. Join
                    // follows Available, which pings and LAN discovery set.
                    bool deleteEnabled = !( selectedHostInfoPanel.HostInfo.DiscoveredGame || selectedHostInfoPanel.HostInfo.LANGame );
                    editButton.interactable = deleteEnabled;
                    deleteButton.interactable = deleteEnabled;
                    joinButton.interactable = selectedHostInfoPanel.Available;
                }
                else
                {
                    editButton.interactable = false;
                    deleteButton.interactable = false;
                    joinButton.interactable = false;
                }
            }
        }

        protected new void Awake()
        {
            // The new modifier hides UIMenu.Awake instead of overriding it, so the base setup runs
            // only because of this explicit call.
            base.Awake();
            
            returnButton.onClick.AddListener( ReturnToMenu );
            joinButton.onClick.AddListener( Join );
            directButton.onClick.AddListener( DirectConnect );
            addButton.onClick.AddListener( AddServer );
            editButton.onClick.AddListener( EditServer );
            deleteButton.onClick.AddListener( RemoveServer );

            // Must exist before LoadServers runs, because AddHostToList appends every loaded row
            // to it.
            hosts = new List<HostInfoPanel>();
            
            // load info from json file
            LoadServers();
            
            //Start the lan discovery
            Networking.lanEndPointFound += LANEndPointReceived;
        }

        /// <summary>
        /// Pops this window, then switches the app to the Client state, passing the selected
        /// HostInfo under the key hostInfo. A selection is required, and the join button is enabled
        /// only by selecting an Available row.
        /// </summary>
        void Join()
        {
            App.UI.PopWindow();
            GameUI.PlayMenuDismissSound();

            var replacementParameters = new Dictionary<string, object>();
            replacementParameters.Add( "hostInfo", selectedHostInfoPanel.HostInfo );
            App.SetActiveState( App.AppStateType.Client, replacementParameters );
        }

        void DirectConnect()
        {
            App.UI.PushWindow( GameUI.Window.DirectConnect );
            GameUI.PlayMenuShowSound();
        }

        void AddServer()
        {
            App.UI.PushWindow( GameUI.Window.AddServer );
            GameUI.PlayMenuShowSound();
        }

        /// <summary>
        /// Reuses the AddServer window for editing: it pushes the window, then fills it from the
        /// selected panel.
        /// </summary>
        void EditServer()
        {
            App.UI.PushWindow( GameUI.Window.AddServer );
            GameUI.PlayMenuShowSound();
            
            // load the current settings
            App.UI.AddEditServer.LoadServerInfo( selectedHostInfoPanel );
        }

        /// <summary>
        /// Drops the selected row, which also clears the selection, then rewrites the JSON file so
        /// the removal persists.
        /// </summary>
        void RemoveServer()
        {
            RemoveHostFromList( selectedHostInfoPanel );
            SaveServers();
            GameUI.PlayButtonClickSound();
        }

        void ReturnToMenu()
        {
            GameUI.PlayMenuDismissSound();
            App.UI.PopWindow();
        }

        /// <summary>
        /// Rows start unavailable so that only servers answering this session's pings, or LAN games
        /// just found, can be joined.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            
            // initial host state
            foreach ( HostInfoPanel h in hosts ) {
                h.Available = false;
            }
            
            // The master-server reply is handled asynchronously, so rows it adds may miss the
            // first ping pass and are pinged on the next pass five seconds later.
            RefreshServerList();

            // start searching for local games and pinging
            Networking.lanEndPointFound -= LANEndPointReceived;
            Networking.lanEndPointFound += LANEndPointReceived;
            // Subscribed before PingHosts starts sending, so the first replies are caught;
            // OnDismiss unsubscribes it again.
            Networking.pingReceived += PingReceived;
            scanLanRoutine = ScanLan();
            pingHostsRoutine = PingHosts();
            StartCoroutine( scanLanRoutine );
            StartCoroutine( pingHostsRoutine );
            
            // nothing selected initially
            SelectedHostInfoPanel = null;
            editButton.interactable = false;
            deleteButton.interactable = false;
            joinButton.interactable = false;
        }

        /// <summary>
        /// Removing the handlers keeps replies that arrive after the window closes from touching
        /// the rows.
        /// </summary>
        public override void OnDismiss()
        {
            // stop getting ping response
            Networking.pingReceived -= PingReceived;
            Networking.lanEndPointFound -= LANEndPointReceived;
            
            // stop scanning for and pinging servers
            if ( scanLanRoutine != null ) StopCoroutine( scanLanRoutine );
            if ( pingHostsRoutine != null ) StopCoroutine( pingHostsRoutine );
        }

        /// <summary>
        /// Row updates are queued through MainThreadManager because they touch Unity objects. Rows
        /// are matched by IP address alone, so every row sharing the replying address gets the
        /// time, whatever its port. Each such row also leaves pingedHosts, which stops PingHosts
        /// from treating it as timed out.
        /// </summary>
        void PingReceived( HostInfo host, int time )
        {
            MainThreadManager.Run( () => {
                foreach ( HostInfoPanel hip in hosts )
                {
                    if( hip.HostInfo.ipAddress.Equals( host.ipAddress ) )
                    {
                        hip.PingReceived( time );
                        pingedHosts.Remove( hip );
                    }
                }
                return;
            
            });
        }

        /// <summary>
        /// Requests LAN discovery on App.serverPort every 10 seconds until a LAN row exists. The
        /// check runs before each request, so a game found 3 seconds after a scan ends the loop
        /// when it wakes 7 seconds later.
        /// </summary>
        IEnumerator ScanLan()
        {
            while( true )
            {
                // a local game is already listed, don't scan
                foreach ( HostInfoPanel h in hosts ) {
                    if ( h.HostInfo.LANGame ) {
                        yield break;
                    }
                }
                
                // look for servers on the LAN
                Networking.LanDiscovery(App.serverPort);
                
                // wait to scan again
                yield return new WaitForSeconds(10);
            }
        }
        
        // found a server, stop searching
        void LANEndPointReceived( IPEndPoint endpoint )
        {
            // Unsubscribing on the first callback means at most one LAN game is added per
            // subscription. A null endpoint still ends the subscription but adds nothing.
            Networking.lanEndPointFound -= LANEndPointReceived;
            
            if( endpoint != null )
            {
                // The row is built on the main thread because it instantiates a prefab. It is
                // marked Available at once, without waiting for a ping.
                MainThreadManager.Run( () => {
                    HostInfo lanhost = new HostInfo();
                    lanhost.ipAddress = endpoint.Address.ToString();
                    lanhost.port = (ushort)endpoint.Port;
                    lanhost.name = "LAN Game";
                    lanhost.LANGame = true;
                    lanhost.DiscoveredGame = false;
                    HostInfoPanel panel = AddHostToList( lanhost );
                    panel.Available = true;
                } );
            }
        }

        /// <summary>
        /// Create a HostInfoPanel and add it to the list of hosts.
        /// </summary>
        public HostInfoPanel AddHostToList( HostInfo hostInfo )
        {
            GameObject hostInfoInstance = (GameObject)Instantiate(hostInfoPanelPrefab);
            RectTransform panelInstanceTransform = (RectTransform)hostInfoInstance.transform;
            // With worldPositionStays false, the prefab keeps its local layout values and the
            // list's layout positions the row.
            panelInstanceTransform.SetParent( listTransform, false );
        
            HostInfoPanel panel = hostInfoInstance.GetComponent<HostInfoPanel>();
            panel.Setup( this, hostInfo );

            // Appending keeps on-screen order and list order the same, because SetParent places
            // the new child last.
            hosts.Add(panel);

            return panel;
        }

        /// <summary>
        /// Remove a HostInfoPanel from the list of hosts.
        /// Don't call this if you are not handling the GUI elements.  This will destory the GameObject.
        /// </summary>
        private void RemoveHostFromList( HostInfoPanel hip )
        {
            // first in case we are currently selected
            SelectedHostInfoPanel = null;
            
            // The selection is cleared even when another row is removed, so the action buttons
            // never refer to a destroyed row.
            hosts.Remove(hip);

            // Unity destroys the object at the end of the frame. Afterwards its overloaded
            // equality makes the panel compare equal to null, which the null check in PingHosts
            // relies on.
            Destroy(hip.gameObject);
        }

        /// <summary>
        /// Holds the rows pinged in the current pass that have not answered yet. PingHosts replaces
        /// the list each pass and PingReceived removes rows that answer, so whatever remains after
        /// the wait has timed out.
        /// </summary>
        List<HostInfoPanel> pingedHosts;

        /// <summary>
        /// Every 5 seconds it pings every row, then marks the rows still unanswered as unavailable.
        /// Discovered rows that stop answering are removed outright, while saved and LAN rows stay
        /// listed as unavailable.
        /// </summary>
        IEnumerator PingHosts()
        {
            while( true )
            {
                pingedHosts = new List<HostInfoPanel>();
                
                // request pings
                foreach ( HostInfoPanel hip in hosts )
                {
                    Networking.Ping( hip.HostInfo );
                    pingedHosts.Add( hip );
                }
                
                // wait to time out the ping
                yield return new WaitForSeconds(5);
                
                // any ping timeouts are unavailable
                foreach ( HostInfoPanel hip in pingedHosts )
                {
                    // the hostInfoPanel could have been removed as an IE, so check it for null
                    if( hip != null && hip.gameObject != null )
                    {
                        hip.Available = false;
                        // don't keep showing IE's if they aren't on the LAN any more
                        if ( hip.HostInfo.DiscoveredGame ) {
                            // This changes hosts, not pingedHosts, so the enclosing foreach over
                            // pingedHosts stays valid. It also clears the current selection.
                            RemoveHostFromList( hip );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one entry per manually added row, with ip, port and name, into an array under
        /// servers, replacing the file's previous contents.
        /// </summary>
        public void SaveServers()
        {
            if ( hosts == null ) {
                return;
            }
            
            List<Dictionary<string,object>> serversArray = new List<Dictionary<string, object>>();

            foreach ( HostInfoPanel host in hosts ) {
                if( host.HostInfo.DiscoveredGame || host.HostInfo.LANGame ) {
                    continue;
                }
                
                Dictionary<string,object> serverDict = new Dictionary<string, object>();
                serverDict.Add( "ip", host.HostInfo.ipAddress );
                serverDict.Add( "port", host.HostInfo.port );
                serverDict.Add( "name", host.HostInfo.name );
                serversArray.Add( serverDict );
            }
            
            JSON rootJSON = new JSON();
            rootJSON["servers"] = serversArray;
            rootJSON.multiline = true;
            string saveJSON = rootJSON.serialized;
            
            // Resolves to ServerConfig.json directly inside Application.persistentDataPath, the
            // same path LoadServers reads.
            string saveName = String.Format( "{0}/{1}.json", Application.persistentDataPath, SERVER_CONFIG );
            Debug.Log( "Writing server config to path : " + saveName );
            File.WriteAllText( saveName, saveJSON );
        }

        /// <summary>
        /// Rebuilds saved rows from the file's servers array. The port is read as an int and
        /// narrowed to ushort, which matches the ushort SaveServers wrote. If reading throws, the
        /// method returns before any row is added.
        /// </summary>
        void LoadServers() {
            string saveName = String.Format( "{0}/{1}.json", Application.persistentDataPath, SERVER_CONFIG );

            String saveJSON = null;
            
            try {
                using ( StreamReader reader = new StreamReader( File.OpenRead( saveName ) ) ) {
                    saveJSON = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch( Exception e ) {
                // just ignore missing files
                return;
            }

            JSON rootJSON = new JSON();
            rootJSON.serialized = saveJSON;

            JSON[] savedServers = rootJSON.ToArray( "servers");
            foreach ( JSON server in savedServers ) {
                HostInfo hostInfo = new HostInfo();
                hostInfo.name = server.ToString( "name" );
                hostInfo.ipAddress = server.ToString( "ip" );
                hostInfo.port = (ushort)server.ToInt( "port" );
                hostInfo.DiscoveredGame = false;
                
                AddHostToList( hostInfo );
            }
        }

        /// <summary>
        /// Asks the master server at App.masterServerIp for hosts. The callback runs later, so its
        /// work is queued onto the main thread. There it first removes every discovered row and
        /// then adds the returned hosts, so repeated refreshes replace those rows instead of
        /// duplicating them. Saved and LAN rows stay in place.
        /// </summary>
        void RefreshServerList()
        {
            // add lan and internet hosts
            ForgeMasterServer.GetHosts( App.masterServerIp, 0, newHosts => {
                MainThreadManager.Run(() => {
                    // remove IE's from hosts list
                    for ( int i = hosts.Count - 1; i >= 0; i-- ) {
                        HostInfoPanel hostInfoPanel = hosts[i];
                        if ( hostInfoPanel.HostInfo.DiscoveredGame ) {
                            RemoveHostFromList( hostInfoPanel );
                        }
                    }
                    
                    // add newly discovered hosts
                    foreach( HostInfo host in newHosts )
                    {
                        HostInfoPanel panel = AddHostToList( host );
                    }
                });
            } );
        }
    }
}
