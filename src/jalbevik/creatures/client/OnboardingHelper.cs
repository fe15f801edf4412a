/*
 * Drives the tutorial overlay every frame. After a start-up delay that shows only the movement
 * controls, it gathers trigger components in a sphere ahead of the camera and keeps the one
 * nearest the player. Only that trigger's display label is shown. There is one display per
 * tracking type, built in Awake and shared by all triggers of that type, so CreateTrigger only
 * attaches or reuses a trigger child and binds it to the matching display. Gameplay code reports
 * finished steps through the Done methods, which set flags or queue a timed praise message.
 * GetHotbarInfo records the equipped item so LateUpdate can choose the seed or whistle hints and
 * the edit-mode bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace jalbevik.creatures.client
{
    public class OnboardingHelper : MonoBehaviour
    {
        #region Editor Variables

        /// <summary>
        /// Set while the nearest trigger is an editable creature in edit mode. It is cleared on the
        /// first frame a non-edit nearest trigger is found, which is when the creation praise may
        /// fire.
        /// </summary>
        private bool wasEditing;
        /// <summary>
        /// Set when the editable creature's display reports PlacedBlock. It is used together with
        /// wasEditing to call NewCreatureDone once after the player leaves edit mode.
        /// </summary>
        private bool creatureWasCreated = false;
        /// <summary>
        /// Set by GetHotbarInfo from the equipped item's name. In LateUpdate, seedMode takes
        /// precedence over whistleMode when choosing the message.
        /// </summary>
        private bool whistleMode;
        private bool seedMode;
        /// <summary>
        /// Seconds left in the start-up phase, during which only the controls text is shown.
        /// LateUpdate counts it down by frame time.
        /// </summary>
        private float startTimer;
        [SerializeField] private List<OnboardingHelperDisplay> displays;
        /// <summary>
        /// One display per TrackingType value, filled in BuildDisplayDictionary. All triggers of a
        /// type point at the same instance, so at most one label per type can exist.
        /// </summary>
        private Dictionary<OnboardingHelperDisplay.TrackingType, OnboardingHelperDisplay> displayDict;

        /// <summary>
        /// Triggers found in the current frame. LateUpdate clears and rebuilds it from the overlap
        /// query, so entries never survive from one frame to the next.
        /// </summary>
        [SerializeField] private List<OnboardingHelperTutorialTrigger> triggers;

        /// <summary>
        /// Replaced in Awake by the prefab loaded from Resources, which is instantiated once per
        /// tracking type.
        /// </summary>
        public GameObject display;
        public GameObject hotbarDisplay;
        /// <summary>
        /// Prefab that carries the trigger component. Both CreateTrigger and
        /// OnboardingHelperDisplay.Setup instantiate it through App.Onboarding.
        /// </summary>
        public GameObject tutorialHelper;
        public OnboardingHelperHotbarDisplay hotbarInfo;

        #endregion

        #region Private Variables

        /// <summary>
        /// Shown during the start-up phase and on any frame where no trigger qualifies as nearest.
        /// </summary>
        [SerializeField] private string basicText = "Use W,A,S and D\nKeys to move.\n\nMouse to look around.\n\nI to open inventory";
        private string whistleText = "Left Click once to summon.\n\nLeft click twice to move to a location.\n\nRight click once to attack/cut down.";
        private string seedText = "You must till the ground before planting seeds. Strike ground with any tool to till.";

        private bool pickupDone;
        private bool creationDone;
        private bool treeDone;
        private bool toolDone;
        private bool lifeblockDone;
        private bool breakableDone;

        public bool feedingDone;
        private bool requestFeedingDone;

        private bool requestCreationDone;

        public bool eggDone;

        private bool newCreatureDone;
        private bool foodDone;
        /// <summary>
        /// Overwritten in Awake, so any inspector value is replaced.
        /// </summary>
        public Vector3 StartPosition;

        public bool Instafruit;
        #endregion

        #region Lifeblock Manager stuff

        /// <summary>
        /// When false, or when tutorial mode is off, LateUpdate empties the trigger list and hides
        /// every display on each frame.
        /// </summary>
        public bool Running = true;
        private Sprite spriteControls;
        private Sprite spriteWhistle;
        private OnboardingSpriteHolder spriteHolder;
        /// <summary>
        /// The Done methods set this praise text together with a five-second specialTime.
        /// LateUpdate counts the time down and shows the text while it is above zero.
        /// </summary>
        private string specialText = "";
        private float specialTime;
        /// <summary>
        /// Logic type and icon of the item last passed to GetHotbarInfo. In edit mode, LateUpdate
        /// uses them to show ADD and REMOVE bindings for LifeBlock items.
        /// </summary>
        private items.ItemLogicType lastSelectedItemLogic;
        private Sprite itemSprite;
        private bool displayingBasic;

        #endregion

        #region Private Functions

        private void Awake()
        {
            StartPosition = new Vector3(-600.0f, 0.0f, 640.0f);
            startTimer = 8.0f;
            // The display prefab must be loaded before BuildDisplayDictionary runs, because every
            // dictionary entry is an instance of it.
            display = (GameObject)Resources.Load("ContextualDisplay");
            BuildDisplayDictionary();

            var sprites = (GameObject)Resources.Load("OnboardingSpriteHolder");
            spriteHolder = sprites.GetComponent<OnboardingSpriteHolder>();

            tutorialHelper = (GameObject)Resources.Load("TutorialHelper");

            // Replaces any serialized list.
            triggers = new List<OnboardingHelperTutorialTrigger>();

            // Starts the item panel with no icon and blank instruction texts, so only the
            // mouse-button sprites show.
            OnboardingHelperItemDisplay.instance.SetBinding(null, spriteHolder.LBM, spriteHolder.RBM, String.Empty, String.Empty, String.Empty, String.Empty);
        }

        /// <summary>
        /// Creates exactly one display per enum value. Setup is called without a track object, so
        /// it only sets the type, the icon and the HUD parent, and leaves the display inactive.
        /// </summary>
        private void BuildDisplayDictionary()
        {
            displayDict = new Dictionary<OnboardingHelperDisplay.TrackingType, OnboardingHelperDisplay>();

            foreach (OnboardingHelperDisplay.TrackingType t in Enum.GetValues(typeof(OnboardingHelperDisplay.TrackingType)))
            {
                var d = Instantiate(display).GetComponent<OnboardingHelperDisplay>();
                d.Setup(t);
                displayDict.Add(t, d);
            }
        }

        /// <summary>
        /// The display is activated here, but later in the same frame LateUpdate deactivates every
        /// display and re-enables only the closest one.
        /// </summary>
        public void AddTrigger(OnboardingHelperTutorialTrigger trigger)
        {
            triggers.Add(trigger);
            trigger.display.gameObject.SetActive(true);
        }

        /// <summary>
        /// A trigger is reused only when it is a direct child of trackObject. One found deeper in
        /// the hierarchy does not count, and a new helper is instantiated instead. In both cases
        /// the trigger is bound to the shared display for the type and re-enabled, so LateUpdate
        /// picks it up again.
        /// </summary>
        public GameObject CreateTrigger(GameObject trackObject, OnboardingHelperDisplay.TrackingType type)
        {
            GameObject helper;
            if ((trackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true) == null) || (trackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).transform.parent != trackObject.transform))
            {
                helper = Instantiate(App.Onboarding.tutorialHelper);
                // Assigning the parent keeps the world position, so the local position is zeroed
                // afterwards to place the helper at the tracked object's pivot.
                helper.transform.parent = trackObject.transform;
                helper.transform.localPosition = Vector3.zero;
            }
            else
            {
                helper = trackObject.GetComponentInChildren<OnboardingHelperTutorialTrigger>(true).gameObject;
            }
            helper.GetComponent<OnboardingHelperTutorialTrigger>().display = displayDict[type];
            helper.GetComponent<OnboardingHelperTutorialTrigger>().disabled = false;

            return helper;
        }

        /// <summary>
        /// CREATURE displays read the controller stored here for edit state, trust and mood. A
        /// creature trigger needs this overload rather than the plain one.
        /// </summary>
        public void CreateTrigger(GameObject trackObject, OnboardingHelperDisplay.TrackingType type, entity.CreatureController cc)
        {
            GameObject helper = CreateTrigger(trackObject, type);
            helper.GetComponent<OnboardingHelperTutorialTrigger>().creatureControllerRef = cc;
        }

        public GameObject CreateTrigger(GameObject trackObject, OnboardingHelperDisplay.TrackingType type, lifeblock.Creature c)
        {
            GameObject helper = CreateTrigger(trackObject, type);
            helper.GetComponent<OnboardingHelperTutorialTrigger>().creatureRef = c;
            return helper;
        }

        /// <summary>
        /// EGG displays read the health ratio from the egg stored here.
        /// </summary>
        public void CreateTrigger(GameObject trackObject, OnboardingHelperDisplay.TrackingType type, entity.EggEntity egg)
        {
            GameObject helper = CreateTrigger(trackObject, type);
            helper.GetComponent<OnboardingHelperTutorialTrigger>().eggRef = egg;
        }

        /// <summary>
        /// Removes the trigger only from the current frame's list. It is found again by the next
        /// overlap query unless it is disabled or destroyed.
        /// </summary>
        public void RemoveTrigger(OnboardingHelperTutorialTrigger trigger)
        {
            triggers.Remove(trigger);
        }

        public void ToolDone()
        {
            toolDone = true;
        }

        public void PickupDone()
        {
            pickupDone = true;
        }

        /// <summary>
        /// SetupMajor calls this on every frame the created-friend text is shown. The
        /// requestCreationDone guard makes sure only one coroutine starts, and creationDone becomes
        /// true five seconds later.
        /// </summary>
        public void CreationDone()
        {
            if (!requestCreationDone)
            {
                requestCreationDone = true;
                StartCoroutine(CreationDoneDelayed());
            }
        }

        private IEnumerator CreationDoneDelayed()
        {
            yield return new WaitForSeconds(5.0f);
            creationDone = true;
        }

        /// <summary>
        /// A later Done call overwrites this text and restarts the five-second timer.
        /// </summary>
        public void TreeDone()
        {
            specialText = "GOOD JOB!\n\n<color=#DDDDFF>Pick up those Resources citizen! With them you can creature tools and structures!</color>";
            specialTime = 5.0f;
            treeDone = true;
        }

        /// <summary>
        /// Same guard as CreationDone, because SetupMajor calls this on every frame the friend text
        /// is shown.
        /// </summary>
        public void FeedingDone()
        {
            if (!requestFeedingDone)
            {
                requestFeedingDone = true;
                StartCoroutine(FeedingDoneDelayed());
            }
        }

        private IEnumerator FeedingDoneDelayed()
        {
            yield return new WaitForSeconds(5.0f);
            feedingDone = true;
        }

        public void EggDone()
        {
            specialText = "GOOD JOB!\n\n<color=#DDDDFF>Grab those LifeBlocks! With them you can create your own creature!</color>";
            specialTime = 5.0f;
            eggDone = true;
        }

        public void FoodDone()
        {
            foodDone = true;
        }

        /// <summary>
        /// LateUpdate calls this once after the player leaves edit mode, if a block was placed
        /// while editing.
        /// </summary>
        public void NewCreatureDone()
        {
            specialText = "GOOD JOB!\n\n<color=#DDDDFF>Your creature is now ALIVE!</color>";
            specialTime = 5.0f;
        }

        /// <summary>
        /// The step is recorded only while tutorial mode is on.
        /// </summary>
        public void PickupLifeblock()
        {
            if ((!newCreatureDone) && App.Settings.TutorialMode)
            {
                lifeblockDone = true;
            }
        }

        public void PickupItem()
        {
            if (!pickupDone && App.Settings.TutorialMode)
            {
            }
        }

        /// <summary>
        /// The wording depends on the gameplay mode: Adventure points to crafting in the inventory,
        /// and every other mode points to the toolbox.
        /// </summary>
        public void SetRegularInventory()
        {
            if (App.GameplayMode == App.GameplayType.Adventure)
            {
                OnboardingHelperInventoryDisplay.instance.SetBinding(spriteHolder.Crafting, "You can craft basic items from your inventory menu.\nHold shift while selecting an item to create a stack.");
            }
            else
            {
                OnboardingHelperInventoryDisplay.instance.SetBinding(spriteHolder.Crafting, "Use the toolbox to access items.\nHold shift while selecting an item to select a stack.");
            }
        }

        public void SetWorkbenchInventory()
        {
            OnboardingHelperInventoryDisplay.instance.SetBinding(spriteHolder.Workbench, "This workbench allows you to create advanced items and tools.\nHold shift while selecting an item to create a stack.");
        }

        public void SetFurnaceInventory()
        {
            OnboardingHelperInventoryDisplay.instance.SetBinding(spriteHolder.Furnace, "This furnace allows you to cook food and smelt materials.\nHold shift while selecting an item to create a stack.");
        }

        /// <summary>
        /// Returns without recording anything when there is no local player. The instruction texts
        /// are read from the currently equipped item's logic, not from i, so they describe whatever
        /// is equipped when the call is made.
        /// </summary>
        public void GetHotbarInfo(items.ItemDefinition i)
        {
            if (App.LocalPlayer == null)
            {
                return;
            }
            itemSprite = i.iconImage;
            lastSelectedItemLogic = i.logicType;
            // The item, seed and whistle modes are refreshed only while the item display instance
            // exists; the sprite and logic type above are recorded regardless.
            if (OnboardingHelperItemDisplay.instance != null)
            {
                OnboardingHelperItemDisplay.instance.SetBinding(i.iconImage, spriteHolder.LBM, spriteHolder.RBM, String.Empty, String.Empty, App.LocalPlayer.inventory.EquippedItem.ItemLogic.GetInstructionalText_Interact1,
                    App.LocalPlayer.inventory.EquippedItem.ItemLogic.GetInstructionalText_Interact2);
                // The whistle check needs an exact match ignoring case, while seed mode needs only
                // a substring. For example, "Seed", "seeds" and "Wheat Seed" all turn seed mode
                // on.
                if (i.itemName.ToLower() == "whistle")
                {
                    whistleMode = true;
                }
                else
                {
                    whistleMode = false;
                }
                if (i.itemName.ToLower().Contains("seed"))
                {
                    seedMode = true;
                }
                else
                {
                    seedMode = false;
                }


            }
        }

        /// <summary>
        /// Step order matters. Gather triggers, pick the closest, apply removals, hide everything
        /// except the closest, then choose the world message and the item bindings.
        /// </summary>
        private void LateUpdate()
        {
            // Clearing and hiding on every frame keeps the labels off screen for as long as the
            // tutorial is stopped, and resuming starts from an empty list.
            if (!Running || !App.Settings.TutorialMode)
            {
                triggers.Clear();
                foreach (OnboardingHelperDisplay d in displayDict.Values)
                {
                    d.gameObject.SetActive(false);
                }
                return;
            }

            if (App.LocalPlayer == null)
            {
                return;
            }

            // No triggers are gathered during start-up. For example, at 60 frames per second the
            // 8-second timer lasts about 480 frames.
            if (startTimer > 0.0f)
            {
                OnboardingHelperWorldDisplay.instance.SetBinding(spriteHolder.Controls, basicText);
                startTimer -= Time.deltaTime;
                return;
            }

            triggers.Clear();

            var mask = LayerMaskExtensions.Create(App.Layers.TutorialTrigger, App.Layers.NonblockMove);

            Camera mainCam = Camera.main;
            // The sphere has radius 15 and its centre is 15 units along the camera's forward
            // direction. Its surface passes through the camera, so it covers up to 30 units ahead.
            Collider[] cs = Physics.OverlapSphere(mainCam.transform.position + (mainCam.transform.forward * 15), 15, mask);
            foreach (Collider c in cs)
            {
                // Disabled triggers are skipped until CreateTrigger re-enables them.
                if (c.GetComponent<OnboardingHelperTutorialTrigger>() != null && !c.GetComponent<OnboardingHelperTutorialTrigger>().disabled)
                {
                    AddTrigger(c.GetComponent<OnboardingHelperTutorialTrigger>());
                }
            }

            List<OnboardingHelperTutorialTrigger> remove = new List<OnboardingHelperTutorialTrigger>();

            // Any real distance is below this starting value, so the first qualifying trigger
            // always becomes closest.
            float bestDist = 9999999.0f;
            OnboardingHelperDisplay closest = null;

            foreach (OnboardingHelperTutorialTrigger trigger in triggers)
            {
                if (trigger.IsNullOrDestroyed() || trigger.display.IsNullOrDestroyed())
                {
                    remove.Add(trigger);
                    continue;
                }
                // Repeats the sphere test against the trigger's transform instead of its collider.
                // A collider that reaches into the sphere while its pivot sits, say, 16 units from
                // the centre is dropped at the range check below.
                Vector3 pos = (mainCam.transform.position + (mainCam.transform.forward * 15)) - trigger.transform.position;
                var playerPositionRef = App.LocalPlayer;
                // With no player the whole frame ends here, before removals, display hiding or
                // message updates run.
                if (playerPositionRef.IsNullOrDestroyed())
                    return;

                // Candidates are ranked by distance from the player, not from the sphere centre.
                Vector3 dist = trigger.transform.position - playerPositionRef.transform.position;
                // The tracked object defaults to the trigger's parent, which is the object
                // CreateTrigger attached it to.
                if (trigger.display.TrackObject == null)
                    trigger.display.TrackObject = trigger.transform.parent.gameObject;
                if (pos.magnitude < 15.0f)
                {
                    // Outside edit mode every trigger in range competes. In edit mode, only
                    // creature triggers whose controller allows editing can become closest.
                    if (!App.LocalPlayer.editMode)
                    {
                        if (bestDist > dist.magnitude)
                        {
                            bestDist = dist.magnitude;

                            var d = trigger.display;
                            closest = d;
                            closest.TrackObject = trigger.transform.parent.gameObject;

                            // Leaving edit mode is detected here. The first non-edit frame with a
                            // winning trigger clears wasEditing and, if a block had been placed,
                            // fires the creation praise once.
                            if (wasEditing)
                            {
                                wasEditing = false;
                                if (creatureWasCreated)
                                {
                                    creatureWasCreated = false;
                                    NewCreatureDone();
                                }
                            }
                        }
                    }
                    else if (bestDist > dist.magnitude)
                    {
                        if (trigger.creatureControllerRef != null && trigger.creatureControllerRef.AllowEdit)
                        {
                            bestDist = dist.magnitude;

                            var d = trigger.display;
                            closest = d;
                            closest.TrackObject = trigger.transform.parent.gameObject;
                            wasEditing = true;

                            // SetupMajor on the display sets PlacedBlock.
                            if (trigger.display.PlacedBlock)
                            {
                                creatureWasCreated = true;
                            }
                        }
                    }

                    // Every trigger in range gets a distance-based alpha and a screen position,
                    // though only the closest display stays active. Triggers of the same type
                    // share one display, so the last one processed leaves its values on it.
                    trigger.display.SetDistance(dist.magnitude);
                    trigger.display.UpdateSelf(mainCam);
                }
                else
                {
                    remove.Add(trigger);
                }
            }


            if (closest != null)
            {
                // Passing true gives the closest label full alpha and its detailed, type-specific
                // text.
                closest.SetDistance(bestDist, true);
                closest.UpdateSelf(mainCam);
                if (!closest.ShowingDetails)
                {
                    if (!displayingBasic && bestDist > 5f)
                    {
                    }                    
                }
            }
            else
            {
                OnboardingHelperWorldDisplay.instance.SetBinding(spriteHolder.Controls, basicText);
            }

            // Removal happens after the loop because changing a list while enumerating it with
            // foreach throws.
            foreach (OnboardingHelperTutorialTrigger t in remove)
            {
                RemoveTrigger(t);
            }

            // Every display is hidden and only the closest is re-enabled, so at most one label is
            // on screen.
            foreach (OnboardingHelperDisplay d in displayDict.Values)
            {
                d.gameObject.SetActive(false);
            }

            if (closest != null)
            {
                closest.gameObject.SetActive(true);
            }

            // Message priority is praise, then seed, then whistle, then the closest label's text.
            // When none of these applies, the world display keeps its previous binding.
            if (specialTime > 0)
            {
                specialTime -= Time.deltaTime;
                OnboardingHelperWorldDisplay.instance.SetTextBinding(spriteHolder.ThumbsUp, specialText);
            }
            else if (seedMode)
            {
                OnboardingHelperWorldDisplay.instance.SetBinding(spriteHolder.Whistle, seedText);
            }
            else if (whistleMode)
            {
                OnboardingHelperWorldDisplay.instance.SetBinding(spriteHolder.Whistle, whistleText);
            }
            else
            {
                if (closest != null)
                {
                    OnboardingHelperWorldDisplay.instance.SetBinding(closest.image.sprite, closest.UIText.text);
                }
            }                

            // In edit mode with a LifeBlock item last selected, this overrides the item panel on
            // every frame with ADD and REMOVE on the mouse buttons.
            if (App.LocalPlayer.editMode)
            {
                if (lastSelectedItemLogic == items.ItemLogicType.LifeBlock)
                {
                    OnboardingHelperItemDisplay.instance.SetBinding(itemSprite, spriteHolder.LBM, spriteHolder.RBM, string.Empty, string.Empty, "ADD", "REMOVE");
                }
            }
        }

        /// <summary>
        /// Returns false for every type, whether or not it is listed.
        /// </summary>
        private bool CheckDone(OnboardingHelperDisplay d)
        {
            switch (d.type)
            {
                case (OnboardingHelperDisplay.TrackingType.CREATURE): return false;
                case (OnboardingHelperDisplay.TrackingType.EGG): return false;
                case (OnboardingHelperDisplay.TrackingType.TOOL): return false;
                case (OnboardingHelperDisplay.TrackingType.TREE): return false;
                case (OnboardingHelperDisplay.TrackingType.FOOD): return false;
            }
            return false;
        }
        #endregion
    }
}
