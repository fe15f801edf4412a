/*
 * Shows a window listing the connected players, rebuilt from a network poll every five seconds
 * while it is open. OnShow starts the polling coroutine and unlocks the cursor. Each poll result
 * goes through MainThreadManager.Run, so destroying old rows and creating new ones from
 * PlayerRowPrefab happens on Unity's main thread. Tab or Escape closes the window through
 * App.UI.PopWindow.
 */
#region

using System.Collections;
using System.Collections.Generic;
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace jalbevik.creatures.client.ui
{
    public class PlayerList : UIWindow
    {
        public GameObject PlayerRowPrefab;
        public Transform playerListTransform;
        /// <summary>
        /// Found among this window's children in Awake. AddPlayer toggles it once the list holds
        /// more than ten rows.
        /// </summary>
        private ContentSizeFitter fitter;
        private Coroutine updateListRoutine;

        protected void Awake()
        {
            base.Awake();

            fitter = GetComponentInChildren<ContentSizeFitter>();
        }
        
        public override void OnShow()
        {
            updateListRoutine = StartCoroutine(UpdateList());
            App.Cursor.lockCursor = false;
        }

        public override void OnDismiss()
        {
            if (updateListRoutine != null)
            {
                StopCoroutine(updateListRoutine);
                updateListRoutine = null;
            }
        }

        private IEnumerator UpdateList()
        {
            while (true)
            {
                // The callback only queues its work with MainThreadManager.Run, because Unity
                // objects may only be changed from the main thread.
                NetworkingManager.Instance.PollPlayerList(players =>
                {
                    MainThreadManager.Run(delegate
                    {
                        // Every existing row is destroyed and the list is rebuilt from scratch. A
                        // player who has left simply gets no row in the next rebuild.
                        foreach (PlayerRow r in playerListTransform.GetComponentsInChildren<PlayerRow>())
                        {
                            Destroy(r.gameObject);
                        }

                        foreach (NetworkingPlayer player in players)
                        {
                            AddPlayer(player);
                        }
                    });                    
                });

                yield return new WaitForSeconds(5);
            }
        }

        public PlayerRow AddPlayer(NetworkingPlayer player)
        {
            GameObject go = Instantiate(PlayerRowPrefab);
            RectTransform t = (RectTransform) go.transform;
            // Passing false keeps the prefab's local layout under the list instead of preserving
            // its world position.
            t.SetParent(playerListTransform, false);
            PlayerRow pr = go.GetComponent<PlayerRow>();
            pr.Setup(player);

            // With more than ten children, the fitter is switched on and its transform reset to
            // the local origin. In every case it ends the call disabled.
            if (playerListTransform.childCount > 10)
            {
                fitter.enabled = true;
                fitter.transform.localPosition = Vector3.zero;
            }
            fitter.enabled = false;

            return pr;
        }

        public override void UIUpdate()
        {
            base.UIUpdate();

            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Escape))
            {
                App.UI.PopWindow(false);
            }
        }
    }
}
