/*
 * Drives a networked character body. Awake gathers the motor, character controller, attributes and
 * inventory and registers the entity with the chunk manager, and OnDestroy undoes that
 * registration. Tick work runs only once a state has been entered and the controller is active.
 * The owner's fixed update steps the motor, the active State and the equipped item, then publishes
 * velocity and clears one-shot commands, while every copy runs FixedUpdate and a matching
 * LateUpdate. The owner decides the state index, equipped item id and hostile entity, and remote
 * copies follow, while subclasses supply movement, landing and damage responses.
 */
using BeardedManStudios.Network;
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.entity.state;
using jalbevik.creatures.items;
using Holoville.HOTween;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using jalbevik.creatures.client;

namespace jalbevik.creatures.entity
{
    public abstract class Controller : NetworkedMonoBehavior, IOrbEntity, IEntity, IInteractionController
    {
        public enum MovementSpeed
        {
            Walking,
            Jogging,
            Running,
            Sprinting
        }

        [System.NonSerialized]
        new public Transform transform;
        [System.NonSerialized]
        public UnityEngine.CharacterController characterController;
        [System.NonSerialized]
        public CharacterMotor motor;
        [System.NonSerialized]
        public AttributeSystem attributeSystem;
        /// <summary>
        /// True while a FaceDirection tween controls the rotation; further FaceDirection calls are
        /// ignored until the tween's completion handler clears it.
        /// </summary>
        [System.NonSerialized]
        public bool OverrideRotation = false;
        [System.NonSerialized]
        public Inventory inventory;
        [System.NonSerialized]
        public List<IInteraction> interactions;

        public MovementSpeed movementSpeed;
        protected string empathicHash;
        protected string broadEmpathicHash;

        #region Active State Controller

        private bool controllerActive;
        public bool ControllerActive { get { return controllerActive; } }

        /// <summary>
        /// Switches the motor and the Unity CharacterController along with the flag, so an inactive
        /// controller neither moves through them nor runs any of the per-tick logic in this class.
        /// </summary>
        public void SetControllerActive(bool controllerActive)
        {
            this.controllerActive = controllerActive;
            motor.enabled = controllerActive;
            motor.MotorOn = controllerActive;
            characterController.enabled = controllerActive;
        }

        #endregion

        #region Equipped Item Source

        /// <summary>
        /// Synced to other peers only; each remote copy mirrors the owner's equip through
        /// RemoteEquipItem when the new value arrives.
        /// </summary>
        [NetSync("EquippedItemIdChanged", NetworkCallers.Others)]
        public int EquipedItemId = 0;

        private void EquippedItemIdChanged()
        {
            inventory.EquippedItem.RemoteEquipItem(EquipedItemId);
        }

        #endregion

        #region States

        [NetSync]
        protected Vector3 velocity;
        public State[] States;
        /// <summary>
        /// Index into States of the state this copy has actually entered; -1 means none yet and
        /// blocks every update method.
        /// </summary>
        protected int ActiveControllerStateLocal = -1;
        /// <summary>
        /// Networked copy of the state index. Only the owner writes it, and the change callback
        /// runs on every peer including the owner, where SetActiveState returns early because the
        /// local index already matches.
        /// </summary>
        [NetSync("ControllerStateChanged", NetworkCallers.Everyone)]
        protected int ActiveControllerState = -1;

        /// <summary>
        /// Valid only while ActiveControllerStateLocal is not -1; every caller checks that first.
        /// </summary>
        protected State ActiveStateLogic { get { return States[ActiveControllerStateLocal]; } }

        public ControllerCommand Command;

        protected float horizontalVelocityMagnitude;    // The current horizontal speed of the character
        protected float forwardAmount;        	// What is the current amount that the character should be moving forward
        protected float lateralAmount;        	// What is the current amount that the character should be moving sideways
        protected float direction;              // The direction the creature is working toward
        protected float turnAmount;             // How much the character is turning        
        protected float speedMagitude;

        /// <summary>
        /// Ignores indices outside 0..States.Length-1, so an unset or out-of-range synced value
        /// never indexes the array.
        /// </summary>
        private void ControllerStateChanged()
        {
            if (ActiveControllerState > -1 && ActiveControllerState < States.Length)
                SetActiveState(ActiveControllerState);
        }

        /// <summary>
        /// Exits the old state before entering the new one, so only one state is entered at a time.
        /// Example: switching from 0 to 2 on the owner calls States[0].OnExit, writes 2 to the
        /// synced field, then calls States[2].OnEnter; remote peers repeat the switch through
        /// ControllerStateChanged.
        /// </summary>
        protected void SetActiveState(int newState)
        {
            if (ActiveControllerStateLocal == newState)
                return;

            if (ActiveControllerStateLocal != -1)
                ActiveStateLogic.OnExit();

            if (newState != -1)
            {
                if (IsOwner)
                    ActiveControllerState = newState;

                ActiveControllerStateLocal = newState;
                ActiveStateLogic.OnEnter();
            }
        }

        #endregion

        #region OnOwnerUpdate

        public delegate void OnOwnerUpdateDelegate();
        public OnOwnerUpdateDelegate OnOwnerUpdate;

        /// <summary>
        /// Keeps the character inside the playable box: x or z beyond ±1000, or y above 200, snaps
        /// it back to the last position that passed. Example: x = 1000.5 restores lastGoodPosition,
        /// while x = 999 stores the current position as the new fallback. Until some position has
        /// passed, the fallback is the default Vector3.zero.
        /// </summary>
        protected override void OwnerUpdate()
        {

            // If controller is active and state has been established
            if (ActiveControllerStateLocal != -1 && controllerActive)
            {
                // Check if the Player has gone somewhere bad
                if (transform.position.x > 1000 || transform.position.x < -1000 || transform.position.z > 1000 || transform.position.z < -1000)
                    transform.position = lastGoodPosition;
                else if(transform.position.y > 200)
                    transform.position = lastGoodPosition;
                else
                    lastGoodPosition = transform.position;
            }
        }

        #endregion

        #region OnOwnerFixedUpdate

        public delegate void OnFixedUpdateDelegate();
        public OnFixedUpdateDelegate OnFixedUpdate;

        protected override void OwnerFixedUpdate()
        {
            // If controller is active and state has been established
            if (ActiveControllerStateLocal != -1 && controllerActive)
            {
                // Update velocity
                motor.MotorUpdate();

                // Decays external move input toward zero; each call removes a Time.deltaTime share
                // of what remains, so a step of 0.02 keeps 98%.
                motor.InputMoveVelocity = Vector3.Lerp(motor.InputMoveVelocity, Vector3.zero, Time.deltaTime);

                ActiveStateLogic.OwnerUpdate();

                // Update the equipped item
                inventory.EquippedItem.OwnerUpdate();

                // Update from key commands
                if (Command.interact)
                    Interact();

                // Callbacks run after the state and item updates. The velocity copied afterwards
                // into the synced field is what remote peers read through Velocity, and one-shot
                // commands are cleared last so each press is seen in a single owner tick.
                if (OnOwnerUpdate != null)
                    OnOwnerUpdate();

                // Copy velocity to sended value
                velocity = motor.MovementVelocity;

                // Reset all commands that should only update temprarily
                Command.itemInteract1 = Command.itemInteract2 = Command.drop = Command.interact = false;
            }
        }

        #endregion

        #region Global Updates

        public delegate void OnLateUpdateDelegate();
        public OnLateUpdateDelegate OnLateUpdate;

        /// <summary>
        /// Runs on every peer. It flags that a physics step happened, so LateUpdate does its work
        /// at most once per fixed step, and it applies the hotbar selection from Command on each
        /// step.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (ActiveControllerStateLocal != -1 && controllerActive)
            {
                updateFrame = true;
                ActiveStateLogic.FixedUpdate();

                // Update Inventory
                inventory.SelectHotbarIndex(Command.hotbarSelectedIndex);

                // Update the equipped item
                inventory.EquippedItem.FixedUpdate();

                if (OnFixedUpdate != null)
                    OnFixedUpdate();
            }
        }

        private bool updateFrame = false;

        /// <summary>
        /// Splashes fire only on transitions. The first frame below App.WaterLevel plays the heavy
        /// landing sound, and the first frame back above plays the impact sound, each with a splash
        /// particle. This check runs even while the controller is inactive.
        /// </summary>
        protected virtual void Update()
        {
            if (ActiveControllerStateLocal != -1 && controllerActive)
            {
                inventory.EquippedItem.Update();
            }
            bool isInWater = FindWater();

            if (!inWater && isInWater != false)
            {
                inWater = true;
                MasterAudio.PlaySound3DFollowTransformAndForget("HeavyLandingWater", transform, 1f);
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.WaterSplash, transform.position, transform.rotation);
            }
            else if (inWater && !isInWater)
            {
                inWater = false;
                MasterAudio.PlaySound3DFollowTransformAndForget("ImpactWater", transform, 1f);
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.WaterSplash, transform.position, transform.rotation);
            }
        }

        private LayerMask waterCheckLayerMask;

        /// <summary>
        /// Only height matters: any position below App.WaterLevel counts as in water.
        /// </summary>
        private bool FindWater()
        {
            if (transform.position.y < App.WaterLevel)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Skipped on render frames with no FixedUpdate since the last LateUpdate, so late work for
        /// the state and item follows physics steps rather than frame rate.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (ActiveControllerStateLocal != -1 && controllerActive && updateFrame)
            {
                updateFrame = false;
                inventory.EquippedItem.LateUpdate();
                ActiveStateLogic.LateUpdate();

                if (OnLateUpdate != null)
                    OnLateUpdate();
            }
        }

        /// <summary>
        /// Notifies the state, turns off any edit orb this controller is inside, and removes the
        /// chunk manager entry Awake added.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ActiveControllerStateLocal != -1)
                ActiveStateLogic.OnDestroy();
            if (editOrb != null)
                editOrb.SetEditModeActive(false);

            App.ChunkManager.entities.Remove(this);
        }

        #endregion

        #region Rotation Methods

        public void FaceDirection(Vector3 dir, float time = 0.3f) { FaceDirection(dir, time, null); }

        /// <summary>
        /// Only the horizontal part of dir counts, and a vertical or zero vector returns at once.
        /// The tween eases the rotation over time seconds on fixed-update steps.
        /// </summary>
        public virtual void FaceDirection(Vector3 dir, float time, Action callback)
        {
            dir.y = 0;
            if (dir == Vector3.zero)
                return;

            Quaternion look = Quaternion.LookRotation(dir, Vector3.up);
            if (!OverrideRotation)
            {
                OverrideRotation = true;

                TweenParms parms = new TweenParms().Prop("rotation", look)
                    .Ease(EaseType.EaseInOutSine)
                    .UpdateType(UpdateType.FixedUpdate)
                    .OnComplete(() => { TweenComplete(); if (callback != null) callback(); });

                HOTween.To(transform, time, parms);
            }
        }

        private void TweenComplete()
        {
            OverrideRotation = false;
        }

        #region Move Testing

        /// <summary>
        /// In FPS mode the input maps straight to forward and sideways amounts. Otherwise the
        /// world-space input becomes a turn in radians, a forward amount clamped to 0..1, and a
        /// signed direction in degrees whose sign comes from the cross product. Example: facing +z
        /// with input +x gives local move (1,0,0), so turnAmount is π/2, forwardAmount is 1, the
        /// cross product's y is 1, and direction is +90.
        /// </summary>
        protected void ConvertMoveInput()
        {
            if (Command.FPSMode)
            {
                forwardAmount = Command.moveInput.z;
                lateralAmount = Command.moveInput.x;
            }
            else
            {
                // convert the world relative moveInput vector into a local-relative
                // turn amount and forward amount required to head in the desired
                // direction.
                Vector3 move = transform.InverseTransformDirection(Command.moveInput);
                turnAmount = Mathf.Atan2(move.x, move.z);
                forwardAmount = Mathf.Clamp(move.magnitude, 0, 1f);
                lateralAmount = 0f;

                // With lateralAmount just zeroed and forwardAmount never negative, this amounts to
                // forwardAmount > 0.01; smaller inputs leave direction at 0.
                if (forwardAmount > 0.01f || forwardAmount < -0.01f || lateralAmount > 0.01f || lateralAmount < -0.01f)
                {
                    Vector3 dir = Vector3.Cross(transform.forward, Command.moveInput);
                    direction = Vector3.Angle(transform.forward, Command.moveInput) * (dir.y >= 0 ? 1 : -1);
                }
                else
                {
                    direction = 0;
                }

            }
        }

        #endregion

        #endregion

        #region Interaction Methods

        /// <summary>
        /// With auto pickup on, a sender whose exact type is ItemEntity is picked up at once
        /// instead of being listed, and subclasses are listed like any other sender. Duplicates are
        /// ignored, and the hotbar prompt shows only for the owned local player.
        /// </summary>
        public void AddInteraction(IInteraction sender)
        {
            if (Command.autoItemPickup && sender.GetType() == typeof(ItemEntity))
                sender.Interact(this);
            else if (!interactions.Contains(sender))
            {
                interactions.Add(sender);
                if (App.LocalPlayer == this && IsOwner)
                {
                    if (sender.InteractionText != null)
                        App.UI.Hotbar.SetHotbarText(sender.InteractionText);
                }
            }
        }

        /// <summary>
        /// The hotbar prompt is dismissed only for the owned local player, and only if the sender
        /// had interaction text.
        /// </summary>
        public void RemoveInteraction(IInteraction sender)
        {
            if (interactions.Contains(sender))
            {
                interactions.Remove(sender);
                if (App.LocalPlayer == this && IsOwner)
                {
                    if (sender.InteractionText != null)
                        App.UI.Hotbar.DismissHotbarText(2);
                }
            }
        }

        /// <summary>
        /// Null entries are removed first, then the list is sorted by distance to this controller
        /// and the nearest entry is interacted with.
        /// </summary>
        protected virtual void Interact()
        {
            Command.interact = false;
            interactions.RemoveAll(i => ObjectUtility.IsNullOrDestroyed(i));

            if (interactions.Count > 0)
            {
                interactions.Sort(delegate (IInteraction t1, IInteraction t2)
                {
                    return Vector3.Distance(t1.transform.position, transform.position).CompareTo(Vector3.Distance(t2.transform.position, transform.position));
                });

                interactions[0].Interact(this);
            }
        }

        #endregion

        #region Pick up Items

        public virtual bool PickUpItem(int itemId, float durability)
        {
            return inventory.PickUpItem(itemId, durability);
        }

        #endregion

        #region Generic Controller Methods


        public float Health
        {
            get
            {
                return attributeSystem.GetValue(AttributeSystem.AttributeType.Health);
            }
        }

        [NonSerialized]
        public bool LastDamageFromFall;

		/// <summary>
		/// Only the owner applies damage; other peers ignore the call. Non-fall damage marks the
		/// aggressor as hostile on all peers, and LastDamageFromFall is set before health is
		/// decreased and TookDamage is called.
		/// </summary>
		public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
        {
            if (IsOwner)
            {
                if(!fall)
                    SetHostileEntity(aggressor);

                LastDamageFromFall = fall;
                attributeSystem.Decrease(AttributeSystem.AttributeType.Health, damage);
                TookDamage(damage, aggressor, fall);
            }
        }

        #endregion

        #region Attach Abstract Methods

        public abstract void Movement();
        protected abstract void Airbourne();
        protected abstract void Land(float verticalSpeed);
        protected abstract void TookDamage(float damage, IEntity aggressor, bool fall);
        protected abstract int GetAttackRating();

        #endregion

        #region Entity Interface

        IEntity hostileEntity;
        public IEntity HostileEntity { get { return hostileEntity; } }
        public int HostileEntityInteractionId = 0;
        /// <summary>
        /// Sends the aggressor's networked id to all peers, or ulong.MaxValue when there is none or
        /// it is destroyed, so every copy agrees on the hostile entity.
        /// </summary>
        public void SetHostileEntity(IEntity hostileEntity)
        {
            if (!ObjectUtility.IsNullOrDestroyed(hostileEntity))
            {
                RPC("RPC_SetHostileEntity", NetworkReceivers.All, hostileEntity.NetworkedObject.NetworkedId);
            }
            else
            {
                RPC("RPC_SetHostileEntity", NetworkReceivers.All, ulong.MaxValue);
            }
        }

        /// <summary>
        /// Each peer resolves the id locally. A new aggressor gets a fresh interaction id and
        /// restarts the five-second reset. Further hits from the same aggressor change nothing, so
        /// the timer counts from the last change of aggressor. If no object is found, the field is
        /// cleared and the timer is left alone.
        /// </summary>
        [SimpleNetworkedMonoBehavior.BRPC]
        public void RPC_SetHostileEntity(ulong hostileEntityNetworkedId)
        {
            var hostileEntityNetworkedMonoBehavior = NetworkedMonoBehavior.Locate(hostileEntityNetworkedId);
            if (hostileEntityNetworkedMonoBehavior != null)
            {
                var hostileEntityLocal = jalbevik.creatures.entity.Entity.GetEntity(hostileEntityNetworkedMonoBehavior.gameObject);
                if (hostileEntity != hostileEntityLocal)
                {
                    hostileEntity = hostileEntityLocal;
                    HostileEntityInteractionId = creatures.ai.CreatureAI.GetUniqueInteractionId();
                    ResetHostileEntity();
                }
            }
            else
                hostileEntity = null;
        }

        System.Collections.IEnumerator ResetHostileEntityRoutine;

        /// <summary>
        /// Stops any pending reset before starting a new one, so only one timer is live. After five
        /// seconds it clears the hostile entity on all peers through SetHostileEntity(null).
        /// </summary>
        private void ResetHostileEntity()
        {
            if (ResetHostileEntityRoutine != null)
                StopCoroutine(ResetHostileEntityRoutine);

            ResetHostileEntityRoutine = ResetHostileEntityCR();
            StartCoroutine(ResetHostileEntityRoutine);
        }

        private System.Collections.IEnumerator ResetHostileEntityCR()
        {
            yield return new WaitForSeconds(5);
            SetHostileEntity(null);
        }

        public string EmpathicHash { get { return empathicHash; } }
        public string BroadEmpathicHash { get { return broadEmpathicHash; } }
        public EntityType EntityType { get { return entityType; } }
        protected EntityType entityType;

        public int AttackRating { get { return GetAttackRating(); } }
        public float CuriosityRating { get { return inventory.EquippedItem.currentItem.curiosityRating; } }
        public Vector3 Velocity { get { return velocity; } }

        public string Name { get { return gameObject.name; } }
        public IEntity Entity { get { return this; } }

        #endregion

        #region Awake and Init

        private Vector3 lastGoodPosition;

        /// <summary>
        /// Caches components and subscribes Airbourne and Land to the motor's events. The hotbar
        /// index starts at 1 and the state index at -1, so no update runs until a state is set and
        /// the controller is activated.
        /// </summary>
        protected void Awake()
        {
            transform = GetComponent<Transform>();
            motor = GetComponent<CharacterMotor>();
            characterController = GetComponent<UnityEngine.CharacterController>();
            attributeSystem = GetComponent<AttributeSystem>();
            inventory = GetComponent<Inventory>();
            interactions = new List<IInteraction>();

            ActiveControllerStateLocal = -1;

            Command = new ControllerCommand();
            Command.hotbarSelectedIndex = 1;
            Command.rotation = Quaternion.identity;

            motor.OnAirbourne += Airbourne;
            motor.OnLand += Land;

            App.ChunkManager.entities.Add(this);

            waterCheckLayerMask = LayerMaskExtensions.Create(App.Layers.Terrain, App.Layers.Water, App.Layers.BlockMove, App.Layers.NonblockMove, App.Layers.BlockMoveNoPlacement, App.Layers.TilledGround);
        }

        /// <summary>
        /// Attributes are registered only after networking has been initialised.
        /// </summary>
        protected override void NetworkInitialized()
        {
            base.NetworkInitialized();

            attributeSystem.RegisterSystem();
        }

        #endregion

        #region Edit Mode Orbing

        protected bool inWater = false;
        /// <summary>
        /// Counts overlapping edit orbs. Only the first entry stores the orb and turns edit mode
        /// on, and only the last exit turns it off, so moving between overlapping orbs keeps edit
        /// mode on. editOrb stays the first orb entered.
        /// </summary>
        int orbRefrences = 0;

        [NonSerialized]
        public EditOrbTrigger editOrb;
        public void EnteredEditOrb(EditOrbTrigger orb)
        {
            if (orbRefrences == 0)
            {
                editOrb = orb;
                SetControllerEditMode(true);
            }
            orbRefrences++;
        }

        public void ExitedEditOrb()
        {
            orbRefrences--;
            if (orbRefrences == 0)
            {
                SetControllerEditMode(false);
                editOrb = null;
            }
        }

        protected abstract void SetControllerEditMode(bool active);

        #endregion

        /// <summary>
        /// Writes only the transform; overrides can add more data.
        /// </summary>
        public virtual void WriteData(BinaryWriter writer)
        {
            Serialization.WriteTransform(transform, writer);
        }

        public NetworkedMonoBehavior NetworkedObject
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Explicit interface members return base.transform rather than the shadowing field, so
        /// they work even before Awake has filled it.
        /// </summary>
        Transform IOrbEntity.transform
        {
            get
            {
                return base.transform;
            }
        }

        GameObject IOrbEntity.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        Transform IEntity.transform
        {
            get
            {
                return base.transform;
            }
        }

        GameObject IEntity.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }
}
