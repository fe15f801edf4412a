/*
 * Renders one screen-space tutorial label for a tracked world object, made of an icon, a canvas
 * group faded by distance and, when it is the nearest label, detailed text. SetDistance is the
 * per-frame entry point. It computes the alpha and, for the visible label, gathers per-type values
 * and passes them to SetupMajor, which chooses the text. Those values are egg health, creature
 * block count or trust and mood codes, and the tree break state. UpdateSelf projects the tracked
 * object to the screen. The detailed path needs the chain from TrackObject through its trigger
 * child to the egg, creature or controller to be set up beforehand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client {
    public class OnboardingHelperDisplay : MonoBehaviour
    {
        private IEnumerator BumpImageRoutine;
        /// <summary>
        /// Remaining bump amount. BumpImage_CR lowers it from 1 by 0.025 per fixed step.
        /// </summary>
        private float bumpTime;
        /// <summary>
        /// Text from the previous SetupMajor call, compared with the new text to detect a change.
        /// </summary>
        private string lastText;
        #region Editor Variables
        public Text UIText;
        public TrackingType type;
        public CanvasGroup cgroup;
        public Image image;
        public Sprite CreatureSprite;
        public Sprite EggSprite;
        public Sprite ToolSprite;
        public Sprite FoodSprite;
        public Sprite TreeSprite;
        public Sprite BreakableSprite;
        /// <summary>
        /// SetupMajor sets this when an editable creature has exactly one block, and
        /// OnboardingHelper reads it to decide on the creation praise. It starts as true.
        /// </summary>
        public bool PlacedBlock = true;
        /// <summary>
        /// The world object this label follows. UpdateSelf projects it, and the detailed paths look
        /// up its trigger child.
        /// </summary>
        public GameObject TrackObject;
        public GameObject tutorialHelper;
        #endregion
        #region Private Variables
        private Vector2 imageStartSize;
        /// <summary>
        /// SetDistance resets this at its start and SetupMajor sets it again, so it tells whether
        /// the latest call took the detailed path.
        /// </summary>
        public bool ShowingDetails;
        #endregion
        /// <summary>
        /// OnboardingHelper creates one shared display for each value, so adding a value adds a
        /// display.
        /// </summary>
        public enum TrackingType
        {
            CREATURE,
            EGG,
            TOOL,
            FOOD,
            BREAKABLE,
            TREE,
            HEART,
            BED,
            WORKBENCH,
            FURNICE,
            FIRE,
            CHEMSET,
        }

        #region Private Functions
        void Awake()
        {
            // Captured before any scaling, as the base size the bump animation scales from.
            imageStartSize = ((RectTransform)image.transform).GetSize();
        }

        /// <summary>
        /// Resets the label to its icon-only form: enables the image, picks the sprite for the type
        /// and blanks the text. HEART reuses the creature sprite, and WORKBENCH, FURNICE and BED
        /// reuse the tool sprite. FIRE and CHEMSET match no case, so they keep whatever image and
        /// text they already had.
        /// </summary>
        public void SetupMinor()
        {
            switch (type)
            {
                case (TrackingType.CREATURE):
                    image.enabled = true;
                    UIText.text = string.Empty;
                    image.sprite = CreatureSprite;
                    break;
                case (TrackingType.HEART):
                    image.enabled = true;
                    UIText.text = string.Empty;
                    image.sprite = CreatureSprite;
                    break;
                case (TrackingType.EGG):
                    UIText.text = string.Empty;
                    image.enabled = true;
                    image.sprite = EggSprite;
                    break;
                case (TrackingType.TOOL):
                    image.enabled = true;
                    image.sprite = ToolSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.FOOD):
                    image.enabled = true;
                    image.sprite = FoodSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.TREE):
                    image.enabled = true;
                    image.sprite = TreeSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.BREAKABLE):
                    image.enabled = true;
                    image.sprite = BreakableSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.WORKBENCH):
                    image.enabled = true;
                    image.sprite = ToolSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.FURNICE):
                    image.enabled = true;
                    image.sprite = ToolSprite;
                    UIText.text = string.Empty;
                    break;
                case (TrackingType.BED):
                    image.enabled = true;
                    image.sprite = ToolSprite;
                    UIText.text = string.Empty;
                    break;
            }
        }

        private void BumpImage()
        {
        }

        /// <summary>
        /// Scales the icon to start size × (1 + bumpTime), with bumpTime falling by 0.025 on each
        /// physics step. The first step gives 1.975×, after 20 steps it is 1.5×, and after about 40
        /// steps it is back to roughly 1×.
        /// </summary>
        private IEnumerator BumpImage_CR()
        {
            bumpTime = 1.0f;
            var t = (RectTransform)image.transform;
            Vector2 sSize = imageStartSize;
            while (bumpTime > 0.0f)
            {
                bumpTime -= 0.025f;
                t.SetSize(sSize * (1.0f + bumpTime));
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// With a track object, an existing trigger anywhere among its children is reused, unlike
        /// OnboardingHelper.CreateTrigger, which requires a direct child. Otherwise a helper is
        /// instantiated at the object's origin. That trigger is then pointed at this display. The
        /// label always ends inactive, and OnboardingHelper activates only the closest one.
        /// </summary>
        public void Setup(TrackingType type, GameObject trackObject = null)
        {
            this.type = type;
            SetupMinor();

            var t = (RectTransform)transform;
            // Keeps the world position by default. UpdateSelf later sets the screen position
            // anyway.
            t.SetParent(App.UI.InGameHUD.transform);

            if (trackObject != null)
            {
                if (trackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true) == null)
                {
                    tutorialHelper = Instantiate(App.Onboarding.tutorialHelper);
                    tutorialHelper.transform.parent = trackObject.transform;
                    tutorialHelper.transform.localPosition = Vector3.zero;
                }
                else
                {
                    tutorialHelper = trackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).gameObject;
                }
                var trigger = tutorialHelper.GetComponent<OnboardingHelperTutorialTrigger>();
                trigger.display = this;
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Requires that Setup was given a track object, since tutorialHelper is assigned only
        /// there. Destroying the helper also removes its collider from later overlap queries.
        /// </summary>
        public void RemoveTracker()
        {
            App.Onboarding.RemoveTrigger((tutorialHelper.GetComponent<OnboardingHelperTutorialTrigger>()));
            Destroy(tutorialHelper);
        }

        void Start()
        {

        }

        /// <summary>
        /// Alpha is 1.5 − dist / 20. For example, dist 10 gives 1.0, dist 20 gives 0.5 and dist 30
        /// gives 0. The visible path then forces full alpha and computes optional1 and optional2
        /// for SetupMajor.
        /// </summary>
        public void SetDistance(float dist, bool visible = false)
        {
            if (cgroup.IsNullOrDestroyed())
            {
                return;
            }

            ShowingDetails = false;

            float threshold = 10.0f;
            cgroup.alpha = 1 - (dist / (threshold * 2)) + 0.5f;
            if (visible)
            {
                cgroup.alpha = 1.0f;
                float optional1 = 0;
                float optional2 = 0;

                if (type == TrackingType.EGG)
                {
                    // SetupMajor shows the first-hit egg text only when this ratio is exactly 1.
                    optional1 = TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).eggRef.GetHealthRatio();
                }

                if (type == TrackingType.CREATURE)
                {
                    // For an editable creature, optional1 is 0 in heart mode and the block count
                    // otherwise. SetupMajor maps 0, 1 and 2 to the creation steps and anything
                    // else to the hover hint.
                    if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).creatureControllerRef.AllowEdit)
                    {
                        if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).creatureControllerRef.Creature.HeartMode())
                        {
                            optional1 = 0.0f; //heart
                        }
                        else
                        {
                            optional1 = TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).creatureControllerRef.Creature.blocks.Count;
                        }
                    }
                    else
                    {
                        // Trust is FriendIndex divided by the petting threshold plus 0.05. If
                        // FriendIndex equals a threshold T, the result is T / (T + 0.05), just
                        // under 1, which falls in the "Almost there" band. Only a FriendIndex
                        // above T + 0.05 goes past 1 and reaches the friend texts.
                        float friendIndex = TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).creatureControllerRef.empathicIntelligence.FriendIndex(App.LocalPlayer);
                        // Mood code for SetupMajor: 1 means angry at the player, 3 scared of the
                        // player, 2 the player's hostile entity is this creature, 4 sad, and 0
                        // none of these. The first matching check wins.
                        float moodCode = 0;
                        // These lookups omit includeInactive, so unlike the ones above they only
                        // find an active trigger.
                        if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.ai.CurrentEmotion == jalbevik.creatures.ai.CreatureAI.EmotionalState.Angry && TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.ai.ThreatEntity == App.LocalPlayer)
                        {
                            moodCode = 1;
                        }
                        else if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.ai.CurrentEmotion == jalbevik.creatures.ai.CreatureAI.EmotionalState.Scared && TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.ai.ThreatEntity == App.LocalPlayer)
                        {
                            moodCode = 3;
                        }
                        else if (App.LocalPlayer.HostileEntity == TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef)
                        {
                            moodCode = 2;
                        }
                        else if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.ai.CurrentEmotion == jalbevik.creatures.ai.CreatureAI.EmotionalState.Sad)
                        {
                            moodCode = 4;
                        }

                        optional1 = friendIndex / (jalbevik.creatures.entity.empathicintelligence.EmpathicIntelligence.HostileToFriendPettingIndex + 0.05f);
                        optional2 = moodCode;
                    }



                }

                if (type == TrackingType.TREE)
                {
                    // Looks for a Creature component on the tracked object itself. optional1
                    // becomes 1 only when that creature's trigger reports
                    // TutorialHelperHasBrokenLifeblocks, and SetupMajor shows the introductory
                    // tree text for 1.
                    if (TrackObject.GetComponent<lifeblock.Creature>() != null && TrackObject.GetComponent<lifeblock.Creature>().tutorialTrigger != null &&
                        TrackObject.GetComponent<lifeblock.Creature>().tutorialTrigger.creatureRef.TutorialHelperHasBrokenLifeblocks)
                    {
                        optional1 = 1.0f;
                    }
                    else
                    {
                        optional1 = 0.0f;
                    }
                }

                // SetupMinor first restores the icon and blanks the text, then SetupMajor writes
                // this frame's text.
                SetupMinor();
                SetupMajor(dist, optional1, optional2, threshold);

            }
            else
            {
                // Only the icon is hidden here. The next visible call re-enables it through
                // SetupMinor.
                image.enabled = false;
            }
        }

        public void UpdateSelf(Camera mainCam)
        {
            // Places the label half a unit above the tracked object's pivot, converted to screen
            // pixel coordinates.
            transform.position = mainCam.WorldToScreenPoint(TrackObject.transform.position + (Vector3.up * 0.5f));
        }

        /// <summary>
        /// Chooses the text by type. For a creature that is not editable, a nonzero mood code in
        /// optional2 beats the trust value in optional1. Trust bands are exactly 0, below 0.2,
        /// below 0.7, up to and including 1, and above 1 for the friend texts. For example, 0.5
        /// gives "Stay in sight".
        /// </summary>
        public void SetupMajor(float dist, float optional1 = 0, float optional2 = 0, float threshold = 0)
        {
            ShowingDetails = true;
            switch (type)
            {
                case (TrackingType.CREATURE):
                    if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.AllowEdit)
                    {
                        // Marks the controller so that, once it becomes friendly, the
                        // created-friend text is chosen instead of the tamed-friend one.
                        TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.WasEditedInTutorial = true;
                        // The block count selects the step. For example, 1 block asks for more and
                        // sets PlacedBlock, 2 asks the player to step out, and 5 falls through to
                        // the hover hint.
                        if (optional1 == 0)
                        {
                            UIText.text = "CREATE YOUR CREATURE!\n\n<color=#DDDDFF>Place a body lifeblock on the glowing heart.</color>";
                        }
                        else if (optional1 == 1)
                        {
                            UIText.text = "CREATE YOUR CREATURE!\n\n<color=#DDDDFF>Keep adding lifeblocks.\n\nPress E to rotate.</color>";
                            PlacedBlock = true;
                        }
                        else if (optional1 == 2)
                        {
                            UIText.text = "CREATE YOUR CREATURE!\n\n<color=#DDDDFF>Once you're happy with your creature, step out of the orb.</color>";
                        }
                        else
                        {
                            UIText.text = "CREATE YOUR CREATURE!\n\n<color=#DDDDFF>You can hover inside the orb, press SPACE to go up, SHIFT to go down.</color>";
                        }

                    }
                    else if (optional2 == 1)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is angry! Run!</color>";
                    }
                    else if (optional2 == 2)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is trying to eat you! Feed it or run!</color>";
                    }
                    else if (optional2 == 3)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is scared of you!</color>";
                    }
                    else if (optional2 == 4)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is sad. Try feeding it to cheer it up.</color>";
                    }
                    else if (optional1 == 0)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>Try feeding this creature some food.</color>";
                    }
                    else if (optional1 < 0.2f)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature doesn't trust you yet, but it's interested. Keep feeding!</color>";
                    }
                    else if (optional1 < 0.7f)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>Stay in sight of this creature, Keep feeding it!</color>";
                    }
                    else if (optional1 <= 1f)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>Almost there!</color>";
                    }
                    else if (TrackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>().creatureControllerRef.WasEditedInTutorial)
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is your friend because you've created it.</color>";
                        // Reached on every frame this text is shown. CreationDone's guard limits
                        // it to one delayed completion.
                        App.Onboarding.CreationDone();
                    }
                    else
                    {
                        UIText.text = "CREATURE\n\n<color=#DDDDFF>This creature is your friend! You can pet it, control it with a Whistle or equip it with a Saddle.</color>";
                        // Likewise repeated every frame, and FeedingDone's guard keeps it to one
                        // completion.
                        App.Onboarding.FeedingDone();
                    }
                    break;
                case (TrackingType.EGG):
                    if (optional1 == 1)
                    {
                        UIText.text = "EGG\n\n<color=#DDDDFF>Break this egg to collect Lifeblocks. Lifeblocks allow you to create your own creatures.</color>";
                    }
                    else
                    {
                        UIText.text = "EGG\n\n<color=#DDDDFF>Keep breaking!</color>";
                    }
                    break;
                case (TrackingType.TOOL):
                    UIText.text = "TOOL\n\n<color=#DDDDFF>Use to break eggs and other objects.</color>";
                    break;
                case (TrackingType.BED):
                    UIText.text = "BED\n\n<color=#DDDDFF>Press E after sundown to sleep through the night.</color>";
                    break;
                case (TrackingType.WORKBENCH):
                    UIText.text = "WORKBENCH\n\n<color=#DDDDFF>Press E to craft advanced items.</color>";
                    break;
                case (TrackingType.FURNICE):
                    UIText.text = "FURNACE\n\n<color=#DDDDFF>Press E to cook food and smelt materials.</color>";
                    break;
                case (TrackingType.FIRE):
                    UIText.text = "FIRE\n\n<color=#DDDDFF>Press E to cook food.</color>";
                    break;
                case (TrackingType.CHEMSET):
                    UIText.text = "N/A";
                    break;
                case (TrackingType.FOOD):
                    UIText.text = "FOOD\n\n<color=#DDDDFF>Press E to harvest. Feed creatures or eat to reduce hunger.</color>";
                    break;
                case (TrackingType.TREE):
                    if (optional1 == 1)
                    {
                        UIText.text = "TREE\n\n<color=#DDDDFF>Collect wood and other resources by slapping with hand or using tools/objects.</color>";
                    }
                    else
                    {
                        UIText.text = "TREE\n\n<color=#DDDDFF>Keep breaking! With resources you'll be able to craft structures and tools.</color>";
                    }
                    break;
                case (TrackingType.BREAKABLE):
                    UIText.text = "STONE AND ORE\n\n<color=#DDDDFF>Break for stone and ore resources</color>";
                    break;
            }

            // lastText starts as null rather than empty, so the first call also counts as a
            // change.
            if (UIText.text != lastText && lastText != string.Empty)
            {
                BumpImage();
            }

            lastText = UIText.text;

        }
        #endregion
    }
}
