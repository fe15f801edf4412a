/*
 * Fills one player-list row with the name of the player's object. On the server it also shows a
 * button that bans that player and removes the row.
 */
#region

using BeardedManStudios.Network;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace jalbevik.creatures.client.ui
{
    public class PlayerRow : MonoBehaviour
    {
        public Text playerName;
        public Button kickButton;

        private NetworkingPlayer player;

        public void Setup(NetworkingPlayer player)
        {
            // The button is wired only when running as server and never for the server's own
            // player, so the host cannot ban itself.
            if (Networking.PrimarySocket.IsServer &&
                !player.PlayerObject.IsServerOwner)
            {
                kickButton.onClick.AddListener(KickPlayer);
                kickButton.gameObject.SetActive(true);
            }

            this.player = player;
            playerName.text = player.PlayerObject.gameObject.name;

        }

        private void KickPlayer()
        {
            GameUI.PlayButtonClickSound();
            NetworkingManager.Instance.OwningNetWorker.BanPlayer(player, 30);
            Destroy(gameObject);
        }
    }
}
