/*
 * Pause menu window. When shown, it hides the hotbar, HUD, crosshair, inventory, crafting panel
 * and tooltip without animation, unlocks the cursor and switches on the main camera's Blur. Escape
 * closes it through App.UI.PopWindow(true) and plays the dismiss sound.
 */
#region

using BeardedManStudios.Network.Unity;
using jalbevik.creatures.client.ui;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

#endregion

namespace jalbevik.creatures.client.ui
{
    public class UIMenu : UIWindow
    {
        private Blur blur;
        
        protected void Awake()
        {
            base.Awake();
            // Requires Camera.main to exist with a Blur in its children at Awake, since OnShow
            // uses blur directly.
            blur = Camera.main.GetComponentInChildren<Blur>();
        }

        public override void OnShow()
        {
            App.UI.Hotbar.Dismiss(false);
            App.UI.HUD.Dismiss(false);
            App.UI.Crosshair.SetVisible(false);
            App.UI.Inventory.Dismiss(false);
            App.UI.Crafting.Dismiss(false);
            App.UI.ToolTip.SetVisible(false);
            App.Cursor.lockCursor = false;
            blur.enabled = true;
            blur.iterations = 3;
        }
        

        public override void UIUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                App.UI.PopWindow(true);
                GameUI.PlayMenuDismissSound();
            }
        }
    }
}
