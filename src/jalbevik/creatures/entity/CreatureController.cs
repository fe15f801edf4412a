/*
 * Runs one block-built creature as a networked entity. Awake finds the body, navigation agent,
 * sensing and AI, and fills a six-entry state table whose order must match the ControllerState
 * values; network or offline start then puts the creature in Spawn. Each time the body is rebuilt,
 * CreatureChanged rederives health, energy, speeds, jump height and empathy hashes from the body's
 * stats and hooks collision handlers onto every block. On the owner, each fixed step records the
 * look target and turns move commands into speed, stamina use, rotation and motor velocity. A
 * three-second coroutine picks a detail level from the distance to the local player and parks the
 * creature Inactive when no player is near. Visible effects go out as calls to every peer, and
 * save data written after the base data is read back by the static ReadData in the same order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeardedManStudios.Network;
using com.jalbevik.practicalik;
using jalbevik.creatures.ai;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.entity.state;
using jalbevik.creatures.client;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.entity {
    public class CreatureController : Controller, ICreature, IInteraction
    {
        /// <summary>
        /// Cast to int for AttachManager.SetLod, so the levels map to 0 through 3, with
        /// LOD_INACTIVE as 3.
        /// </summary>
        private enum LODLevel
        {
            LOD0,
            LOD1,
            LOD2,
            LOD_INACTIVE
        }

        /// <summary>
        /// Spawn through Dead are 0 to 5 and serve as indexes into the States array built in Awake,
        /// so adding or reordering values means changing that array to match; Unset (-1) has no
        /// state object.
        /// </summary>
        public enum ControllerState
        {
            Unset = -1,
            Spawn,
            AIControlled,
            PlayerControlled,
            Frozen,
            Inactive,
            Dead
        }

        /// <summary>
        /// CreatureChanged overwrites the walk, jog, sprint and turn values from the body's stats,
        /// so the defaults here only hold until the first build; sprintAcceleration and
        /// sprintingStaminaBurnRate keep their set values.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public float walkSpeed = 1f;
            public float jogSpeed = 5f;
            public float sprintSpeed = 10f;
            public float sprintAcceleration = 3f;
            public float hitMovementSpeedPenalty = 0.5f;
            public float turnSpeed = 1f;
            public float sprintingStaminaBurnRate = 1.25f;
        }

        [SerializeField]
        public Settings settings;

        [NonSerialized]
        public bool ikLook = false;

        [NonSerialized]
        public bool overrideRotation = false;

        /// <summary>
        /// Read by PlayerDistanceCheck: under 40 gives LOD0, under 80 LOD1 and under 100 LOD2.
        /// lod2Dist is also the radius within which any player keeps the creature AI-controlled.
        /// </summary>
        float lod0Dist = 40;
        float lod1Dist = 80;
        float lod2Dist = 100;

        Creature creature;
        [NonSerialized]
        public NavMeshAgent navMeshAgent;
        [NonSerialized]
        public Sensing sensing;
        [NonSerialized]
        public EmpathicIntelligence empathicIntelligence;
        [NonSerialized]
        public CreatureAI ai;

        [NonSerialized]
        public Transform lookTransform;
        [NonSerialized]
        public bool useLookTransform = true;

        /// <summary>
        /// Child marker at the creature's origin; its world position is fed to
        /// navMeshAgent.nextPosition on every owner fixed step, because the agent is told not to
        /// move the transform itself.
        /// </summary>
        [NonSerialized]
        public GameObject NavMeshPosition;

        [NonSerialized]
        public float animationMagnitude = 0;

        [NonSerialized]
        public bool PlayerControlled = false;

        private AttachableManager attachableManager;

        /// <summary>
        /// Lets the owner switch to AIControlled only on the first body build, so later rebuilds
        /// keep whatever state is active.
        /// </summary>
        bool firstBuild = true;

        /// <summary>
        /// Taken from the first mouth block's helper; FixedUpdate shows it only while an item is
        /// held, so other players can only reach for the creature when it has something to give.
        /// </summary>
        private SphereCollider interactionTrigger;

        /// <summary>
        /// Only the owner writes this, through SetCreatureEmotion; when the synced byte changes,
        /// CreatureEmotionChanged runs on every peer and applies it to the body.
        /// </summary>
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync("CreatureEmotionChanged", NetworkCallers.Everyone)]
        public byte CurrentEmotion;
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync]
        public bool Kneeling = false;

        /// <summary>
        /// Rewritten by SetLookPosition on every active owner fixed step.
        /// </summary>
        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync]
        public Vector3 LookPosition;

        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync]
        public float AnimationFreq;

        [BeardedManStudios.Network.NetworkedMonoBehavior.NetSync]
        public bool Sleeping;

        public bool WasEditedInTutorial = false;
        public ChunkController chunk;

        /// <summary>
        /// Called from two paths: local character-controller hits and RPCOnCollision on every peer.
        /// In the first path it runs before the destroyed check, so handlers get whatever GetEntity
        /// returned.
        /// </summary>
        public Action<IEntity> OnControllerCollision;

        public bool creatureNamed;

        private void CreatureEmotionChanged()
        {
            // Turns the synced byte back into the animation enum, so every emotion value has to
            // fit in a byte.
            creature.SetAnimationState((Creature.CreatureAnimationState)CurrentEmotion);
        }

        public void SetCreatureEmotion(Creature.CreatureAnimationState state)
        {
            if (IsOwner)
            {
                CurrentEmotion = (byte)state;
            }
        }

        public void BlinkEyes()
        {
            // Sent to all receivers, so the sender blinks through the same RPC as everyone else
            // instead of calling the body directly.
            URPC("RPCBlinkEyes", NetworkReceivers.All);
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RPCBlinkEyes()
        {
            // The body has no root block until it is built, so remote calls that arrive early are
            // dropped.
            if (creature.rootBlock == null)
            {
                return;
            }

            // Unity's overloaded comparison makes this false once the component has been
            // destroyed.
            if (this != null)
            {
                creature.BlinkEyes();
            }
        }

        public void FlashEmotion(Creature.CreatureAnimationState state)
        {
            URPC("RPC_FlashEmotion", NetworkReceivers.All, (byte)state);
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RPC_FlashEmotion(byte emotion)
        {
            if (creature.rootBlock == null)
            {
                return;
            }
            creature.FlashEmotion((Creature.CreatureAnimationState)emotion);
        }

        public bool HoldingItem
        {
            get
            {
                // An item id of 0 means nothing is held.
                return EquipedItemId != 0;
            }
        }

        public ControllerState ActiveState
        {
            get {
                // Reads the base class's local state index and casts it back to this controller's
                // enum.
                return (ControllerState)ActiveControllerStateLocal;
            }
        }

        public void SetActiveState(ControllerState state)
        {
            base.SetActiveState((int)state);
        }

        CreatureState ActiveStateLogic
        {
            get
            {
                // Every entry in States is a CreatureState, so the cast of the base's current
                // state object holds as long as Awake's table is the only one used.
                return (CreatureState)base.ActiveStateLogic;
            }
        }

        protected new void Awake()
        {
            base.Awake();

            entityType = EntityType.Creature;
            // Setup runs before anything else reads the body, because the handlers subscribed
            // below depend on it.
            creature = GetComponentInChildren<Creature>();
            creature.Setup();
            navMeshAgent = GetComponent<NavMeshAgent>();
            sensing = GetComponentInChildren<Sensing>();
            empathicIntelligence = new EmpathicIntelligence(this);
            ai = GetComponentInChildren<CreatureAI>();

            // The agent only plans paths; the motor and SetRotation move and turn the creature,
            // and NavMeshPosition feeds the result back to the agent.
            navMeshAgent.updatePosition = false;
            navMeshAgent.updateRotation = false;

            // Index order matches ControllerState: Spawn 0, AIControlled 1, PlayerControlled 2,
            // Frozen 3, Inactive 4, Dead 5.
            States = new CreatureState[6];
            States[(int)ControllerState.Spawn] = new CreatureSpawnState(this);
            States[(int)ControllerState.AIControlled] = new CreatureAIControlledState(this);
            States[(int)ControllerState.PlayerControlled] = new CreaturePlayerControlledState(this);
            States[(int)ControllerState.Frozen] = new CreatureFrozenState(this);
            States[(int)ControllerState.Inactive] = new CreatureInactiveState(this);
            States[(int)ControllerState.Dead] = new CreatureDeadState(this);

            // Stays Unset until NetworkStart or OfflineStart moves it to Spawn.
            SetActiveState(ControllerState.Unset);

            // Subscribed before any build, so the first BuildCreature already runs CreatureChanged
            // and sets the stats.
            creature.OnCreatureChanged += CreatureChanged;


            // Offline there is no ownership handshake, so the AI starts here; online,
            // NetworkInitialized enables it for the owner only.
            if (!NetworkingManager.IsOnline)
            {
                ai.enabled = true;
            }

            NavMeshPosition = new GameObject("NavMeshPosition");
            NavMeshPosition.transform.SetParent(transform);
            NavMeshPosition.transform.localPosition = Vector3.zero;

            attachableManager = GetComponentInChildren<AttachableManager>();

            // Paired with the decrement in OnDestroy, so the count tracks live creatures.
            App.ChunkManager.loadedCreatures++;
        }

        protected new void Start()
        {
            // Mounts the held item on the creature's root until CreatureChanged moves the mount
            // point to the mouth.
            inventory.EquippedItem.SetMountPoint(transform);
            App.Onboarding.CreateTrigger(gameObject, OnboardingHelperDisplay.TrackingType.CREATURE, this);
            StartCoroutine(PlayerDistanceCheck());
        }

        protected override void NetworkStart()
        {
            base.NetworkStart();

            SetActiveState(ControllerState.Spawn);
        }

        public override void OfflineStart()
        {
            base.OfflineStart();

            SetActiveState(ControllerState.Spawn);
        }

        protected override void NetworkInitialized()
        {
            base.NetworkInitialized();            

            if (IsOwner)
            {
                ai.enabled = true;
            }
            else
            {
                // Non-owners need the local player's networked id to ask for the full body data,
                // so the request waits until that player exists.
                StartCoroutine(UnityUtils.WaitForLocalPlayerToInstantiate(() => {
                    App.GlobalRPC.RequestCreatureData(App.LocalPlayer.NetworkedId, NetworkedId);
                }));
            }
        }

        /// <summary>
        /// Every 3 seconds, sets the detail level and switches between Inactive and AIControlled.
        /// Frozen, PlayerControlled, Dead and Spawn force full detail and leave the state alone.
        /// </summary>
        IEnumerator PlayerDistanceCheck()
        {
            while (true)
            {
                yield return new WaitForSeconds(3f);

                    if (ActiveState == ControllerState.Frozen || ActiveState == ControllerState.PlayerControlled || ActiveState == ControllerState.Dead || ActiveState == ControllerState.Spawn)
                    {
                        creature.AttachManager.SetLod(0, true);
                    }
                    else
                    {
                        LODLevel lod = LODLevel.LOD_INACTIVE;
                        if (App.LocalPlayer == null || gameObject == null)
                        {
                            // Ends the coroutine for good, so no later distance checks run on this
                            // creature.
                            yield break;
                        }
                        // Example: a local player 60 units away falls past the first test and into
                        // LOD1 with lights on. At exactly 100 no branch matches, so lod keeps its
                        // LOD_INACTIVE start value and the lights stay as they were.
                        float distance = Vector3.Distance(App.LocalPlayer.transform.position, transform.position);
                        if (distance < lod0Dist)
                        {
                            lod = LODLevel.LOD0;
                            creature.SetLights(true);
                        }
                        else if (distance < lod1Dist)
                        {
                            lod = LODLevel.LOD1;
                            creature.SetLights(true);
                        }
                        else if (distance < lod2Dist)
                        {
                            creature.SetLights(false);
                            lod = LODLevel.LOD2;
                        }
                        else if (distance > lod2Dist)
                        {
                            creature.SetLights(false);
                            lod = LODLevel.LOD_INACTIVE;
                        }

                        creature.AttachManager.SetLod((int)lod, false);

                        // Loops over a snapshot of the entity collection instead of the live
                        // collection.
                        IEntity[] entities = new IEntity[App.ChunkManager.entities.Count];
                        App.ChunkManager.entities.CopyTo(entities);

                        // The creature stays inactive unless some Player entity, local or remote,
                        // is closer than lod2Dist.
                        bool inactive = true;
                        for (int i = 0; i < entities.Length; i++)
                        {
                            IEntity ent = entities[i];

                            if (ent.EntityType != EntityType.Player)
                            {
                                continue;
                            }

                            float networkedDistance = Vector3.Distance(ent.transform.position, transform.position);
                            if (networkedDistance < lod2Dist)
                            {
                                inactive = false;
                            }
                        }

                        if (inactive)
                        {
                            // Far from every player, the attribute loop stops; returning near a
                            // player registers it again and resumes AI control.
                            SetActiveState(ControllerState.Inactive);
                            attributeSystem.StopLoop();
                        }
                        else
                        {
                            SetActiveState(ControllerState.AIControlled);
                            attributeSystem.RegisterSystem();
                        }
                }
            }
        }

        public bool IsInactive
        {
            get {
                return ActiveState == ControllerState.Inactive;
            }
        }

        public Creature Creature
        {
            get {
                return creature;
            }
        }

        public void LoadCreatureData(CreatureNetworkData data, bool buildInstantly)
        {
            if (!IsOwner)
            {
                // Non-owners apply the state held in ActiveControllerState through the base setter
                // before the body is built from the received data.
                base.SetActiveState(ActiveControllerState);
            }

            creature.BuildCreature(data, buildInstantly);
        }

        public bool AllowEdit
        {
            get {
                return ActiveState == ControllerState.Frozen;
            }
        }

        void CreatureChanged(Creature creature)
        {
            // A handler is added only when the block has no subscriber yet, so rebuilding the same
            // blocks does not stack duplicates.
            foreach (LifeBlock block in creature.blocks)
            {
                if (block.CharacterControllerCollision == null)
                {
                    block.CharacterControllerCollision += OnCharacterControllerCollision;
                }
                if (block.CollisionEnter == null)
                {
                    block.CollisionEnter += OnCollision;
                }
            }

            if (creature.mouthBlocks.Count > 0)
            {
                // The first mouth block with a helper becomes both the item mount and the
                // interaction trigger.
                if (creature.mouthBlocks[0].helper != null)
                {
                    inventory.EquippedItem.SetMountPoint(creature.mouthBlocks[0].helper.mountPoint);
                    interactionTrigger = creature.mouthBlocks[0].helper.interactionTrigger;
                }
            }

            // Maximum health and energy follow the new body's hit and endurance points, and both
            // attributes are then reset.
            attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, creature.HitPoints);
            attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Energy, creature.EndurancePoints);
            attributeSystem.Reset(AttributeSystem.AttributeType.Health);
            attributeSystem.Reset(AttributeSystem.AttributeType.Energy);
            characterController.slopeLimit = creature.SlopeLimit;

            float scaleRatio, speedModifier;

            // Averages the body's three bounds. Example: bounds 2, 4 and 6 average 4, so t is 0.5
            // and the modifier is 1.0; with MovementSpeed 10 that gives sprint 10, jog 5, walk 1,
            // turn 10/15*5 ≈ 3.33 and jump height 2. Mathf.Lerp clamps t, so an average of 8 or
            // more gives 0.5 and 0 gives 1.5.
            scaleRatio = (creature.CreatureBounds.y + creature.CreatureBounds.x + creature.CreatureBounds.z) / 3;
            speedModifier = Mathf.Lerp(1.5f, 0.5f, scaleRatio / 8);
            settings.sprintSpeed = creature.MovementSpeed * speedModifier;
            settings.jogSpeed = creature.MovementSpeed * .5f * speedModifier;
            settings.walkSpeed = creature.MovementSpeed * .1f * speedModifier;
            settings.turnSpeed = settings.sprintSpeed / 15f * 5;

            motor.jumpHeight = settings.sprintSpeed / 5;

            navMeshAgent.radius = creature.radius;

            sensing.AwarenessDistance = creature.VisionAwareness;

            CreateHash();
            CreateBroadHash();

            // Only the owner's first build moves the creature out of Spawn.
            if (firstBuild && IsOwner)
            {
                firstBuild = false;
                SetActiveState(ControllerState.AIControlled);
            }
        }

        public void AllBlocksRemoved(Creature creature)
        {
            // The owner destroys the networked object only when health is exactly 0 as the last
            // block goes.
            if (IsOwner && Health == 0)
            {
                BeardedManStudios.Network.Networking.Destroy(this);
            }
        }

        protected override void OwnerFixedUpdate()
        {
            base.OwnerFixedUpdate();

            // Order matters: the look target is set first, Movement uses the current commands, and
            // the agent is synced to the marker last so it plans from where the motor left the
            // creature.
            if(ControllerActive)
            {
                SetLookPosition();
                Movement();
                Command.autoItemPickup = false;
                navMeshAgent.nextPosition = NavMeshPosition.transform.position;
                
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs on every peer, so the trigger shows on all clients whenever the synced held
            // item is non-zero.
            if (ControllerActive && interactionTrigger != null)
            {
                interactionTrigger.gameObject.SetActive(HoldingItem);
            }
        }

        public override void Movement()
        {
            // Speed is chosen after the input is converted, and velocity is built from the speed
            // smoothed in this same step.
            ConvertMoveInput();

            ProcessInput();

            SetupMovementSpeed();

            // Animation
            SetupAnimationSpeed();
            ActiveStateLogic.SetAnimationParameters();

            SetRotation();

            // Move
            motor.InputMoveVelocity = (transform.forward * forwardAmount + transform.right * lateralAmount) * speedMagitude;
        }

        public void SetKneeling(bool value)
        {
            Kneeling = value;

            if (Kneeling)
            {
                // Clearing the move input stops the creature from walking while it kneels;
                // standing up leaves the next command to set movement again.
                Command.moveInput = Vector3.zero;
            }
        }

        void ProcessInput()
        {
            // Copies the jump command to the motor every step, so the jump input lasts only while
            // the command holds it.
            if (Command.jump)
            {
                motor.inputJump = true;
            }
            else
            {
                motor.inputJump = false;
            }
        }

        protected void SetupMovementSpeed()
        {
            float newSpeedMagnitude;
            bool validSprint = false;
            // Check Stamina and verify player is moving in a direction conducive to sprinting
            Attribute stamina = attributeSystem.GetAttribute(AttributeSystem.AttributeType.Stamina);
            // Sprinting needs stamina above zero. In FPS mode the input must also point mostly
            // forward: input (0,0,1) gives a dot product of 1 and may sprint, while (1,0,0) gives
            // 0 and may not. Outside FPS mode any direction qualifies.
            if (stamina.CurrentValue > 0)
            {
                if (Command.FPSMode)
                {
                    float dot = Vector3.Dot(Command.moveInput, Vector3.forward);
                    validSprint = dot > .3f;
                }
                else
                {
                    validSprint = true;
                }
            }

            // Setting Max Speed
            if (Command.sprint && validSprint)
            {
                newSpeedMagnitude = settings.sprintSpeed;
                movementSpeed = MovementSpeed.Sprinting;
            }
            else if(Command.walk)
            {
                newSpeedMagnitude = settings.walkSpeed;
                movementSpeed = MovementSpeed.Walking;
            }
            else
            {
                newSpeedMagnitude = settings.jogSpeed;
                movementSpeed = MovementSpeed.Jogging;
            }

            // Recharge Stamina
            float cost = horizontalVelocityMagnitude * settings.sprintingStaminaBurnRate;
            // Stamina drains only when the creature is moving, the smoothed speed from the last
            // step is above jog, and the actual velocity is above jog too; otherwise recharge is
            // switched back on.
            if (horizontalVelocityMagnitude > .1f && speedMagitude > settings.jogSpeed && Velocity.magnitude > settings.jogSpeed)
            {
                stamina.RechargeOn = false;
                stamina.Decrease(cost * Time.deltaTime);
            }
            else
            {
                stamina.RechargeOn = true;
            }

            // Setting Current Speed
            speedMagitude = Mathf.Lerp(speedMagitude, newSpeedMagnitude, Time.deltaTime * settings.sprintAcceleration);
            // The easing never quite reaches its target, so within 0.1 of the chosen speed it
            // snaps exactly onto it. These exact values matter to the "greater than jog" drain
            // test above.
            if (speedMagitude < settings.walkSpeed + .1f && movementSpeed == MovementSpeed.Walking)
            {
                speedMagitude = settings.walkSpeed;
            }
            if (speedMagitude > settings.jogSpeed - .1f && speedMagitude < settings.jogSpeed + .1f && movementSpeed == MovementSpeed.Jogging)
            {
                speedMagitude = settings.jogSpeed;
            }
            if (speedMagitude > settings.sprintSpeed - .1f && movementSpeed == MovementSpeed.Sprinting)
            {
                speedMagitude = settings.sprintSpeed;
            }
        }

        void SetupAnimationSpeed()
        {
            // Short legs speed up the animation: LegSize 0 gives ratio 3, and LegSize 3 or more
            // gives 1.
            float scaledRatio = Mathf.Lerp(3f, 1f, creature.LegSize / 3f);
            // Example: LegSize 1.5 gives ratio 2, and velocity 5 gives t 0.5, so the magnitude is
            // Lerp(0.528, 6.6, 0.5) = 3.564. Velocity 10 or more caps it at 3.3 times the ratio.
            animationMagnitude = Mathf.Lerp(.264f * scaledRatio, 3.3f * scaledRatio , motor.MovementVelocity.magnitude / 10);
        }

        void SetRotation()
        {
            
            // Keeps only yaw and writes it back into Command, so the creature never pitches or
            // rolls whatever rotation the command carries.
            Vector3 lookRot = Command.rotation.eulerAngles;
            lookRot.x = 0;
            lookRot.z = 0;
            Command.rotation.eulerAngles = lookRot;

            // Turns by a fraction turnSpeed*deltaTime of the remaining angle each step, so larger
            // creatures with higher sprint speed also turn faster.
            transform.localRotation = Quaternion.Slerp(transform.localRotation, Command.rotation, Time.deltaTime * settings.turnSpeed);
        }
        
        void SetLookPosition()
        {
            Vector3 lookAt = Command.lookPos;

            // A live look transform overrides the commanded look point unless useLookTransform is
            // off.
            if (useLookTransform && lookTransform != null)
            {
                lookAt = lookTransform.position;
            }

            LookPosition = lookAt;
        }

        public void TurnTowardsLookTarget()
        {
            // Does nothing without a look target.
            if (lookTransform == null)
            {
                return;
            }

            Vector3 dir = lookTransform.position - transform.position;
            FaceDirection(dir, 0.3f, null);
        }

        void OnCharacterControllerCollision(ControllerColliderHit hit)
        {
            // Finds the entity behind the controller that touched this creature; the check below
            // skips missing or destroyed results.
            IEntity other = jalbevik.creatures.entity.Entity.GetEntity(hit.controller.gameObject);

            if (OnControllerCollision != null)
            {
                OnControllerCollision(other);
            }

            if (!ObjectUtility.IsNullOrDestroyed(other))
            {
                if (other.EntityType == EntityType.Creature)
                {
                    // Sizes are compared in enum order, and the smaller creature in a bump takes
                    // 100 damage, with the other creature as aggressor.
                    Creature otherCreature = ((CreatureController)other).creature;
                    if (creature.Size < otherCreature.Size)
                    {
                        TakeDamage(other, 100, false);
                    }
                }
                else if (other.EntityType == EntityType.Player)
                {
                    PlayerController player = (PlayerController)other;
                    // Only a player who is off the ground hurts the creature: a small creature
                    // takes 100 damage, sizes above small but below large take 1, and large or
                    // bigger take none.
                    if (!player.OnGround)
                    {
                        if (creature.Size == Creature.LifeBlockSize.SMALL)
                        {
                            TakeDamage(other, 100, false);
                        }
                        else if (creature.Size < Creature.LifeBlockSize.BIG)
                        {
                            TakeDamage(other, 1f, false);
                        }
                    }
                }
            }
            
        }

        public void CreatureBite(IEntity target, float damage, int index)
        {
            // Damage is applied directly when this side owns the target; otherwise the global RPC
            // carries it to the target's owner.
            if (target.NetworkedObject.IsOwner)
            {
                target.TakeDamage(this, damage, false);
            }
            else
            {
                App.GlobalRPC.DamageEntity(target, this, damage);
            }
            // Every peer plays the chew on the mouth block at this index.
            URPC("RPCChew", NetworkReceivers.All, index);
        }

        void OnCollision(Collision other)
        {
            IEntity ent = jalbevik.creatures.entity.Entity.GetEntity(other.gameObject);
            if (!ObjectUtility.IsNullOrDestroyed(ent))
            {
                // The hit is relayed to all peers by networked id, because object references do
                // not travel over the network.
                RPC("RPCOnCollision", NetworkReceivers.All, ent.NetworkedObject.NetworkedId);
            }
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RPCOnCollision(ulong otherEntityNetworkedId)
        {
            if (creature.rootBlock == null)
            {
                return;
            }
            // The id may already be gone on a peer, in which case nothing happens.
            BeardedManStudios.Network.SimpleNetworkedMonoBehavior networkedObj = BeardedManStudios.Network.SimpleNetworkedMonoBehavior.Locate(otherEntityNetworkedId);
            if (networkedObj != null)
            {
                IEntity other = jalbevik.creatures.entity.Entity.GetEntity(networkedObj.gameObject);

                if (!ObjectUtility.IsNullOrDestroyed(other))
                {
                    // Sensing and AI react before outside listeners are told.
                    sensing.FeltEntity(other);
                    ai.CollidedWithEntity(other);
                    if (OnControllerCollision != null)
                    {
                        OnControllerCollision(other);
                    }
                }
            }
        }

        protected override void Airbourne()
        {
        }

        protected override void Land(float verticalSpeed)
        {
            // The active state decides how a landing at this vertical speed is handled.
            ActiveStateLogic.Land(verticalSpeed);
        }

        protected override void TookDamage(float damage, IEntity aggressor, bool fall)
        {
            if (creature.rootBlock == null)
            {
                return;
            }
            // The active state reacts first, then every peer plays the flinch.
            ActiveStateLogic.TookDamage(damage, aggressor);

            URPC("Flinch", NetworkReceivers.All);
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void Flinch()
        {
            if (creature.rootBlock == null)
            {
                return;
            }
            ActiveStateLogic.Flinch();
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RPCChew(int lifeBlockIndex)
        {
            if (creature.rootBlock == null)
            {
                return;
            }

            // Looks up the block by its index under the root model; a missing model or block means
            // no chew.
            LifeBlockModel model = creature.rootBlock.Model.ChildWithIndex(lifeBlockIndex);
            if (model != null)
            {
                if (model.lifeBlock != null)
                {
                    model.lifeBlock.Chew(LifeBlock.CreatureSoundType.Eating);
                }
            }
        }

        public void PlaySound(LifeBlock.CreatureSoundType soundType, bool animateMouth, int lifeBlockIndex)
        {
            // The sound type travels as a byte, so each value must fit in one.
            URPC("RPCPlaySound", NetworkReceivers.All, (byte)soundType, animateMouth, lifeBlockIndex);
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RPCPlaySound(byte soundType, bool animateMouth, int lifeBlockIndex)
        {
            if (creature.rootBlock == null)
            {
                return;
            }

            LifeBlockModel model = creature.rootBlock.Model.ChildWithIndex(lifeBlockIndex);
            if (model != null)
            {
                if (model.lifeBlock != null)
                {
                    model.lifeBlock.PlaySound((LifeBlock.CreatureSoundType)soundType, false, false);
                    if (animateMouth)
                    {
                        // Chew is called with the None sound type to move the mouth along with the
                        // sound.
                        model.lifeBlock.Chew(LifeBlock.CreatureSoundType.None);
                    }
                }
            }
        }

        public void ChangeOwnerToServer()
        {
            // Only the server can take ownership; it assigns owner id 0 and marks this side as the
            // owner.
            if (BeardedManStudios.Network.Networking.PrimarySocket.IsServer)
            {
                ServerChangeOwner(0);
                OwnerId = 0;
                IsOwner = true;
            }
        }

        public void Pet(PlayerController player)
        {
            // The active state decides how petting is handled, so frozen or dead creatures can
            // respond differently.
            ActiveStateLogic.Pet(player);
        }

        // Empathy
        void CreateHash()
        {
            // The species hash, alongside the family hash below, comes from the body's
            // classification and is recomputed on each rebuild.
            empathicHash = creature.creatureClassification.SpeciesHash;
        }

        void CreateBroadHash()
        {
            broadEmpathicHash = creature.creatureClassification.FamilyHash;
        }

        protected override int GetAttackRating()
        {
            // Attack rating comes straight from the body's attack points.
            return creature.AttackPoints;
        }

        protected override void SetControllerEditMode(bool active)
        {
            // Entering edit mode freezes the creature, which is the only state in which AllowEdit
            // is true. Leaving it goes to Dead in heart mode and back to AI control otherwise.
            if (active)
            {
                SetActiveState(ControllerState.Frozen);
            }
            else
            {
                if (creature.HeartMode())
                {
                    SetActiveState(ControllerState.Dead);
                }
                else
                {
                    SetActiveState(ControllerState.AIControlled);
                }
            }
        }

        public override void WriteData(BinaryWriter writer)
        {
            // In heart mode nothing is written, not even the base data, so the creature is left
            // out of the save stream entirely.
            if (creature.HeartMode())
            {
                return;
            }

            // Everything after the base data must stay in the order ReadData reads it.
            base.WriteData(writer);

            LifeBlockModel.WriteData(creature.rootBlock.Model, writer);
            empathicIntelligence.WriteData(writer);
            AttributeSystem.WriteData(attributeSystem, writer);    
            writer.Write(creatureNamed);
            if (creatureNamed)
            {
                writer.Write(gameObject.name);
            }
        }

        public static void ReadData(BinaryReader reader)
        {
            // Reads back what WriteData produced, in order: transform, block model, memory,
            // attributes, name flag and an optional name.
            Vector3 pos = Serialization.ReadVector3(reader);
            Quaternion rot = Serialization.ReadQuaternion(reader);
            LifeBlockModel model = LifeBlockModel.ReadData(reader, null);
            Memory memory = Memory.ReadData(reader);
            List<Attribute> attributes = AttributeSystem.ReadData(reader);
            bool namedCreature = reader.ReadBoolean();
            string name = null;
            if(namedCreature) {
                 name = reader.ReadString();
            }

            // Memory and attributes are applied in the factory callback, after the new controller
            // exists.
            App.EntityFactory.InstantiateCreature(model, pos, rot, true, creatureController =>
            {
                creatureController.empathicIntelligence.LoadMemory(memory);
                creatureController.attributeSystem.SetAttributeFromArray(attributes.ToArray());
            }, name);
        }

        public bool ValidInteraction()
        {
            // Only an item-holding creature can be interacted with.
            if (HoldingItem)
            {
                return true;
            }

            return false;
        }

        public bool AutoInteraction
        {
            get {
                return false;
            }
        }

        public string InteractionText
        {
            get {
                return "Press E to grab ball";
            }
        }

        public void Interact(IInteractionController sender)
        {
            // Sends the requester's networked id; only the side that owns the creature and holds
            // an item acts on it.
            RPC("RequestPickUp", sender.NetworkedObject.NetworkedId);
        }

        [BeardedManStudios.Network.SimpleNetworkedMonoBehavior.BRPC]
        void RequestPickUp(ulong senderNetworkedId)
        {
            if (this != null)
            {
                if (IsOwner && HoldingItem)
                {
                    // The item in slot 0 and its durability go to the requester through the global
                    // RPC. The slot is then emptied and EquipedItemId cleared, so HoldingItem
                    // turns false on all peers.
                    App.GlobalRPC.PickedUpItem(senderNetworkedId, 0, inventory.GetItemAtSlot(0).ItemId, inventory.GetItemAtSlot(0).Durability);
                    inventory.inventoryItems[0].ConfigureItem(0, 0, 0);
                    EquipedItemId = 0;
                }
            }
        }

        void OnDestroy()
        {
            base.OnDestroy();
            // Balances the increment in Awake.
            App.ChunkManager.loadedCreatures--;
        }

        public void NameCreature(string name)
        {
            gameObject.name = name;
            // The flag makes WriteData save the object's name; without it the name is dropped on
            // save.
            creatureNamed = true;
        }

        IEntity ICreature.Entity
        {
            get {
                // Exposes the base Entity through the ICreature interface.
                return this.Entity;
            }
        }
    }

    /// <summary>
    /// Lets behavior tree tasks share one controller reference; SetValue casts, so a value of
    /// another type throws InvalidCastException.
    /// </summary>
    [System.Serializable]
    public class SharedCreatureController : BehaviorDesigner.Runtime.SharedVariable
    {
        [SerializeField]
        private CreatureController mValue;
        public CreatureController Value { get { return mValue; } set { mValue = value; } }
        public override object GetValue() { return mValue; }
        public override void SetValue(object value) { mValue = (CreatureController)value; }
        public override string ToString() { return mValue == null ? "null" : mValue.ToString(); }
    }

    /// <summary>
    /// The list counterpart of SharedCreatureController, for tasks that share several creatures at
    /// once.
    /// </summary>
    [System.Serializable]
    public class SharedCreatureControllerList : BehaviorDesigner.Runtime.SharedVariable
    {
        [SerializeField]
        private List<CreatureController> mValue;
        public List<CreatureController> Value { get { return mValue; } set { mValue = value; } }
        public override object GetValue() { return mValue; }
        public override void SetValue(object value) { mValue = (List<CreatureController>)value; }

        public override string ToString()
        {
            return mValue == null ? "null" : mValue.ToString();
        }

        /// <summary>
        /// Wraps the same list instance rather than a copy, so later changes to the list show
        /// through the variable.
        /// </summary>
        public static implicit operator SharedCreatureControllerList(List<CreatureController> value)
        {
            SharedCreatureControllerList variable = new SharedCreatureControllerList();
            variable.SetValue(value);
            return variable;
        }
    }
}
