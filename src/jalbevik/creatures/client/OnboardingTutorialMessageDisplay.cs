/*
 * Three overlay displays for item, inventory and world hints each register themselves in a static
 * instance during Awake. Callers push a sprite and text through SetBinding. When the sprite
 * changes, the display sets timer to 1 and FixedUpdate fades the CanvasGroup in. SetTextBinding
 * shows its content at once and cancels any fade. The trigger class only holds references.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client{
	public class OnboardingHelperInventoryDisplay : MonoBehaviour {
		public Sprite defaultOverlay;
		public Sprite defaultItem;
		static public OnboardingHelperInventoryDisplay instance;
        public Image MainImage;
        public Text BindingText1;
        public CanvasGroup cGroup;

        /// <summary>
        /// Fade progress: 1 starts a fade-in, and 0 or below means no fade is running.
        /// </summary>
        public float timer;
		// Use this for initialization	
		void Awake() {            
			timer = 0;
			instance = this;
		}	
        
        public void SetBinding(Sprite mainImage, string text1){
            BindingText1.text = text1;

            // Only a new sprite restarts the fade, so repeated calls with the same sprite just
            // refresh the text without flicker.
            if (MainImage.sprite!=mainImage) {
                MainImage.sprite = mainImage;
                cGroup.alpha = 0;
                timer = 1;
            }          

        }

        /// <summary>
        /// Sets full alpha and zeroes the timer, so a fade already in progress stops at fully
        /// visible.
        /// </summary>
        public void SetTextBinding(Sprite mainImage, string text1) {
            BindingText1.text = text1;
            MainImage.sprite = mainImage;
            cGroup.alpha = 1;
            timer=0;
        }

        void FixedUpdate() {
            if (timer>0) {
                // Each fixed step removes 0.1, so alpha goes 0.1, 0.2 and so on, reaching about 1
                // after roughly ten fixed steps.
                timer -= 0.1f;
                cGroup.alpha = (1-timer);
            }
        }
	}

    public class OnboardingHelperItemDisplay : MonoBehaviour
    {
        public Sprite defaultOverlay;
        public Sprite defaultItem;
        static public OnboardingHelperItemDisplay instance;
        public Image MainImage;
        public Image BindingImage1;
        public Text BindingText1;
        public Text BindingOverlay1;
        public Image BindingImage2;
        public Text BindingText2;
        public Text BindingOverlay2;
        public CanvasGroup cGroup;
        
        public float timer;
        // Use this for initialization	
        void Awake()
        {
            instance = this;
        }

        public void SetBinding(Sprite mainImage, Sprite image1, Sprite image2, string overlay1, string overlay2, string text1, string text2)
        {
            // The fade restarts from the current timer only when the main sprite differs from the
            // one shown.
            Sprite previousSprite = MainImage.sprite;
            if (mainImage != null && previousSprite != mainImage)
            {
                timer = 1;
            }
            MainImage.sprite = mainImage;
            BindingImage1.sprite = image1;
            BindingImage2.sprite = image2;
           
            // Null binding sprites fall back to defaultOverlay, so the slot never shows an empty
            // image.
            if (BindingImage1.sprite==null) BindingImage1.sprite = defaultOverlay;
            if (BindingImage2.sprite == null) BindingImage2.sprite = defaultOverlay;
			BindingText1.text = text1;
			BindingText2.text = text2;
            BindingOverlay1.text = overlay1;
            BindingOverlay2.text = overlay2;
            // With no item sprite, the display falls back to defaultItem with "Slap" and "Pet"
            // labels and blank overlays. The inner check restarts the fade only when the sprite
            // shown before this call was not already defaultItem.
            if (MainImage.sprite==null){
                if (previousSprite!=defaultItem) timer = 1;
                MainImage.sprite = defaultItem;
				BindingText1.text = "Slap";
				BindingText2.text = "Pet";
				BindingOverlay1.text = string.Empty;
				BindingOverlay2.text = string.Empty;
            }
        }

        void FixedUpdate()
        {
            if (timer > 0)
            {
                timer -= 0.1f;
                cGroup.alpha = (1 - timer);
            }
        }
    }

	/// <summary>
	/// Holds only inspector references and a disabled flag, with no behaviour of its own.
	/// </summary>
	public class OnboardingHelperTutorialTrigger : MonoBehaviour {
		public bool disabled;
		public OnboardingHelperDisplay display;
		public creatures.entity.CreatureController creatureControllerRef;
		public creatures.entity.EggEntity eggRef;
		public creatures.lifeblock.Creature creatureRef;
	}

    public class OnboardingHelperWorldDisplay : MonoBehaviour
    {
        public Sprite defaultOverlay;
        public Sprite defaultItem;
        static public OnboardingHelperWorldDisplay instance;
        public Image MainImage;
        public Text BindingText1;
        public CanvasGroup cGroup;

        public float timer;
        // Use this for initialization	
        void Awake()
        {
            timer = 0;
            instance = this;
        }

        public void SetBinding(Sprite mainImage, string text1)
        {
            BindingText1.text = text1;

            if (MainImage.sprite != mainImage)
            {
                MainImage.sprite = mainImage;
                cGroup.alpha = 0;
                timer = 1;
            }

        }

        public void SetTextBinding(Sprite mainImage, string text1)
        {
            BindingText1.text = text1;
            MainImage.sprite = mainImage;
            cGroup.alpha = 1;
            timer = 0;
        }

        void FixedUpdate()
        {
            if (timer > 0)
            {
                timer -= 0.1f;
                cGroup.alpha = (1 - timer);
            }
        }
    }
}
