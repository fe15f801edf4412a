/*
 * Drives a player character as a state machine: Awake builds one state object per ControllerState,
 * and landing, damage, inventory and animation events go to whichever state is active. Each Update
 * sets the water flags, reads the animator's current state into flags and pushes movement values
 * into animator parameters. The owner's fixed step samples stamina and energy to start the
 * breathing, stomach and drowning coroutines. Movement turns the command into a target speed and
 * rotation and hands the resulting velocity to the motor. Mounting and dismounting a creature both
 * go through one RPC that reparents the player and moves creature ownership; WriteData and
 * ReadData must keep the same field order.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using jalbevik.creatures.client;
using jalbevik.creatures.items;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.entity.state;
using jalbevik.creatures.client.ui;

using BeardedManStudios.Network;

using DarkTonic.MasterAudio;
		
namespace jalbevik.creatures.entity
{
	public partial class PlayerController : Controller
	{
	
	    #region variables
	    [SerializeField]
	    public PlayerController.Settings settings;
	    
	    [SerializeField]
	    public PlayerAnalytics playerAnalytics;
	    
    	public bool ikLook = false;
    	
		/// <summary>
		/// Static and shared by every player instance; nothing in this class reads it, because
		/// sprint speed here comes from settings.sprintSpeed.
		/// </summary>
		public static float PlayerSprintSpeed = 10f;
		
		[System.NonSerialized]
		public CreatureController ControlledCreature;	
		[System.NonSerialized]
		public LifeBlock attachedSaddleBlock = null;
		
		[System.NonSerialized]
		public InputController input;
		
		[System.NonSerialized]
		public RagdollHelper ragdoll;
		[System.NonSerialized]
		public Animator animator;
		
		public CapsuleCollider CollisionCollider;
		public CapsuleCollider BlockMovementCollider;

		/// <summary>
		/// Each value except Unset is an index into the States array that Awake fills. Spawn is 0
		/// and Dead is 15, which is why that array has 16 slots.
		/// </summary>
		public enum ControllerState
		{
			Unset = -1,
	        Spawn,
	        Default,
	        Throw,
	        Place,
	        Scratch,
	        Swing,
	        Pickup,
	        WarmupCast,
	        Cast,
	        LightTorch,
	        Eat,
	        PullSlingshot,
	 		BlowDart,
			Hit,
			Dying,
			Dead,
		}
		
		/// <summary>
		/// Full-path hashes, including the layer and sub-state machine prefix, because
		/// SetupAnimationBools compares them against AnimatorStateInfo.fullPathHash.
		/// </summary>
		public static int groundedIdleState = Animator.StringToHash("Base.Grounded.Idle");
		public static int groundedTurnOnSpotState = Animator.StringToHash("Base.Grounded.TurnOnSpot");
		public static int groundedWalkRunState = Animator.StringToHash("Base.Grounded.WalkRun");
		public static int rideState = Animator.StringToHash("Riding.Idle");

        public static int forwardSpeedFloat = Animator.StringToHash("ForwardSpeed");
        public static int lateralSpeedFloat = Animator.StringToHash("LateralSpeed");
        public static int directionFloat = Animator.StringToHash("Direction");
        public static int angularSpeedFloat = Animator.StringToHash("AngularSpeed");
        
        public static int onGroundBool = Animator.StringToHash("OnGround");
        public static int jumpLegFloat = Animator.StringToHash("JumpLeg");
        public static int fatiguedFloat = Animator.StringToHash("FatiguedMultiplier");
        public static int verticalSpeedFloat = Animator.StringToHash("VerticalSpeed");
        
        public static int treadingWaterBool = Animator.StringToHash("TreadingWater");
        public static int underWaterBool = Animator.StringToHash("UnderWater");
        
        /// <summary>
        /// Forward direction at the end of the previous FPS-mode Movement call; the change from it
        /// to the current forward gives the signed turn angle.
        /// </summary>
        private Vector3 lastForward;

        /// <summary>
        /// The NetSync animation fields below are only written on the owner in UpdateAnimator.
        /// Remote copies receive them and feed the same values to their own animator.
        /// </summary>
        [NetSync]
        private float forwardSpeed;
        [NetSync]
        private float lateralSpeed;
        [NetSync]
        private float verticalSpeed;
        [NetSync]
        private float jumpLeg;
        [NetSync]
        private float animationDirection;
        [NetSync]
        private float angularSpeed;
        /// <summary>
        /// On non-owners a change of this value calls OnGroundChanged, which replays the land or
        /// airborne transition on the remote copy's active state.
        /// </summary>
        [NetSync ("OnGroundChanged", NetworkCallers.Others)]
        public bool OnGround;
        
        [NetSync(NetSync.Interpolate.False)]
        public Vector3 CameraPosition;
        [NetSync(NetSync.Interpolate.False)]
        public Quaternion CameraRotation;
        
        /// <summary>
        /// These flags are rebuilt every Update by SetupAnimationBools from animator layer 0 and
        /// gate turning, speed damping and sprinting.
        /// </summary>
        [System.NonSerialized]
        public bool inTransition;
        [System.NonSerialized]
        public bool inIdle;
        [System.NonSerialized]
        public bool inTurn;
        [System.NonSerialized]
        public bool inWalkRun;
        [System.NonSerialized]
        public bool aboutToTurn;
        [System.NonSerialized]
        public float animNormalizedTime;
        
		/// <summary>
		/// Fixed value, set again in Awake, that GetAttackRating returns.
		/// </summary>
		private int attackRating = 15;
		
		public ControllerState ActiveState
		{
			get { return (ControllerState)ActiveControllerStateLocal; }
		}
		
		public void SetActiveState(ControllerState state)
		{
			base.SetActiveState((int)state);
		}
		
		/// <summary>
		/// Hides the base property so the active state can be called with the PlayerState methods
		/// such as Land, Flinch and ToggleInventory.
		/// </summary>
		private new PlayerState ActiveStateLogic
		{
			get { return (PlayerState)base.ActiveStateLogic; }
		}
		
		/// <summary>
		/// Owner maps stamina to this in OwnerFixedUpdate: 1 at full stamina, rising to 2.5 when it
		/// is empty.
		/// </summary>
		[NetSync]
		float fatiguedAnimSpeed = 1f;
		
		[System.NonSerialized]
		public Transform leftFoot;
		[System.NonSerialized]
		public Transform rightFoot;

        // Physics and timing.
        bool underWater = false;
        bool waistDeepInWater = false;
        float staminaNormalized;
        /// <summary>
        /// The coroutine fields below double as running flags: each is non-null while its coroutine
        /// runs, which stops a second copy from starting.
        /// </summary>
        IEnumerator PlayBreathingSoundRoutine;
        float energyNormalized;
        IEnumerator PlayStomachEmptySoundRoutine;
        IEnumerator DrownRoutine;
        
        float lastSoundTime;
        
        /// <summary>
        /// A sentinel of -1 lets the first crush register once Time.time is past zero.
        /// </summary>
        const float lastCrushedTime_DefultTime = -1;
        float lastCrushedTime = lastCrushedTime_DefultTime;
        IEnumerator layerWeightsRoutine;
        
        public static int RightArmLayer = 2;
        
		public bool editMode = false;
		
        #endregion
		
       #region override overlay methods
		
		/// <summary>
		/// GameModeChanged runs before the states exist, so it must only touch motor and
		/// attributes, not ActiveStateLogic.
		/// </summary>
		protected new void Awake()
		{
			base.Awake();
			
			this.playerAnalytics = new PlayerAnalytics();
			
			this.entityType = EntityType.Player;
			
			animator = GetComponentInChildren<Animator>();
			
			// Root motion is off, so Movement always sets the rotation from the command itself.
			animator.applyRootMotion = false;
			
			ragdoll = GetComponentInChildren<RagdollHelper>();
			
			input = GetComponent<InputController>();		
			
			GameModeChanged();
			
			States = new PlayerState[16];
			States[(int)ControllerState.Spawn] = new PlayerSpawnState(this);			
			States[(int)ControllerState.Default] = new PlayerState(this);
			States[(int)ControllerState.Throw] = new PlayerThrowState(this);
			States[(int)ControllerState.Hit] = new PlayerHitState(this);
			States[(int)ControllerState.Pickup] = new PlayerPickUpState(this);
			States[(int)ControllerState.Place] = new PlayerPlaceState(this);
			States[(int)ControllerState.Scratch] = new PlayerScratchState(this);
			States[(int)ControllerState.Eat] = new PlayerEatState(this);
			States[(int)ControllerState.Swing] = new PlayerSwingState(this);
			States[(int)ControllerState.Cast] = new PlayerCastState(this);
			States[(int)ControllerState.WarmupCast] = new PlayerWarmupCastState(this);
			States[(int)ControllerState.LightTorch] = new PlayerLightTorchState(this);
			States[(int)ControllerState.PullSlingshot] = new PlayerSlingshotDrawState(this);
			States[(int)ControllerState.BlowDart] = new PlayerBlowDartState(this);
			States[(int)ControllerState.Dying] = new PlayerDyingState(this);
			States[(int)ControllerState.Dead] = new PlayerDeadState(this);

			attackRating = 15;
			
			leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
			rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
			
			motor.OnCrushed += Crushed;
			
			// The right arm layer starts with no influence; BlendLayer is the only code here that
			// raises its weight.
			animator.SetLayerWeight(RightArmLayer, 0f);
		}
		
		/// <summary>
		/// This runs after Awake, so the animator is already cached for the hand bone lookup.
		/// </summary>
		protected void Start()
		{
			inventory.EquippedItem.SetMountPoint(
				animator.GetBoneTransform(HumanBodyBones.RightHand));
		}
		
		protected override void NetworkStart()
		{
			base.NetworkStart();
			
			SetActiveState(ControllerState.Spawn);
						
			// Name tags are created only for other players' characters, and only after the local
			// player exists.
			if (!IsOwner)
			{
				StartCoroutine(UnityUtils.WaitForLocalPlayerToInstantiate( () => {
					NameTag.CreateNameTag(this);
				}));
			}
			
			ChangeName();
			
			CreateHash();
			CreateBroadHash();
			
			// Registers with the chunk streamers; OnDestroy removes the same transform from the
			// same streamers, and only the owner uses the ambient sound one.
			App.ChunkManager.ModelStreamer.AddPlayer(transform);
			App.ChunkManager.TerrainStreamer.AddPlayer(transform);
			
			if(IsOwner) {
				App.ChunkManager.AmbientSoundStreamer.AddPlayer(transform);
			}
		}
		
		public void ChangeName()
		{
			if (IsOwner)
			{
				// Owner only, sent to all receivers buffered, so players who join later also
				// receive the current name.
				RPC("RPCPlayerName", NetworkReceivers.AllBuffered,  App.Settings.PlayerName);		
				
				OwningPlayer.SetName(App.Settings.PlayerName);					
			}
		}
		
		[BRPC]
		void RPCPlayerName(string n)
		{
			this.name = n;
		}
		
		public override void OfflineStart()
		{
			base.OfflineStart();
			
			SetActiveState(ControllerState.Spawn);
		}

	    /// <summary>
	    /// Owned attack and movement colliders switch together with the base controller; riding
	    /// disables only BlockMovementCollider.
	    /// </summary>
	    public void SetControllerActive(bool controllerActive)
		{
			CollisionCollider.enabled = controllerActive;
			BlockMovementCollider.gameObject.SetActive(controllerActive);
			
			base.SetControllerActive(controllerActive);
		} 
		
		protected override void Update()
		{
			base.Update();
			
			// Underwater is judged at the head, waist deep at a point 0.55 above the feet. With a
			// height of 2 and water level 10, underWater holds below y 8.45 and waistDeepInWater
			// below 9.45.
			underWater = transform.position.y + characterController.height - 0.45f < App.WaterLevel;
			waistDeepInWater = transform.position.y + 0.55f < App.WaterLevel;
				
			// Animator state flags must be read before UpdateAnimator, which uses inTurn, inIdle
			// and inWalkRun to pick damping.
			SetupAnimationBools();
			
		    UpdateAnimator();
		    
		    if(Command.toggleInventory) {
				ActiveStateLogic.ToggleInventory();
		    }
		}
		
		protected override void OwnerFixedUpdate() 
		{
			base.OwnerFixedUpdate();
			
			// The main camera pose is sampled on the owner and synced without interpolation.
			CameraPosition = Camera.main.transform.position;
			CameraRotation = Camera.main.transform.rotation;
			
		    staminaNormalized = attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Stamina);
			fatiguedAnimSpeed = Mathf.Lerp(2.5f, 1f, staminaNormalized);
			
			// Breathing starts below 25% stamina, but PlayBreathingSound keeps running until
			// stamina reaches 75% or the player goes under water.
			if(staminaNormalized < 0.25f && PlayBreathingSoundRoutine == null)
			{
				PlayBreathingSoundRoutine = PlayBreathingSound();
				StartCoroutine(PlayBreathingSoundRoutine);
			}
			
			energyNormalized = attributeSystem.GetNormalizedValue (AttributeSystem.AttributeType.Energy);
					
			if(energyNormalized < 0.25f && PlayStomachEmptySoundRoutine == null) 
			{
				PlayStomachEmptySoundRoutine = PlayStomachGrumbleSound();
				StartCoroutine(PlayStomachEmptySoundRoutine);
			}
			
			// Drowning exists only in Adventure mode. Surfacing stops and clears the routine, so
			// the 20 second grace period starts over on the next dive.
			if(App.GameplayMode == App.GameplayType.Adventure) 
			{
				if(underWater && DrownRoutine == null) 
				{	
					DrownRoutine = DrownCheck();
					StartCoroutine(DrownRoutine);
				}
				else if(!underWater && DrownRoutine != null) 
				{
					StopCoroutine(DrownRoutine);
					DrownRoutine = null;
				}
			}
			
			// Hover speed limit drops from 10 to 5 while under water.
			motor.maxHoverSpeed = underWater ? 5f : 10f;	
		}
		
		public override void FaceDirection(Vector3 dir, float time, System.Action callback)
		{
			// While riding, facing requests are ignored because the player is parented to the
			// saddle.
			if(ControlledCreature == null) {
				base.FaceDirection(dir, time, callback);
			}
		}
		
		IEnumerator PlayBreathingSound() 
		{		
			while(staminaNormalized < 0.75f && !underWater) 
			{
				MasterAudio.PlaySound3DFollowTransformAndForget("HeavyBreathing", transform);
				
				// Breaths come faster the lower stamina is: 0.65 s apart at empty, 2 s at full,
				// and 1.0 s at 0.25.
				float delay = Mathf.Lerp(0.65f, 2f, staminaNormalized);
				yield return new WaitForSeconds(delay);
			}
			
			PlayBreathingSoundRoutine = null;
		}
		
		IEnumerator PlayStomachGrumbleSound() 
		{		
			while(energyNormalized < 0.25f) 
			{
				MasterAudio.PlaySound3DFollowTransformAndForget("TummyGrumble", transform);
				
                // Grumble interval grows with energy, from 5 s at empty to 30 s at full.
                float delay = Mathf.Lerp(5f, 30f, energyNormalized);
				yield return new WaitForSeconds(delay);
			}
			
			PlayStomachEmptySoundRoutine = null;
		}
		
		IEnumerator DrownCheck() 
		{
			// After 20 s of continuous submersion this deals 10 damage every second until
			// OwnerFixedUpdate stops it.
			yield return new WaitForSeconds(20);
			
			while(true) 
			{
				TakeDamage(null, 10, false);
				yield return new WaitForSeconds(1);
			}
		}


        // Animation and movement logic.
		public override void Movement()
		{
			// Vertical motion is dropped, so horizontalVelocityMagnitude, used by speed, stamina,
			// turning and footsteps, is ground speed only.
			Vector3 movementVelocity = motor.MovementVelocity;
			movementVelocity.y = 0;
			
			horizontalVelocityMagnitude = movementVelocity.magnitude;
	
            ConvertMoveInput();
            
            SetupMovementSpeed();
            
            // Waist-deep water forces hover mode with a low jump. Outside water, hover is only
            // cleared when neither edit mode nor Creative mode wants it.
            if(waistDeepInWater) {				
				motor.hoverMode = true;
				motor.jumpHeight = 1;
			}
			else {
				if(!editMode && App.GameplayMode != App.GameplayType.Creative) {
				
					motor.hoverMode = false;
				}
				
				if(editMode) {
					motor.jumpHeight = 0.25f;
				}
				else {
					motor.jumpHeight = 2;
				}
			}

            if (Command.FPSMode)
            {
            	// The cross product's y sign gives the turn's handedness. Turning right gives a
            	// positive direction and turning left a negative one.
            	Vector3 crossVec = Vector3.Cross(lastForward, transform.forward);
            	
                 direction = Vector3.Angle(lastForward, transform.forward) * ((crossVec.y < 0) ? -1 : 1);
                 
                 // With no move input on either axis, the angle is scaled by 50, so a 2° look
                 // change gives a direction of 100.
                 if(forwardAmount < 0.01f && forwardAmount > -0.01f &&
				  lateralAmount < 0.01f && lateralAmount > -0.01f)
                 {
                 	
                 	direction *= 50;
                 	
                 }
                 
                 lastForward = transform.forward;
            }
            else
            {	
                ApplyExtraTurnRotation();
            }
		
			
			if (!animator.applyRootMotion)
            {
            	if(Command.FPSMode) {
           			// FPS mode snaps to the commanded rotation. Otherwise the rotation moves 10%
           			// of the way toward it each call, so it eases in.
           			transform.localRotation = Command.rotation;
            		
            	}
            	else {
           			transform.localRotation = Quaternion.Slerp(transform.localRotation, Command.rotation, 0.1f);
            	
            	}
            }
			
            // Body velocity comes from the animator's damped speed parameters rather than from the
            // raw command, so the motor follows the same easing the animation shows.
            float forwardSpeed = animator.GetFloat(forwardSpeedFloat);
            float lateralSpeed = animator.GetFloat(lateralSpeedFloat);
            
			motor.InputMoveVelocity = transform.forward * forwardSpeed + transform.right * lateralSpeed;
			
			animationDirection = direction;
		}
		
		/// <summary>
		/// Picks a target speed from sprint, walk and jog commands, drains stamina while sprinting
		/// and eases speedMagitude toward the target.
		/// </summary>
		protected void SetupMovementSpeed()
		{
			float targetSpeed;		
			bool canSprint = false;
			Attribute stamina = attributeSystem.GetAttribute(AttributeSystem.AttributeType.Stamina);
			// Sprinting needs stamina and energy above zero and the player not waist deep. In FPS
			// mode the move input must also point mostly forward (dot above 0.3), so sprinting
			// sideways or backward falls back to jogging.
			if(stamina.CurrentValue > 0 && !waistDeepInWater && attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Energy) > 0) 
			{
				if(Command.FPSMode)
				{
					canSprint = Vector3.Dot(Command.moveInput, Vector3.forward) > 0.3;					
				}
				else
				{
					canSprint = true;
				}
			}
			
			if (Command.sprint && !inTurn && canSprint)
			{
				targetSpeed = settings.sprintSpeed;
				movementSpeed = MovementSpeed.Sprinting;
			}
			else if (Command.walk)
			{
				targetSpeed = settings.walkSpeed;
				movementSpeed = MovementSpeed.Walking;
			}
			else
			{
				targetSpeed = settings.jogSpeed;
				movementSpeed = MovementSpeed.Jogging;
			}
			
			if(waistDeepInWater) 
			{
				// Wading cuts every gait by a quarter; a 3.5 jog becomes 2.625.
				targetSpeed *= 0.75f;
			}		

			
			if(App.GameplayMode != App.GameplayType.Creative)
			{
				// Drain scales with actual ground speed: at speed 7 and the default burn rate of
				// 1.25, stamina drops 8.75 per second. Recharge is off only while sprint is held,
				// the player is moving above 0.1 and grounded.
				float staminaDecrease = horizontalVelocityMagnitude * settings.sprintingStaminaBurnRate;
							
				if(Command.sprint && horizontalVelocityMagnitude > 0.1f && motor.Grounded)
				{
	                stamina.RechargeOn = false;
	                stamina.Decrease(staminaDecrease * Time.deltaTime);
				}
				else
				{
					stamina.RechargeOn = true;
				}			
			}
			
			// Exponential approach, so the snaps below keep speed from hovering just short of the
			// gait value. When jogging, 3.45 snaps to 3.5. When walking, anything under 1.1
			// becomes 1. When sprinting, anything over 6.9 becomes 7.
			speedMagitude = Mathf.Lerp(speedMagitude, targetSpeed, Time.deltaTime * settings.sprintAcceleration);

			if(speedMagitude < settings.walkSpeed+0.1f && movementSpeed == MovementSpeed.Walking) {
				speedMagitude = settings.walkSpeed;
			}
			
			if(speedMagitude > settings.jogSpeed-0.1f && speedMagitude < settings.jogSpeed+0.1f && movementSpeed == MovementSpeed.Jogging) {
				speedMagitude = settings.jogSpeed;
			}
			
			if(speedMagitude > settings.sprintSpeed-0.1f && movementSpeed == MovementSpeed.Sprinting) {
				speedMagitude = settings.sprintSpeed;
			}			
		}
		
	    private void SetupAnimationBools()
	    {           
 			// get the current state
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo nextStateInfo = animator.GetNextAnimatorStateInfo(0);
            
            inTransition = animator.IsInTransition(0);
            inIdle = stateInfo.fullPathHash == PlayerController.groundedIdleState;
  	        inTurn = stateInfo.fullPathHash == PlayerController.groundedTurnOnSpotState; 
  	        aboutToTurn = nextStateInfo.fullPathHash == PlayerController.groundedTurnOnSpotState; 
  	        inWalkRun = stateInfo.fullPathHash == PlayerController.groundedWalkRunState;

  	        animNormalizedTime = stateInfo.normalizedTime;
	    }
	    
	    void ApplyExtraTurnRotation()
	    {	
	    	// Extra turning is skipped while rotation is overridden or a turn-on-spot animation is
	    	// playing or about to play, so the two do not add together.
	    	if(OverrideRotation || aboutToTurn || inTurn) 
	    	{
	    		return;
	    	}
	    		    		
	    	
	        // help the character turn faster (this is in addition to root rotation in the animation)
			float turnSpeed = 0;
			// Above jog speed, turn rate falls from movingTurnSpeed toward sprintMovingTurnSpeed
			// as speed nears sprint speed. With the defaults, speed 5.25 gives 180 + (15 − 180) ×
			// 0.75 = 56.25° per second.
			if(horizontalVelocityMagnitude > settings.jogSpeed) 
			{
	        	turnSpeed = Mathf.Lerp(settings.movingTurnSpeed, settings.sprintMovingTurnSpeed, horizontalVelocityMagnitude / settings.sprintSpeed);
			}
			else 
			{
				turnSpeed = Mathf.Lerp(settings.stationaryTurnSpeed, settings.movingTurnSpeed, forwardAmount);				
			}
	        transform.Rotate(0, turnAmount * turnSpeed * Time.deltaTime, 0);
	    }
	
		private void UpdateAnimator()
		{
		  // Only the owner computes these values; others use the values received through NetSync.
		  if(IsOwner)
		  {
		  	forwardSpeed = forwardAmount * speedMagitude;
		  	lateralSpeed = lateralAmount * speedMagitude;	
		  	verticalSpeed = motor.MovementVelocity.y;
		  	
		  	// The divisor is clamped between directionResponseTime and 1, so standing still gives
		  	// 2.5 times the direction at 0.4, and at 8.75 or faster the divisor is 1.
		  	angularSpeed = animationDirection / 
		  		Mathf.Clamp(settings.directionResponseTime * horizontalVelocityMagnitude / settings.jogSpeed, settings.directionResponseTime, 1);
		  }

        // update the animator parameters
        float angularSpeedDampTime = (inWalkRun || inTransition) ? settings.anguarSpeedDampTime : 0;
        
        // The very large damp time all but freezes the Direction parameter during turn-on-spot, so
        // the turn animation keeps the angle it started with.
        float directionDamp = (inTurn || aboutToTurn) ? 1000000 : 0;
        
        float speedDampTime_ = settings.speedDampTime;
        
        // Above jog speed, speed parameters ease ten times slower, unless turning. In idle they
        // change at once.
        if(horizontalVelocityMagnitude > settings.jogSpeed && !inTurn) {
        	speedDampTime_ *= 10;
        }
        else if(inIdle) {
        	speedDampTime_ = 0;
        }
        
        animator.SetFloat(PlayerController.angularSpeedFloat, angularSpeed, angularSpeedDampTime, Time.deltaTime);
        animator.SetFloat(PlayerController.directionFloat, animationDirection, directionDamp, Time.deltaTime);
        animator.SetFloat(PlayerController.forwardSpeedFloat, forwardSpeed, speedDampTime_, Time.deltaTime);
        animator.SetFloat(PlayerController.lateralSpeedFloat, lateralSpeed, speedDampTime_, Time.deltaTime);
        animator.SetFloat(PlayerController.verticalSpeedFloat, verticalSpeed);
        
        animator.SetBool(PlayerController.underWaterBool, underWater);
        
        // Treading water means partly in water and off the ground. Under water it is always off,
        // and the separate underWater bool takes over.
        if(!underWater) {
        	animator.SetBool(PlayerController.treadingWaterBool, inWater && !motor.Grounded); 
        }
        else {
        	animator.SetBool(PlayerController.treadingWaterBool, false); 
        }
        

		if(inWalkRun) {
			// The run cycle is shifted by runCycleLegOffset. The sign of jumpLeg marks the leading
			// leg (+ in the first half, − in the second), and its size is the ground speed.
			float runCycle =
                Mathf.Repeat(animNormalizedTime + settings.runCycleLegOffset, 1);
			
            if(IsOwner) {
                  jumpLeg = (runCycle < 0.5f ? 1 : -1) * horizontalVelocityMagnitude;
            }
            animator.SetFloat(PlayerController.jumpLegFloat, jumpLeg);
            
            // Footsteps fire in two windows per cycle, 0.1–0.2 and 0.6–0.7. PlayFootStepSound
            // ignores calls within 0.1 s of the last sound, so a window usually yields one step.
            if((runCycle > 0.6f && runCycle < 0.7f) || (runCycle > 0.1f && runCycle < 0.2f)) 
            {  
         		PlayFootStepSound(jumpLeg);
            }
        }

        animator.SetFloat(PlayerController.fatiguedFloat, fatiguedAnimSpeed);
	}
	
	private void PlayFootStepSound(float foot) 
	{
        if(lastSoundTime > Time.time-0.1f) 
        {
        	return;
        }
         
        lastSoundTime = Time.time;
       	
       	Vector3 footPosition;
       	
       	// Negative jumpLeg plays at the left foot; zero or positive plays at the right.
       	if(foot < 0) 
       	{
	        footPosition = leftFoot.position;	
        }
        else 
		{
	        footPosition = rightFoot.position;	
		}
       
        // Footstep sounds play only while the motor stands on a terrain-layer platform. The sound
        // group is chosen from the surface under the foot, and volume grows with speed: half of
        // sprint speed gives volume 0.5.
        if(motor.ActivePlatform != null && motor.ActivePlatform.gameObject.layer == LayerMask.NameToLayer(App.Layers.Terrain)) 
        { 
			string soundType = "Footstep" + TerrainSurface.SoundGroupForTerrain(footPosition);
			if (soundType != null)
			{
				
				MasterAudio.PlaySound3DAtVector3AndForget(soundType, footPosition, Velocity.magnitude / settings.sprintSpeed);
				// Splash particles appear when the player is in water but shallower than waist
				// deep.
				if(inWater && !waistDeepInWater) 
				{
					App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.WaterSplash, footPosition, transform.rotation);
				}
			}		
		}
	}
	
	public void BlendLayer(int layerIndex, float value, float speed)
	{
	    // One routine field serves all layers, so a new blend stops any blend still running, even
	    // on another layer.
	    if (layerWeightsRoutine != null) 
	    {
	        StopCoroutine(layerWeightsRoutine);
	    }
	   
	    layerWeightsRoutine = BlendLayer_CR(layerIndex, value, speed);
	    StartCoroutine(layerWeightsRoutine);
	}
	
	IEnumerator BlendLayer_CR(int layerIndex, float value, float speed)
	{
		float layerWeight;
		
		do
		{
	        layerWeight = Mathf.Lerp(animator.GetLayerWeight(layerIndex), value, Time.deltaTime * speed);
	        
	        // Lerp only nears the target, so values within 0.001 snap to it. The loop then ends on
	        // the exact equality check.
	        if (layerWeight > value-0.001f && layerWeight < value+0.001f) 
	        {
	        	layerWeight = value;
	        }
	 
	        animator.SetLayerWeight(layerIndex, layerWeight);
	        
	        yield return null;
		} while(layerWeight != value);
	}
	
	/// <summary>
	/// Animation event hooks forward to the active state, so each action state decides what the
	/// event means.
	/// </summary>
	public void AnimationInteractionEvent() 
	{
		ActiveStateLogic.AnimationInteractionEvent();
	}
	
	public void AnimationSoundEvent() 
	{
		ActiveStateLogic.AnimationSoundEvent();
	}
	
	protected override  void Airbourne()
    {
    	// Landing and airborne changes are ignored while riding. Setting OnGround starts the same
    	// transition on remote copies through OnGroundChanged.
    	if(ControlledCreature == null) 
    	{
    		OnGround = false;
		    ActiveStateLogic.Airbourne();
    	}
    }
    
    protected override void Land(float verticalSpeed) 
    {
    	if(ControlledCreature == null) 
    	{
    		// The landing speed is stored in the synced field first, so OnGroundChanged on other
    		// clients passes the same value to Land.
    		this.verticalSpeed = verticalSpeed;
    		OnGround = true;
		    ActiveStateLogic.Land(verticalSpeed);
		}
    }
    
    private void OnGroundChanged()
    {
		if(OnGround)
		{
			ActiveStateLogic.Land(verticalSpeed);
		}
		else
		{	  
		    ActiveStateLogic.Airbourne();
		}
    }
    
    protected override void TookDamage(float damage, IEntity aggressor, bool fall)
    {     
    	// Fall damage deals its harm without the flinch animation.
    	if(!fall) 
    	{	
		    ActiveStateLogic.Flinch();
    	}
    }
    
    void Crushed() 
    {
    	// Crushing is rate limited to one 20 damage hit per second, however often the motor
    	// reports it.
    	if(Time.time - lastCrushedTime > 1) 
    	{
			TakeDamage(null, 20, false);
			lastCrushedTime = Time.time;
		}
    }

	/// <summary>
	/// Runs on the local player. It stops and resets the motor, disables the movement-blocking
	/// collider and clears the animation speeds, then sends the RPC that does the parenting on
	/// every client.
	/// </summary>
	public void MountCreature(CreatureController creatureController, LifeBlock saddleBlock)
	{	
		Command.interact = false;
		
		ControlledCreature = creatureController;

		motor.InputMoveVelocity = Vector3.zero;
	
        motor.Reset(Vector3.zero);
		
		motor.MotorOn = false;
		motor.MoveOnPlatforms = false;
		
		BlockMovementCollider.enabled = false;
			
		angularSpeed = direction = lateralSpeed = forwardSpeed = 0;
		
		// Stamina recharge is forced on, because SetupMovementSpeed may have switched it off mid
		// sprint.
		attributeSystem.SetRecharge(AttributeSystem.AttributeType.Stamina, true);
		
		App.Cam.SetPivot(Vector3.up);
			
		App.Cam.mouseLook.clampHorzontalRotation = true;		
		
		RPC("RPC_SetRiding", true, creatureController.NetworkedId, saddleBlock.Model.index);
	 
	    App.GlobalRPC.PetCreature(creatureController, this);
	    
	    playerAnalytics.rideStartTime = Time.time;
	}
	
	[BRPC]
	void RPC_SetRiding(bool active, ulong creatureId, int lifeblockIndex)
	{

		// The creature is looked up by network id. When none is found, the mount branch does
		// nothing, but the dismount branch still detaches the player.
		SimpleNetworkedMonoBehavior snmb = SimpleNetworkedMonoBehavior.Locate(creatureId);
		CreatureController creatureController = null;
		if(snmb)
		{
			creatureController = (CreatureController)snmb;
		}
		
		if(active && creatureController != null)
		{		
			// The saddle is found as the creature's child block with the sent index. If its
			// LifeBlock is not present, the player stays unparented, but ownership may still
			// change.
			LifeBlockModel lifeBlockModel = creatureController.Creature.rootBlock.Model.ChildWithIndex(lifeblockIndex);
			
			if(lifeBlockModel.lifeBlock != null)
			{
				// The network transform is off while parented, so the mount point drives the
				// position instead of synced world positions.
				UseNetworkTransform = false;
			
				transform.parent = lifeBlockModel.lifeBlock.helper.mountPoint;
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				
				lifeBlockModel.lifeBlock.AttachedPlayer = this;
				attachedSaddleBlock = lifeBlockModel.lifeBlock;
				
				ActiveStateLogic.Land(0);
				
				animator.CrossFade(rideState, 0.1f, 0);
			}
		    
		    // Only the creature's current owner hands it to this player's owner, with control
		    // switched to PlayerControlled.
		    if (creatureController.IsOwner) 
		    {
		    	creatureController.SetActiveState(CreatureController.ControllerState.PlayerControlled);
				creatureController.ChangeOwner(OwnerId);
			}
		}
		else if (!active)
		{
			if(attachedSaddleBlock != null)
			{
				attachedSaddleBlock.AttachedPlayer = null;
			}
			attachedSaddleBlock = null;
			transform.parent = null;		
			
			UseNetworkTransform = true;
			
			animator.CrossFade(groundedIdleState, 0.1f, 0);

			// Only the server takes the creature back and returns it to AI control.
			if(creatureController != null && Networking.PrimarySocket.IsServer) {
				creatureController.ChangeOwnerToServer();
				creatureController.SetActiveState(CreatureController.ControllerState.AIControlled);
			}
		}
	}

	
	public void DismountCreature()
	{
		Command.interact = false;
		
		// The player is unparented before the camera and motor are reset, keeping its world pose;
		// pitch and roll from the saddle are then cleared.
		transform.SetParent(null, true);
       
        if(Command.FPSMode) 
		{
			App.Cam.mouseLook.ResetCharacterRotation(
				Quaternion.Euler(0, App.Cam.CameraTransform.parent.rotation.eulerAngles.y, 0));
       	 	
			App.Cam.CameraTransform.parent.localRotation = Quaternion.identity;
		}
            
        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
	
		BlockMovementCollider.enabled = true;
		
		motor.ResetPlatform();
		motor.MotorOn = true;
		motor.MoveOnPlatforms = true;
		
		App.Cam.SetPivot(Vector3.up * 2);
		
		App.Cam.mouseLook.clampHorzontalRotation = false;
		
		// When no creature was controlled, MaxValue is sent as the id, along with int.MaxValue as
		// the block index.
		ulong creatureId = ulong.MaxValue; // set an impossible owner
		
		if(ControlledCreature != null)
		{

			// The motor starts with the creature's velocity, so the player keeps its momentum.
			// This must happen before ControlledCreature is cleared below.
			motor.Reset(ControlledCreature.Velocity);

			creatureId = ControlledCreature.NetworkedId;
		}
		
		RPC("RPC_SetRiding", false, creatureId, int.MaxValue);
		
		ControlledCreature = null;			
		
		// Ride length is whole seconds since MountCreature stored rideStartTime.
		Analytics.Track("creatureRidden",  new System.Collections.Generic.Dictionary<string, object>() {
			{ "timeLength", Mathf.RoundToInt(Time.time - playerAnalytics.rideStartTime) },
			{ "gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime) },
			{ "gameMode", App.GameplayTypeInt },
			{ "steamID", Analytics.steamID },
		});
	}
    
    void CreateHash()
    {
    	if(IsOwner) 
    	{
    		// The owner sends a per-device hash built from the device identifier and player name,
    		// and each receiver stores it in empathicHash.
    		RPC("RPC_CreateHash", SystemInfo.deviceUniqueIdentifier + "_" + App.Settings.PlayerName);
		}
    }
    
    [BRPC]
    void RPC_CreateHash(string hash)
    {
    	empathicHash = hash;
    }
    
    void CreateBroadHash()
    {
    	// Every player shares the same broad hash, set locally with no RPC.
    	broadEmpathicHash = "player";
    }
    
    #endregion
    
    public override bool PickUpItem(int itemId, float durability)
    {
    	bool pickedUp = base.PickUpItem(itemId, durability);
    	
    	if(pickedUp) 
    	{
    		// The pickup animation plays only from the Default state, so an action already under
    		// way is not cut short.
    		if(ActiveState == ControllerState.Default)
    		{
				SetActiveState(ControllerState.Pickup);
    		}
    		
    		// Onboarding progress counts only pickups by the local player, and lifeblock items
    		// count separately.
    		if(App.LocalPlayer == this) 
    		{
    			if(App.GameData.ItemManager.GetItemById(itemId).logicType == ItemLogicType.LifeBlock) 
    			{
    				App.Onboarding.PickupLifeblock();
    			}
    			else 
    			{
    				App.Onboarding.PickupItem();
    			}
    		}
    	}
    	
    	return pickedUp;
    }
    
    protected override void SetControllerEditMode(bool active)
    {
		editMode = active;

    	// Hover on jump is on in edit mode or Creative. Entering edit mode in the air starts
    	// hovering at once.
    	motor.SetHoverWhenJump(active || App.GameplayMode == App.GameplayType.Creative);
    	inventory.EquippedItem.EditMode(active);
    	
    	if(active && !motor.Grounded) 
    	{
			motor.hoverMode = true;
    	}
    }
    
    public void GameModeChanged()
    {
		// Energy drains in every mode but Creative. Creative also makes health recharge and stop
		// diminishing; other modes leave health settings unchanged here.
		motor.SetHoverWhenJump(App.GameplayMode == App.GameplayType.Creative);
		attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, App.GameplayMode != App.GameplayType.Creative);
		
		if(App.GameplayMode == App.GameplayType.Creative) 
		{
			attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, true);
			attributeSystem.SetDiminish(AttributeSystem.AttributeType.Health, false);
		}
    }
	
	protected override int GetAttackRating()
	{
		return attackRating;
	}
	
	#region ByteSerializable override methods
	
	/// <summary>
	/// The order written here must match ReadData: the base record, then the hash, inventory and
	/// attributes. ReadData expects the base record to begin with position and rotation.
	/// </summary>
	public override void WriteData(BinaryWriter writer)
	{
		base.WriteData(writer);
		
		writer.Write(EmpathicHash);	
		
		Inventory.WriteData(inventory, writer);
		AttributeSystem.WriteData(attributeSystem, writer);
	}
	
	/// <summary>
	/// Everything is read from the stream first, because the player is created through a callback.
	/// The callback then applies the stored inventory, hash and attributes to the new instance.
	/// </summary>
	public static void ReadData(BinaryReader reader)
	{
		Vector3 position = Serialization.ReadVector3(reader);
		Quaternion rotation = Serialization.ReadQuaternion(reader);
		
		string empathicHash = reader.ReadString();
		List<InventoryItem> items = Inventory.ReadData(reader);
		List<Attribute> attributes = AttributeSystem.ReadData(reader);
		
		App.EntityFactory.InstantiatePlayer(position, rotation, delegate (PlayerController player) {
			player.inventory.SetInventoryFromArray(items.ToArray());
			
			player.empathicHash = empathicHash;
			player.attributeSystem.SetAttributeFromArray(attributes.ToArray());
		});
	}
	
	#endregion
	
	public override void Disconnect()
	{
		// The camera mode is switched off only for the local player, and an active edit orb leaves
		// edit mode before base teardown.
		if(this == App.LocalPlayer) 
		{
			App.Cam.ToggleMode(false);
		}		
		
		if(editOrb != null) 
		{
			editOrb.SetEditModeActive(false);
		}
		
		base.Disconnect();
	}
	
	/// <summary>
	/// Undoes the streamer registration from NetworkStart, using the same owner-only rule for
	/// ambient sound.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		App.ChunkManager.ModelStreamer.RemovePlayer(transform);
		App.ChunkManager.TerrainStreamer.RemovePlayer(transform);
		
		if(IsOwner) {		
			App.ChunkManager.AmbientSoundStreamer.RemovePlayer(transform);
		}
	}

   #region player controller settings
   
   	[System.Serializable]
   	public class Settings
    {
        /// <summary>
        /// Turn speeds are degrees per second, since ApplyExtraTurnRotation multiplies them by
        /// deltaTime.
        /// </summary>
        public float stationaryTurnSpeed = 90.0f;
        public float movingTurnSpeed = 180f;
        public float sprintMovingTurnSpeed = 15f;
        
        public float jumpRepeatDelayTime = 0.25f;
        
        /// <summary>
        /// A fraction of one run cycle added to the animation time before footstep and leading-leg
        /// timing is taken.
        /// </summary>
        public float runCycleLegOffset = 0.2f;
        
        /// <summary>
        /// Gait speeds also set the bands that SetupMovementSpeed snaps to and the speed thresholds
        /// for turning, damping and footstep volume.
        /// </summary>
        public float walkSpeed = 1f;
        public float jogSpeed = 3.5f;
        public float sprintSpeed = 7f;
        public float sprintAcceleration = 5f;
        public float hitMovementSpeedPenalty = 0.5f;
        
        public float speedDampTime = 0.1f;
        /// <summary>
        /// Lower bound of the divisor for AngularSpeed; smaller values make standing turns report
        /// larger angular speed.
        /// </summary>
        public float directionResponseTime = 0.4f;
                
        public float anguarSpeedDampTime = 0.25f;
        
        public float rotationOverrideSpeed = 0.3f;
        
        /// <summary>
        /// Stamina lost per unit of ground speed per second while sprinting.
        /// </summary>
        public float sprintingStaminaBurnRate = 1.25f;
        
        
    }
    
   #endregion
   
   /// <summary>
   /// Per-player counters kept in memory. rideStartTime is written on mount and read on dismount
   /// for the ride-length event.
   /// </summary>
   [System.Serializable]
   public class PlayerAnalytics
   {
		public int itemThrowCount;
		public int itemPickupCount;
		public int itemUsedCount;
		public int itemPlacedCount;
		public int itemCraftedCount;
		public int daysCompleted;
		public int nightsCompleted;
		public int breakableBroken;
		public int eggsBroken;
		public int whistleCommandGivenCount;
		public int whistleCommandReceivedCount;
		public int fedCreatureCount;
		public int playerDiedCount;
		public float rideStartTime;
   }
}
}
