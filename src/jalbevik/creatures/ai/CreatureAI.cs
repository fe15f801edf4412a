/*
 * Keeps one creature's emotional state and runs the behaviour tree that matches it. Tick is called
 * from outside. It scans sensed threats and friends, settles the calm moods from stress, energy,
 * health and recent happiness, then ticks only the tree for the current emotion. Damage, petting,
 * feeding, play, ball collisions, Scare and Anger record interactions in the empathic intelligence
 * and adjust the decaying damage and happiness totals; FightOrFlight turns these into a new
 * emotion that SetActiveState applies. Threats spread between creatures through interaction ids,
 * where a larger id marks a newer incident, and trusted entities can issue commands that the trees
 * read back through the command properties.
 */
using BehaviorDesigner.Runtime;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures.ai
{
    /// <summary>
    /// One instance per creature, on the same GameObject as its CreatureController and its
    /// BehaviorTree components.
    /// </summary>
    public class CreatureAI : MonoBehaviour
    {
        /// <summary>
        /// The numeric order matters: CurrentBehaviorIndex casts the emotion to int, so Neutral
        /// selects behaviors[0], Happy [1], Sad [2], Angry [3] and Scared [4].
        /// </summary>
        public enum EmotionalState
        {
            Neutral,
            Happy,
            Sad,
            Angry,
            Scared
        }

        /// <summary>
        /// Indexed by emotion. LoadBehaviorTrees places each tree at the slot equal to its Group,
        /// so every Group must be a distinct emotion index below the number of tree components. Two
        /// trees with the same Group overwrite each other.
        /// </summary>
        public BehaviorTree[] behaviors;
        /// <summary>
        /// The tree components in GetComponents order, kept only so LoadBehaviorTrees can sort them
        /// into behaviors.
        /// </summary>
        private BehaviorTree[] tempBehaviors;

        private CreatureController controller;

        /// <summary>
        /// Shared by every creature. It starts at 0, so the first id handed out is 1, and later ids
        /// are always larger.
        /// </summary>
        private static int UniqueInteractionId = 0;
        /// <summary>
        /// Id of the incident this creature is reacting to. At 0 no incident has been adopted, so
        /// any real id counts as newer in ObserveEnvironment and Anger.
        /// </summary>
        public int InteractionId = 0;
        /// <summary>
        /// Gates the per-tick scan in Tick and the bystander credit in AddAccompaniedInteraction.
        /// SetActiveState turns it on for every non-neutral state, and nothing in this class turns
        /// it off.
        /// </summary>
        public bool observeEnvironment = true;

        /// <summary>
        /// Replaced by the sensing result on every scan, not accumulated.
        /// </summary>
        public List<IEntity> Friends = new List<IEntity>();
        /// <summary>
        /// Tick treats values below 0.1 as calm. FightOrFlight and threat propagation usually set
        /// it between 0 and 1, and Tick does not decay it.
        /// </summary>
        public float StressLevel = 0.0f;
        public IEntity ThreatEntity;
        /// <summary>
        /// The last entity whose petting, feeding or play counted as a happy experience.
        /// </summary>
        public IEntity FriendEntity;

        private EmotionalState currentEmotion = EmotionalState.Neutral;
        /// <summary>
        /// Happiness added per happy experience. With the decay in Tick, two experiences in quick
        /// succession are needed to pass the threshold of 10 that means Happy.
        /// </summary>
        private float interactionExcitement = 10f;
        private float happinessLimit = 100f;

        /// <summary>
        /// Raw damage accumulated recently. Tick pulls it toward 0 at 30 per second, and
        /// FightOrFlight divides it by max health to get the damage index.
        /// </summary>
        public float damageTakenOverTime = 0.0f;
        /// <summary>
        /// Tick pulls it toward 0 at 15 per second. For example, two experiences in the same moment
        /// give 20, which stays above the Happy threshold of 10 for about 0.67 seconds.
        /// </summary>
        public float happinessOverTime = 0.0f;

        /// <summary>
        /// Stays -1 until the first feeding by a live sender, then holds that Time.time. The taming
        /// event measures its timeLength from it.
        /// </summary>
        public float firstPositivePlayerActionTime = -1f;

        /// <summary>
        /// Ensures the taming analytics event is sent at most once per creature instance.
        /// </summary>
        private bool tamed = false;

        /// <summary>
        /// Set together with Angry: true for high-threat fights and for anger spread from a player
        /// or egg, false for anger at low threats or at hostile petting.
        /// </summary>
        public bool FightToKill;

        /// <summary>
        /// Pre-increments the shared counter, so each call returns a value larger than any id
        /// returned before.
        /// </summary>
        public static int GetUniqueInteractionId()
        {
            return ++UniqueInteractionId;
        }

        public EmotionalState CurrentEmotion
        {
            get
            {
                return currentEmotion;
            }
        }

        /// <summary>
        /// Relies on the EmotionalState order to pick the matching slot in behaviors.
        /// </summary>
        public int CurrentBehaviorIndex
        {
            get
            {
                return (int)CurrentEmotion;
            }
        }

        public AICommand ActiveCommand
        {
            get
            {
                return activeCommand;
            }
        }

        public IEntity CommandingEntity
        {
            get
            {
                return commandingEntity;
            }
        }

        public IEntity CommandInteractionEntity
        {
            get
            {
                return commandInteractionEntity;
            }
        }

        public Vector3 CommandPosition
        {
            get
            {
                return commandPosition;
            }
        }

        /// <summary>
        /// Grows by one with every accepted command, so a reader can notice a new command even when
        /// the type and target repeat.
        /// </summary>
        public int CommandId
        {
            get
            {
                return commandId;
            }
        }


        public enum AICommand
        {
            None,
            Follow,
            GotoPosition,
            InteractWithEntity
        }

        /// <summary>
        /// Command state stays in place until the next accepted command replaces it. Nothing here
        /// resets it to None.
        /// </summary>
        private AICommand activeCommand = AICommand.None;
        private IEntity commandingEntity = null;
        private IEntity commandInteractionEntity;

        private Vector3 commandPosition;
        private int commandId = 0;

        /// <summary>
        /// Commands that target an entity, or that just get attention. The commanding entity is
        /// expected to carry a PlayerController, because its analytics counter is read before the
        /// command is stored.
        /// </summary>
        public void SendCommand(AICommand command, IEntity commandingEntity, IEntity interactionEntity)
        {
            // A command that names this creature as its own interaction target is dropped.
            if (interactionEntity == controller)
                return;

            // Only entities at or above the accepted friend index can command the creature.
            float friendIndex = controller.empathicIntelligence.FriendIndex(commandingEntity);
            if (friendIndex < EmpathicIntelligence.AcceptedFriendIndex)
                return;

            // A new commander can take over only with Follow or None. GotoPosition and
            // InteractWithEntity are accepted only from the entity that already holds command.
            if (CommandingEntity != commandingEntity)
            {
                if (command == AICommand.GotoPosition || command == AICommand.InteractWithEntity)
                    return;
            }

            // Maps the command to its analytics label. Any command not listed stays "None".
            string commandTypeString = "None";
            if (command == AICommand.GotoPosition)
                commandTypeString = "Go To";
            else if (command == AICommand.InteractWithEntity)
                commandTypeString = "Interact";
            else if (command == AICommand.Follow)
                commandTypeString = "Attention";
            string eventName = "whistleCommandRecieved";
            Dictionary<string, object> paramDict = new Dictionary<string, object>
            {
                { "commandType", commandTypeString },
                { "actionCount", commandingEntity.gameObject.GetComponent<PlayerController>().playerAnalytics.whistleCommandReceivedCount },
                { "gameMode", App.GameplayTypeInt },
                { "gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime) },
                { "steamID", Analytics.steamID },
                { "worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z },
            };
            Analytics.Track(eventName, paramDict);

            // Only Follow and GotoPosition count as creature interactions for the player tracker.
            // This overload never receives a position, so a GotoPosition stored here has
            // Vector3.zero as its target.
            if (command == AICommand.Follow || command == AICommand.GotoPosition)
            {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.CreaturesInteracted, 1);
            }

            activeCommand = command;
            this.commandingEntity = commandingEntity;
            commandInteractionEntity = interactionEntity;
            // An entity command clears any earlier target position.
            commandPosition = Vector3.zero;
            commandId++;
        }

        /// <summary>
        /// Position commands. They pass the same trust and commander checks as the other overload,
        /// but send no analytics and skip the self-target check.
        /// </summary>
        public void SendCommand(AICommand command, IEntity commandingEntity, Vector3 commandPosition)
        {
            float friendIndex = controller.empathicIntelligence.FriendIndex(commandingEntity);
            if (friendIndex < EmpathicIntelligence.AcceptedFriendIndex)
                return;

            if (CommandingEntity != commandingEntity)
            {
                if (command == AICommand.GotoPosition || command == AICommand.InteractWithEntity)
                    return;
            }

            activeCommand = command;
            this.commandingEntity = commandingEntity;
            // A position command clears any earlier interaction target.
            commandInteractionEntity = null;
            this.commandPosition = commandPosition;
            commandId++;
        }

        /// <summary>
        /// Swaps the running tree and the animation for a new emotion. Only the owning instance
        /// changes state, and repeating the current state does nothing, so the yells below are not
        /// replayed.
        /// </summary>
        public void SetActiveState(EmotionalState newState)
        {
            if (currentEmotion == newState || !controller.IsOwner)
            {
                return;
            }

            // The old tree has to be disabled before currentEmotion changes, because
            // CurrentBehaviorIndex is derived from it.
            if (BehaviorManager.instance.IsBehaviorEnabled(behaviors[CurrentBehaviorIndex]))
            {
                behaviors[CurrentBehaviorIndex].DisableBehavior();
            }

            currentEmotion = newState;

            if (!BehaviorManager.instance.IsBehaviorEnabled(behaviors[CurrentBehaviorIndex]))
            {
                behaviors[CurrentBehaviorIndex].EnableBehavior();
            }

            // Any emotional reaction resumes environment scanning.
            if (newState != EmotionalState.Neutral)
            {
                observeEnvironment = true;
            }

            // Angry and Scared also make a mouth call out a signal. Happy, Sad and Neutral only
            // change the animation.
            Creature.CreatureAnimationState animationState;
            switch (newState)
            {
                case EmotionalState.Angry:
                    animationState = Creature.CreatureAnimationState.ANGRY;
                    Yell(LifeBlock.CreatureSoundType.SignalAttack);
                    break;
                case EmotionalState.Scared:
                    animationState = Creature.CreatureAnimationState.FEARFUL;
                    Yell(LifeBlock.CreatureSoundType.SignalDanger);
                    break;
                case EmotionalState.Happy:
                    animationState = Creature.CreatureAnimationState.HAPPY;
                    break;
                case EmotionalState.Sad:
                    animationState = Creature.CreatureAnimationState.SAD;
                    break;
                default:
                    animationState = Creature.CreatureAnimationState.NEUTRAL;
                    break;
            }
            controller.SetCreatureEmotion(animationState);
        }

        private void Yell(LifeBlock.CreatureSoundType sound)
        {
            LifeBlock mouth = controller.Creature.GetRandomMouth();
            // GetRandomMouth can return nothing, for example when the creature has no mouth part;
            // the Unity object test skips the sound then.
            if (mouth)
            {
                mouth.PlaySound(sound, true, true);
                mouth.Chew(LifeBlock.CreatureSoundType.None);
            }
        }

        /// <summary>
        /// The trees are gathered here, but behaviors is filled by a coroutine over several physics
        /// steps.
        /// </summary>
        public void Awake()
        {
            controller = GetComponent<CreatureController>();
            tempBehaviors = GetComponents<BehaviorTree>();
            behaviors = new BehaviorTree[tempBehaviors.Length];
            // Unity runs the coroutine up to its first yield inside this call, so the first tree
            // is placed immediately and each further tree one fixed update later.
            StartCoroutine("LoadBehaviorTrees");
        }

        private System.Collections.IEnumerator LoadBehaviorTrees()
        {
            for (int i = 0; i < tempBehaviors.Length; i++)
            {
                // Each tree also receives this creature's controller as its "controller" variable.
                behaviors[tempBehaviors[i].Group] = tempBehaviors[i];
                behaviors[tempBehaviors[i].Group].SetVariableValue("controller", controller);
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Starts the tree in slot 0, the Neutral slot, which matches the initial currentEmotion.
        /// </summary>
        public void Start()
        {
            foreach (BehaviorTree tree in tempBehaviors)
            {
                if (tree.Group == 0)
                    tree.EnableBehavior();
            }
        }

        /// <summary>
        /// Called externally once per AI step. The scan may change emotion first, then the calm
        /// rules apply, then the current tree is ticked and the totals decay.
        /// </summary>
        public void Tick()
        {
            if (observeEnvironment)
            {
                ObserveEnvironment();
            }

            // Below 0.1 stress the creature counts as calm. It forgets its threat and picks Sad,
            // Happy or Neutral; above that the emotion chosen by threat handling stays.
            if (StressLevel < 0.1f)
            {
                ThreatEntity = null;
                // Low energy or low health, under a quarter of the maximum, wins over happiness
                // and also wipes the happiness total.
                if (controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Energy) < 0.25f ||
                    controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Health) < 0.25f)
                {
                    SetActiveState(EmotionalState.Sad);
                    happinessOverTime = 0f;
                }
                else
                {
                    // Happy needs happiness strictly above 10 and the creature not being player
                    // controlled. Between 0.1 and 10 the current state is kept.
                    if (happinessOverTime > 10f && controller.ActiveState != CreatureController.ControllerState.PlayerControlled)
                    {
                        // The first time this is reached counts as taming. timeLength runs from
                        // the first feeding; if no feeding was recorded the field is still -1, so
                        // the value is Time.time plus 1, rounded.
                        if (!tamed)
                        {
                            tamed = true;
                            string eventName = "creatureTamed";
                            // actionCount reports tamedCount before the post-increment raises it.
                            Dictionary<string, object> paramDict = new Dictionary<string, object>
                            {
                                { "timeLength", Mathf.RoundToInt(Time.time - firstPositivePlayerActionTime) },
                                { "actionCount", Analytics.tamedCount++ },
                                { "gameMode", App.GameplayTypeInt },
                                { "steamID", Analytics.steamID },
                                { "gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime) },
                                { "worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z }
                            };
                            Analytics.Track(eventName, paramDict);
                        }
                        SetActiveState(EmotionalState.Happy);
                    }
                    else
                    {
                        // Neutral is chosen only once happiness has almost fully decayed.
                        if (happinessOverTime < 0.1f)
                        {
                            SetActiveState(EmotionalState.Neutral);
                        }
                    }
                }
            }
            // Only the tree for the current emotion advances. The others stay disabled by
            // SetActiveState.
            BehaviorManager.instance.Tick(behaviors[CurrentBehaviorIndex]);
            // MoveTowards stops at 0, so neither total goes negative here. For example, damage 45
            // is gone after 1.5 seconds and happiness 15 after 1 second.
            damageTakenOverTime = Mathf.MoveTowards(damageTakenOverTime, 0f, Time.deltaTime * 30f);
            happinessOverTime = Mathf.MoveTowards(happinessOverTime, 0f, Time.deltaTime * 15f);
        }

        /// <summary>
        /// Reacts to the largest sensed threat, then lets nearby friends pass on newer incidents:
        /// creatures share fear or anger, and players and eggs share who is hostile to them.
        /// </summary>
        private void ObserveEnvironment()
        {
            IEntity largestThreat = controller.sensing.LargestThreat();
            // FightOrFlight runs only when the largest threat changes, so a threat that persists
            // is not re-evaluated every tick.
            if (!largestThreat.IsNullOrDestroyed() && largestThreat != ThreatEntity)
            {
                SetActiveState(FightOrFlight(largestThreat));
            }

            Friends = controller.sensing.NearestFriends();
            foreach (IEntity friend in Friends)
            {
                if (!friend.IsNullOrDestroyed())
                {
                    // An angry creature does not take over other creatures' reactions.
                    if (friend.EntityType == EntityType.Creature && currentEmotion != EmotionalState.Angry)
                    {
                        var creature = (CreatureController)friend;
                        // Only an incident newer than our own is adopted, which stops two friends
                        // from passing the same threat back and forth.
                        if (InteractionId < creature.ai.InteractionId)
                        {
                            if (creature.ai.ThreatEntity != ThreatEntity)
                            {
                                // The friend's stress is adopted only when it is higher than ours
                                // and its threat is not one of our own friends. The emotion is
                                // copied along with the threat, id and FightToKill.
                                float awarenessToThreat = AwarenessOfFriend(creature);
                                if (StressLevel < awarenessToThreat)
                                {
                                    // A creature that counts the friend's threat as a friend of
                                    // its own does not adopt it.
                                    if (controller.empathicIntelligence.FriendIndex(creature.ai.ThreatEntity) < EmpathicIntelligence.AcceptedFriendIndex)
                                    {
                                        StressLevel = awarenessToThreat;
                                        ThreatEntity = creature.ai.ThreatEntity;
                                        InteractionId = creature.ai.InteractionId;
                                        FightToKill = creature.ai.FightToKill;
                                        SetActiveState(creature.ai.CurrentEmotion);
                                    }
                                }
                            }
                        }
                    }

                    if (!friend.IsNullOrDestroyed())
                    {
                        // A player flagged as hostile by another creature recruits this creature
                        // into anger at full stress with FightToKill, provided the incident is
                        // newer and the hostile entity is sensed.
                        if (friend.EntityType == EntityType.Player)
                        {
                            var player = (PlayerController)friend;
                            if (InteractionId < player.HostileEntityInteractionId)
                            {
                                if (!player.HostileEntity.IsNullOrDestroyed())
                                {
                                    if (controller.sensing.ContainsEntity(player.HostileEntity))
                                    {
                                        if (ThreatEntity != player.HostileEntity)
                                        {
                                            ThreatEntity = player.HostileEntity;
                                            InteractionId = player.HostileEntityInteractionId;
                                            StressLevel = 1;
                                            FightToKill = true;
                                            SetActiveState(EmotionalState.Angry);
                                        }
                                    }
                                }
                            }
                        }
                        else if (friend.EntityType == EntityType.Egg)
                        {
                            // An egg's attacker is treated like a player's, except it is first
                            // checked against the creature's own friends.
                            var egg = (EggEntity)friend;
                            if (InteractionId < egg.HostileEntityInteractionId)
                            {
                                if (!egg.HostileEntity.IsNullOrDestroyed())
                                {
                                    if (controller.sensing.ContainsEntity(egg.HostileEntity))
                                    {
                                        if (ThreatEntity != egg.HostileEntity)
                                        {
                                            float friendIndex = controller.empathicIntelligence.FriendIndex(egg.HostileEntity);
                                            if (friendIndex < EmpathicIntelligence.AcceptedFriendIndex)
                                            {
                                                ThreatEntity = egg.HostileEntity;
                                                InteractionId = egg.HostileEntityInteractionId;
                                                StressLevel = 1;
                                                FightToKill = true;
                                                SetActiveState(EmotionalState.Angry);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales the friend's stress down by distance, reaching zero at three times the awareness
        /// distance. For example, with stress 1, awareness distance 10 and distance 15, the result
        /// is 1 × (1 − 15 / 30) = 0.5. Beyond 30 the value turns negative and is never adopted.
        /// </summary>
        private float AwarenessOfFriend(CreatureController friend)
        {
            float dist = Vector3.Distance(controller.transform.position, friend.transform.position);
            float aware = friend.ai.StressLevel * (1f - (dist / (controller.sensing.AwarenessDistance * 3)));
            return aware;
        }

        /// <summary>
        /// Chooses an emotion from the empathic threat and fight indices and the damage index.
        /// threatIndex is a ref parameter because heavy damage raises it to 1, and FightOrFlight
        /// then uses it as stress. It also sets FightToKill whenever it returns Angry.
        /// </summary>
        private EmotionalState DetermineEmotionalState(ref float threatIndex, float fightIndex, float damageIndex)
        {
            // Damage reaching 40% of max health always means fleeing. For example, 40 damage
            // against a max health of 100 gives 0.4, which means Scared at full stress.
            if (damageIndex >= 0.4f)
            {
                threatIndex = 1;
                return EmotionalState.Scared;
            }

            // A non-threatening entity causes anger only when it has done more than 1% of max
            // health in recent damage. Otherwise the current emotion is kept.
            if (threatIndex <= EmpathicIntelligence.NonThreatIndex)
            {
                if (damageIndex > 0.01f)
                {
                    FightToKill = false;
                    return EmotionalState.Angry;
                }
            }
            else
            {
                // A moderate threat is fought unless the fight index is below -0.25.
                if (threatIndex < EmpathicIntelligence.ScaredOfThreatIndex)
                {
                    if (fightIndex >= -0.25f)
                    {
                        FightToKill = false;
                        return EmotionalState.Angry;
                    }

                    return EmotionalState.Scared;
                }

                // A strong threat is fought, to kill, only when the fight index is positive.
                // Otherwise the creature flees.
                if (fightIndex > 0)
                {
                    FightToKill = true;
                    return EmotionalState.Angry;
                }

                return EmotionalState.Scared;
            }

            return currentEmotion;
        }

        /// <summary>
        /// Turns an aggressor into an emotion and threat state without applying it; callers pass
        /// the result to SetActiveState.
        /// </summary>
        private EmotionalState FightOrFlight(IEntity aggressor)
        {
            EmotionalState newEmotion = currentEmotion;

            // Any fight-or-flight reaction cancels accumulated happiness.
            happinessOverTime = 0f;
            
            // A null or destroyed aggressor scares the creature at half stress unless the last
            // damage came from a fall. In that case the emotion does not change.
            if (aggressor.IsNullOrDestroyed())
            {
                if (!controller.LastDamageFromFall)
                {
                    newEmotion = EmotionalState.Scared;
                    StressLevel = 0.5f;
                }
            }
            else
            {
                float threatIndex = controller.empathicIntelligence.ThreatIndex(aggressor);
                float fightIndex = controller.empathicIntelligence.FightIndex(aggressor);
                float damageIndex = damageTakenOverTime / controller.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health).MaxValue;
                newEmotion = DetermineEmotionalState(ref threatIndex, fightIndex, damageIndex);
                // A badly scared creature, with stress above 0.5, will not switch to anger. It
                // returns early, leaving ThreatEntity and InteractionId unchanged.
                if (currentEmotion == EmotionalState.Scared && newEmotion == EmotionalState.Angry)
                {
                    if (StressLevel > 0.5f)
                    {
                        return currentEmotion;
                    }
                }

                // A new aggressor starts a new incident id, which neighbouring creatures treat as
                // newer and may adopt.
                if (ThreatEntity != aggressor)
                {
                    InteractionId = GetUniqueInteractionId();
                }

                ThreatEntity = aggressor;
                // Stress becomes the larger of threat and damage index, for example 0.3 and 0.6
                // give 0.6.
                StressLevel = threatIndex > damageIndex ? threatIndex : damageIndex;

                // Marks this creature as the player's hostile entity, so other creatures that see
                // that player can join in through ObserveEnvironment.
                if (newEmotion == EmotionalState.Angry && aggressor.EntityType == EntityType.Player)
                {
                    PlayerController player = (PlayerController)aggressor;
                    player.SetHostileEntity(controller);
                }
            }

            return newEmotion;
        }

        /// <summary>
        /// Read fresh on each use, so changes to the health attribute's maximum are picked up.
        /// </summary>
        private float maxHealth
        {
            get
            {
                return controller.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health).MaxValue;
            }
        }

        /// <summary>
        /// Happiness from the current threat is ignored. Otherwise it adds 10 happiness up to 100
        /// and removes 10 damage and 0.1 stress, both floored at 0.
        /// </summary>
        private void ReactToHappyExperience(IEntity sender)
        {
            if (ThreatEntity != sender)
            {

                happinessOverTime += interactionExcitement;
                if (happinessOverTime > happinessLimit)
                    happinessOverTime = happinessLimit;
                FriendEntity = sender;
                damageTakenOverTime -= 10f;
                StressLevel -= 0.1f;
                if (damageTakenOverTime < 0f)
                {
                    damageTakenOverTime = 0f;
                }
                if (StressLevel < 0f)
                {
                    StressLevel = 0f;
                }
            }
        }

        /// <summary>
        /// Records the hurt on both sides, then re-evaluates fight or flight. A null or destroyed
        /// aggressor still adds damage and goes to the null branch of FightOrFlight.
        /// </summary>
        public void ReactToDamage(IEntity aggressor, float damageTaken)
        {
            if (!aggressor.IsNullOrDestroyed())
            {
                // Mathf.Lerp clamps its fraction to 0 to 1, so 25 damage against a max health of
                // 100 records a quarter of HurtWeight, and damage at or above max health records
                // the full HurtWeight.
                float normalizedDamage = Mathf.Lerp(0.0f, EmpathicIntelligence.HurtWeight, damageTaken / maxHealth);
                controller.empathicIntelligence.AddInteraction(aggressor, InteractionType.HurtByEntity, normalizedDamage);

                if (aggressor.EntityType == EntityType.Creature)
                {
                    CreatureController ccEnt = (CreatureController)aggressor;
                    ccEnt.empathicIntelligence.AddInteraction(controller, InteractionType.HurtOtherEntity, normalizedDamage);
                }

                controller.lookTransform = aggressor.transform;
            }
            // Damage is added before FightOrFlight so the damage index includes this hit.
            damageTakenOverTime += damageTaken;
            SetActiveState(FightOrFlight(aggressor));
        }

        /// <summary>
        /// Petting from a sender at or below the hostile petting index is treated as an attack.
        /// Above it, the petting is recorded, and a sender above the accepted friend index also
        /// makes the creature happy.
        /// </summary>
        public void ReactToBeingPet(IEntity sender, float happiness)
        {
            if (sender.IsNullOrDestroyed())
            {
                return;
            }

            float friendIndex = controller.empathicIntelligence.FriendIndex(sender);
            if (friendIndex <= EmpathicIntelligence.HostileToFriendPettingIndex)
            {
                if (currentEmotion != EmotionalState.Angry)
                {
                    // Hostile petting counts as damage of 15% of max health, for example 30 for a
                    // max health of 200, and only while the creature is not already angry.
                    damageTakenOverTime += maxHealth * 0.15f;
                    SetActiveState(FightOrFlight(sender));
                    // Set after FightOrFlight, so anger caused by petting is never to the kill,
                    // whatever the threat evaluation chose.
                    FightToKill = false;
                }
            }
            else if (friendIndex > EmpathicIntelligence.HostileToFriendPettingIndex)
            {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.CreaturesInteracted, 1);

                float weight = EmpathicIntelligence.PetWeight;
                controller.empathicIntelligence.AddInteraction(sender, InteractionType.PetByEntity, weight);
                // Entities nearby share a fraction of the credit.
                AddAccompaniedInteraction(weight);

                if (friendIndex > EmpathicIntelligence.AcceptedFriendIndex)
                {
                    LifeBlock mouth = controller.Creature.GetRandomMouth();
                    if (mouth)
                        mouth.PlaySound(LifeBlock.CreatureSoundType.AffectionGroan, true, true);
                    ReactToHappyExperience(sender);
                }
            }
        }

        /// <summary>
        /// Credits every sensed creature and player, not only the actor, with a fraction of a
        /// positive interaction's weight. It is skipped while scanning is off.
        /// </summary>
        private void AddAccompaniedInteraction(float weight)
        {
            if (!observeEnvironment)
                return;
            foreach (IEntity entity in controller.sensing.Targets)
            {
                if (entity.EntityType == EntityType.Creature || entity.EntityType == EntityType.Player)
                {
                    controller.empathicIntelligence.AddInteraction(entity, InteractionType.AccompaniedPositiveInteraction, weight * EmpathicIntelligence.AccompaniedPositiveInteractionPercentage);
                }
            }
        }

        /// <summary>
        /// The feeding is always recorded first, then a friendly enough sender also adds happiness.
        /// </summary>
        public void ReactToBeingFed(IEntity sender, float weight)
        {
            controller.empathicIntelligence.AddInteraction(sender, InteractionType.FedByEntity, weight);
            AddAccompaniedInteraction(weight);

            // Only the first feeding sets the timestamp, since later calls find it no longer
            // negative.
            if (firstPositivePlayerActionTime < 0 && !sender.IsNullOrDestroyed())
            {
                firstPositivePlayerActionTime = Time.time;
            }

            // Uses the friend index after this feeding was recorded.
            if (controller.empathicIntelligence.FriendIndex(sender) > EmpathicIntelligence.HostileToFriendPettingIndex)
            {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.CreaturesInteracted, 1);
                ReactToHappyExperience(sender);
            }
        }

        /// <summary>
        /// A happy creature accepts play from anyone. Otherwise a sender below the accepted friend
        /// index is treated as a hit of 10% of max health, unless the creature is already angry.
        /// </summary>
        public void ReactToBeingPlayedWith(IEntity sender, float weight)
        {
            float friendIndex = controller.empathicIntelligence.FriendIndex(sender);
            // For example, play from a non-friend while the creature is Neutral becomes
            // ReactToDamage with a tenth of max health and can start fight or flight.
            if (currentEmotion != EmotionalState.Happy && friendIndex < EmpathicIntelligence.AcceptedFriendIndex)
            {
                if (currentEmotion != EmotionalState.Angry)
                {
                    ReactToDamage(sender, maxHealth * 0.1f);
                }
            }
            else
            {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.CreaturesInteracted, 1);
                controller.empathicIntelligence.AddInteraction(sender, InteractionType.PlayedWithEntity, weight);
                AddAccompaniedInteraction(weight);
                ReactToHappyExperience(sender);
            }
        }

        /// <summary>
        /// Only balls count, and play is credited to the entity that spawned the ball rather than
        /// to the ball itself.
        /// </summary>
        public void CollidedWithEntity(IEntity entity)
        {
            if (!observeEnvironment)
                return;

            if (entity.EntityType == EntityType.Ball)
            {
                ItemEntity itemEntity = entity.gameObject.GetComponent<ItemEntity>();
                if (itemEntity && itemEntity.spawningEntity != null)
                {
                    // A spawner that is already destroyed earns no credit.
                    IEntity spawningEntity = Entity.GetEntity(itemEntity.spawningEntity.gameObject);
                    if (!spawningEntity.IsNullOrDestroyed())
                    {
                        controller.ai.ReactToBeingPlayedWith(spawningEntity, EmpathicIntelligence.PlayedWithWeight);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while angry. The stress value is taken as given, and without a live sender the
        /// current threat is kept. The interaction id is not changed.
        /// </summary>
        public void Scare(float stressLevel, IEntity sender = null)
        {
            if (currentEmotion != EmotionalState.Angry)
            {
                StressLevel = stressLevel;
                if (!sender.IsNullOrDestroyed())
                {
                    ThreatEntity = sender;
                }
                SetActiveState(EmotionalState.Scared);
            }
        }

        /// <summary>
        /// Makes the creature angry at sender for an incident id supplied by the caller. It is
        /// ignored for a dead sender, a creature that is already angry, or a sender above the
        /// accepted friend index.
        /// </summary>
        public void Anger(bool goForKill, int interactionId, IEntity sender = null)
        {
            if (sender.IsNullOrDestroyed())
            {
                return;
            }

            if (currentEmotion == EmotionalState.Angry)
            {
                return;
            }

            float friendIndex = controller.empathicIntelligence.FriendIndex(sender);
            if (friendIndex > EmpathicIntelligence.AcceptedFriendIndex)
            {
                return;
            }

            // The incident must be newer than the creature's own, the sender must be sensed, and
            // it must differ from the current threat; stress then goes to 1.
            if (InteractionId < interactionId)
            {
                if (controller.sensing.ContainsEntity(sender))
                {
                    if (ThreatEntity != sender)
                    {
                        ThreatEntity = sender;
                        InteractionId = interactionId;
                        StressLevel = 1;
                        FightToKill = goForKill;
                        SetActiveState(EmotionalState.Angry);
                    }
                }
            }
        }
    }
}
