/*
 * Holds a text label and canvas group for hotbar hints. Setup parents it under the in-game HUD,
 * and SetText replaces the shown text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client
{
    public class OnboardingHelperHotbarDisplay : MonoBehaviour
    {
        public Text UIText;
        public CanvasGroup cgroup;

        #region Functions
        public void Setup()
        {
            var t = (RectTransform)transform;
            t.SetParent(App.UI.InGameHUD.transform);
        }

        public void SetText(string text)
        {
            UIText.text = text;
        }

        #endregion
    }
}
