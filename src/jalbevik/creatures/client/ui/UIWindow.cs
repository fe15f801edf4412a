/*
 * Base class for sliding windows. Show activates the object, runs OnShow and tweens
 * anchoredPosition to the origin. Dismiss tweens it to an offset taken from the window's size and
 * deactivates it when the tween completes, or deactivates it at once when not animated. Only one
 * tween exists at a time: starting either direction kills the previous one, so a dismiss can cut a
 * show short. AnimationRunning stays true from the start of a tween until its completion callback.
 */
#region

using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace jalbevik.creatures.client.ui
{
    public class UIWindow : MonoBehaviour
    {
        private Vector2 startPosition;
        private Vector2 endPosition;
        private RectTransform rectTransform;
        private Tweener tween;
        private bool animationRunning;

        /// <summary>
        /// Tween duration in seconds, used for both directions.
        /// </summary>
        private float time = 1;

        public bool AnimationRunning
        {
            get { return animationRunning; }   
        }
        protected void Awake()
        {
            rectTransform = (RectTransform) gameObject.transform;
            startPosition = Vector2.zero;
            // Hidden position is offset by the y of rectTransform.GetSize(), e.g. a y of 400 gives
            // (0, 400).
            endPosition = new Vector2(0, rectTransform.GetSize().y);
        }

        public bool Visible
        {
            get { return gameObject.activeInHierarchy; }
        }

        public void SetVisible(bool visible, bool animated = true)
        {
            if (visible)
            {
                Show(animated);
            }
            else
            {
                Dismiss(animated);
            }
        }

        public virtual void Dismiss(bool animated = true)
        {
            if (tween != null)
            {
                tween.Kill();
            }

            animationRunning = false;
            if (animated)
            {
                animationRunning = true;
                // Recomputed on every animated dismiss so a size change since Awake is picked up.
                // The instant branch reuses the last stored value.
                endPosition = new Vector2(0, rectTransform.GetSize().y);
                TweenParms parms = new TweenParms()
                    .Prop("anchoredPosition", endPosition)
                    .Ease(EaseType.EaseOutQuint)
                    .UpdateType(UpdateType.Update)
                    .OnComplete(TweenCompleteDismiss);

                tween = HOTween.To(rectTransform, time, parms);
            }
            else
            {
                rectTransform.anchoredPosition = endPosition;
                gameObject.SetActive(false);
            }

            // OnDismiss runs immediately, before an animated dismiss finishes. Clearing the
            // selection leaves no control holding keyboard focus.
            OnDismiss();
            EventSystem.current.SetSelectedGameObject(null);
        }

        private void TweenCompleteDismiss()
        {
            gameObject.SetActive(false);
            animationRunning = false;
        }

        public virtual void Show(bool animated = true)
        {
            // Activated before OnShow so hooks can start coroutines, which need an active object.
            gameObject.SetActive(true);
            OnShow();
            if (tween != null)
            {
                tween.Kill();
            }

            animationRunning = false;
            if (animated)
            {
                animationRunning = true;
                TweenParms parms = new TweenParms()
                    .Prop("anchoredPosition", startPosition)
                    .Ease(EaseType.EaseOutQuint)
                    .UpdateType(UpdateType.Update)
                    .OnComplete(TweenCompleteShow);
                tween = HOTween.To(rectTransform, time, parms);
            }
            else
            {
                rectTransform.anchoredPosition = startPosition;
            }
        }

        private void TweenCompleteShow()
        {
            animationRunning = false;
        }

        public virtual void OnShow(){}
        public virtual void OnDismiss(){}
        public virtual void UIUpdate() { }
    }
}
