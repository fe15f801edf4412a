/*
 * Turns a prefab GameObject into a working building block of a creature or structure, and then
 * drives it. Setup finds the Body child and binds a LifeBlockModel. It then adds the right
 * Attachable component (eye, limb or plain draggable), caches the original materials and the blend
 * shape indices, and wires up collisions. AddToCreature then works out the block's position and
 * rotation relative to its parent block, or to the creature's spring bed, and attaches it.
 * Expressions, chewing, sounds, footsteps, highlighting and hit shakes all act on the same
 * bodyTransform and cached dictionaries afterwards, so Setup must run before any of them; UnSetup
 * removes the components added along the way.
 */
namespace jalbevik.creatures.lifeblock
{
    using jalbevik.creatures.entity;
    using com.jalbevik.practicalik;
    using DarkTonic.MasterAudio;
    using Holoville.HOTween;
    using System;
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine.Rendering;
    
    /// <summary>
    /// One instance lives on the root of every block. The visible meshes, colliders and physics
    /// body hang under a child named Body, which bodyTransform points to once BaseSetup has run.
    /// </summary>
    public class LifeBlock : MonoBehaviour, ICollisionAction
    {
        /// <summary>
        /// The side of its parent a block sits on, decided in GetSide by the sign of the block's
        /// local x offset.
        /// </summary>
        public enum Side { Left, Right };
        /// <summary>
        /// Sound categories; GetSoundGroups maps each one to a list of Master Audio group names.
        /// None is -1 and means no sound, so ChewRoutine skips playback when it gets None.
        /// </summary>
        public enum CreatureSoundType { None = -1, Idle,
            SadIdle,
            AngryIdle,
            ScaredIdle,
            HappyIdle,
            SignalAttack,
            SignalDanger,
            PainGrunt,
            AffectionGroan,
            Hostility,
            Sleeping,
            Eating,
            Sniffing,
            Whine,
            Breath,
            Burp,
            Fart
        }
        
        /// <summary>
        /// Read-only access to the model bound by AssignModel; null until Setup has run.
        /// </summary>
        public LifeBlockModel Model { get { return model; } }
        /// <summary>
        /// Marks a block that is one voxel of a larger body. GetSide, OnDrawGizmos and
        /// CalculateRotation then use VoxelParent, or the nearest non-voxel ancestor, instead of
        /// this block's own axes.
        /// </summary>
        public bool IsVoxel = false;
        [NonSerialized]
        public Creature creature;
        [NonSerialized]
        public Transform bodyTransform;
        [NonSerialized]
        public Attachable Attachable = null;
        [NonSerialized]
        public LifeBlockHelper helper;

        /// <summary>
        /// Replaced in BaseSetup by every collider found under the block, Body and its children
        /// included.
        /// </summary>
        public List<Collider> PhysicalColliders;

        public List<Collider> BlockMovementTriggerColliders;

        /// <summary>
        /// Set in AddToCreature when a structure's downward raycast finds ground below it; nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool IsAttachedToGround = false;
        
        /// <summary>
        /// When true, TakeDamage skips the hit shake and the dust particles.
        /// </summary>
        public bool doNotShake = false;

        /// <summary>
        /// Decides whether this block takes part in ground calculations. Limb parts, neck parts
        /// that have a parent, mouths, and blocks that neither allow attachment nor are feet are
        /// left out; everything else is included. It reads Attachable and Model, so it runs at the
        /// end of AddIKPhysicsScript, after IsPartOfLimb is set.
        /// </summary>
        public void SynthesizeHelperBools()
        {
            // Example: a foot whose data disallows attachment still passes, because IsFoot cancels
            // that clause, while a mouth is always left out whatever its other flags are.
            if (Attachable.IsPartOfLimb || (Attachable.IsPartOfNeck && Attachable.GetComponent<LifeBlock>().Model.parent != null) || (!Model.Data.AllowAttachment && !Model.Data.IsFoot) || Model.Data.IsMouth)
            {
                UseInGroundCalculations = false;
            }
            else
            {
                UseInGroundCalculations = true;
            }
        }

        /// <summary>
        /// Backing field for Model; AssignModel also sets model.lifeBlock back to this, so model
        /// and component can each reach the other.
        /// </summary>
        LifeBlockModel model;

        /// <summary>
        /// Adds a bare LifeBlock to a GameObject and only looks up Body. No model, physics,
        /// materials or blend shapes are set up, and a missing Body is only logged.
        /// </summary>
        public static void InitializeBlock(GameObject go)
        {
            var lb = go.AddComponent<LifeBlock>();
            if (!lb.BaseSetup())
            {
                Debug.Log("No Body Found");
            }
        }

        /// <summary>
        /// Full setup of a prefab that already carries a LifeBlock. The order matters: Body must be
        /// found first because every later step searches under it, and the model must be assigned
        /// before AddIKPhysicsScript reads its data. Returns null when there is no Body child, and
        /// the remaining steps are then skipped.
        /// </summary>
        public static LifeBlock Setup(GameObject go, LifeBlockModel model)
        {
            
            // GetComponent rather than AddComponent, so the prefab must already carry the
            // component; if it doesn't, lb is null and the BaseSetup call throws.
            var lb = go.GetComponent<LifeBlock>();
            if (!lb.BaseSetup())
            {
                return null;
            }

            lb.AssignModel(model);
            lb.AddIKPhysicsScript();
            lb.SetupMaterials();
            // Blend shape caching is skipped when KingdomHash is 2, and BlendShapeIndex then stays
            // null.
            if (model.Data.KingdomHash != 2)
            {
                lb.SetupBlendShapes();
            }
            // If an Animation component exists under the block, expressions play as named clips
            // through PlayFrameAnimation instead of as blend shape fades.
            lb.stateAnimator = lb.GetComponentInChildren<Animation>();
            lb.SetupCollisions();
            return lb;
        }
        
        /// <summary>
        /// Shakes a struck structure block. The body moves half a unit straight away from the
        /// aggressor over 0.075 s, then back to where it started over another 0.075 s, and dark
        /// dust spawns on the side facing the hit. Only structures react, and only while the
        /// aggressor still exists and Body is present. The damage amount, fall and healthRatio are
        /// not read here.
        /// </summary>
        Vector3 shakeReturnPos;

        public void TakeDamage(IEntity aggressor, float damage, bool fall = false, float healthRatio = 0f)
        {
            if (!doNotShake && creature.AttachManager.IsStructure && !ObjectUtility.IsNullOrDestroyed(aggressor) && bodyTransform != null)
            {
                // Stops any shake still running on the body, so two sets of position tweens don't
                // fight over it; a shake that was still running keeps its stored rest position.
                bool midShake = HOTween.IsLinkedTo(bodyTransform);
                HOTween.Kill(bodyTransform);
                if (!midShake)
                {
                    shakeReturnPos = bodyTransform.position;
                }
                // Unit direction from the aggressor to the block. Example: aggressor at (0,0,0)
                // and body at (2,0,0) give (1,0,0), so the body goes out to (2.5,0,0) and comes
                // back to (2,0,0).
                Vector3 hitNormal = (bodyTransform.position - aggressor.transform.position).normalized;
                Vector3 returnPos = shakeReturnPos;
                Vector3 normalPos = returnPos + (hitNormal * 0.5f);

                HOTween.To(bodyTransform, 0.075f,
                    new TweenParms().Prop("position", normalPos).Ease(EaseType.EaseOutSine));
                // The return tween is delayed by exactly the first tween's duration, so the two
                // play back to back without a tween sequence.
                HOTween.To(bodyTransform, 0.075f,
                    new TweenParms().Prop("position", returnPos).Delay(0.075f).Ease(EaseType.EaseInSine));
                // The dust appears one unit from the block root toward the aggressor and points
                // back toward it.
                App.ParticleSpawner.SpawnParticle(
                    jalbevik.creatures.client.ParticleSpawner.ParticleType.DustDark
                    , transform.position - hitNormal
                    , -hitNormal
                    );
            }

        }

        /// <summary>
        /// Tears down what setup and gameplay added: fire components, a looking neck on this block,
        /// the nav obstacle, the chicken-foot drivers and the damage helper on Body. UnHighlight
        /// runs first so the renderers get their cached materials back before anything else is
        /// removed.
        /// </summary>
        public static void UnSetup(LifeBlock lb)
        {
            lb.UnHighlight();
            var fireSpread = lb.gameObject.GetComponent<FireSpread>();
            var fireDamage = lb.gameObject.GetComponent<FireDamage>();
            if (fireSpread)
            {
                GameObject.Destroy(fireSpread);
            }
            if (fireDamage)
            {
                GameObject.Destroy(fireDamage);
            }
            lb.RemoveLookingNeck();

            // Same condition under which AddIKPhysicsScript adds the NavMeshObstacle, so floors,
            // which never get one, are skipped.
            if (lb.Model.Data.IsStructure && !lb.Model.Data.StructureData.IsFloor)
            {
                GameObject.Destroy(lb.gameObject.GetComponent<NavMeshObstacle>());
            }
            // Chicken feet are recognised by the object name prefix; the ChickenFoot drivers on
            // Body/Left and Body/Right were added in AddToCreature and are removed here.
            if (lb.gameObject.name.StartsWith("LifeBlockChickenFoot"))
            {
                ChickenFoot femurLeft = lb.gameObject.transform.FindChild("Body").FindChild("Left").gameObject.GetComponent<ChickenFoot>();
                ChickenFoot femurRight = lb.gameObject.transform.FindChild("Body").FindChild("Right").gameObject.GetComponent<ChickenFoot>();
                GameObject.Destroy(femurLeft);
                GameObject.Destroy(femurRight);
            }

            // Unity runs Destroy at the end of the frame, so every component removed in this
            // method still exists for the rest of the current frame.
            GameObject.Destroy((lb.bodyTransform).gameObject.GetComponent<LifeBlockDamageHelper>());

        }

        /// <summary>
        /// Finds Body and gathers the colliders and the optional helper. Returns false, with
        /// nothing else changed, when Body is missing.
        /// </summary>
        bool BaseSetup()
        {
            // transform.Find with a plain name searches only direct children, so Body must sit
            // directly under the block root.
            bodyTransform = transform.Find("Body");
            if (bodyTransform == null)
            {
                Debug.LogError("Could not find Body transform");
                return false;
            }

            // Builds a new list from the array, replacing whatever list was serialized in the
            // inspector.
            PhysicalColliders = new List<Collider>(GetComponentsInChildren<Collider>());
            helper = gameObject.GetComponent<LifeBlockHelper>();
            return true;
        }

        /// <summary>
        /// Original shared materials per renderer, captured once in SetupMaterials so UnHighlight
        /// can put them back; the keys are the renderers that existed under Body at setup.
        /// </summary>
        Dictionary<MeshRenderer, Material[]> meshMaterials;
        Dictionary<SkinnedMeshRenderer, Material[]> skinnedMeshMaterials;
        /// <summary>
        /// Passing true includes inactive children, so the mirrored variant that SetActiveSide
        /// hides later is cached as well.
        /// </summary>
        void SetupMaterials()
        {
            meshMaterials = new Dictionary<MeshRenderer, Material[]>();
            foreach (var mr in bodyTransform.GetComponentsInChildren<MeshRenderer>(true))
            {
                meshMaterials.Add(mr, mr.sharedMaterials);
            }
            skinnedMeshMaterials = new Dictionary<SkinnedMeshRenderer, Material[]>();
            foreach (var smr in bodyTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                skinnedMeshMaterials.Add(smr, smr.sharedMaterials);
            }
        }


        /// <summary>
        /// Links model and component both ways, then registers an onboarding trigger on this object
        /// for four particular data hash ids, each with the tracking type shown next to it.
        /// </summary>
        void AssignModel(LifeBlockModel model)
        {
            this.model = model;

            model.lifeBlock = this;

            if (model.Data.HashId == 122)
            {
                App.Onboarding.CreateTrigger(transform.gameObject,
                    jalbevik.creatures.client.OnboardingHelperDisplay.TrackingType.BED);
            }
            if (model.Data.HashId == 124)
            {
                App.Onboarding.CreateTrigger(transform.gameObject,
                    jalbevik.creatures.client.OnboardingHelperDisplay.TrackingType.FURNICE);
            }
            if (model.Data.HashId == 113)
            {
                App.Onboarding.CreateTrigger(transform.gameObject,
                    jalbevik.creatures.client.OnboardingHelperDisplay.TrackingType.WORKBENCH);
            }
            if (model.Data.HashId == 121)
            {
                App.Onboarding.CreateTrigger(transform.gameObject,
                    jalbevik.creatures.client.OnboardingHelperDisplay.TrackingType.CHEMSET);
            }
        }

        /// <summary>
        /// Picks the Attachable that fits the block's role. Seeing blocks and mouths get a
        /// DraggableEye, with mouths made kinematic. Limbs get a ForwardLegLimb with three IK node
        /// slots. Everything else gets a Draggable that raycasts only against terrain, and
        /// structures other than floors also get a carving NavMeshObstacle. Components already on
        /// the object are reused and re-enabled rather than added twice, and the shared physics
        /// values and limb registration then apply to whichever Attachable was chosen.
        /// </summary>
        void AddIKPhysicsScript()
        {
            if (Model.Data.CanSee)
            {
                Attachable = (gameObject.GetComponent<DraggableEye>());
                if (Attachable == null)
                {
                    Attachable = gameObject.AddComponent<DraggableEye>();
                }
                Attachable.enabled = true;
            }
            else if (Model.Data.IsMouth)
            {
                // Mouths share the eye component but are made kinematic, unlike eyes.
                Attachable = (gameObject.GetComponent<DraggableEye>());
                if (Attachable == null)
                {
                    Attachable = gameObject.AddComponent<DraggableEye>();
                }
                Attachable.enabled = true;
                (Attachable as DraggableEye).IsKinematic = true;
            }
            else if (Model.Data.IsLimb)
            {
                var limb = gameObject.GetComponent<ForwardLegLimb>();
                // A limb component is added only when none exists and Attachable is still unset,
                // as it is on a first setup of a fresh object.
                if (limb == null && Attachable == null)
                {
                    limb = gameObject.AddComponent<ForwardLegLimb>();
                }
                limb.enabled = true;
                limb.NodeLength = model.Data.LimbData.NodeLength;
                limb.ForceLookRotationWorldUp = model.Data.LimbData.ForceLookRotationUp;
                // Three empty node slots; child blocks fill them by their limbNode index during
                // their own AddIKPhysicsScript.
                limb.nodes = new GameObject[3];
                limb.footLength = Model.Data.LimbData.FootLength;
                
                Attachable = limb;
            }
            else
            {
                if (Model.Data.IsStructure && !model.Data.StructureData.IsFloor)
                {
                    var nobs = gameObject.GetComponent<NavMeshObstacle>();
                    if (nobs == null)
                    {
                        nobs = gameObject.AddComponent<NavMeshObstacle>();
                    }
                    nobs.enabled = true;
                    // The obstacle box takes the structure's width, height and depth. Carving only
                    // while stationary means the nav mesh is re-cut only when the obstacle stops
                    // moving, not on every frame while it moves.
                    nobs.size = new Vector3(Model.Data.StructureData.Width, Model.Data.StructureData.Height, Model.Data.StructureData.Depth);
                    nobs.carving = true;
                    nobs.carveOnlyStationary = true;
                }
                var db = gameObject.GetComponent<Draggable>();
                if (db == null)
                {
                    db = gameObject.AddComponent<Draggable>();
                }
                // Draggable blocks are limited to raycasts against the terrain layer.
                db.Mask = LayerMaskExtensions.Create(new string[] { App.Layers.Terrain });
                Attachable = db;
            }

            // Physics values copied from data; both modifiers are reset to 0, so a reused
            // component doesn't keep values from earlier use.
            Attachable.Body = this.bodyTransform.gameObject;
            Attachable.Mass = Model.Data.Mass;
            Attachable.Rigidity = Model.Data.Rigidity;
            Attachable.RigidityModifyer = 0;
            Attachable.MassModifyer = 0;

            // A limbNode of byte.MaxValue marks a block that is not a limb node. Otherwise the
            // block registers itself into its parent's node array at that index, and the cast
            // throws unless the parent's Attachable is a BaseLimb.
            if (Model.limbNode != byte.MaxValue && Model.parent != null)
            {
                var baseLimb = (BaseLimb)Model.parent.lifeBlock.Attachable;

                baseLimb.nodes [Model.limbNode] = this.gameObject;
                Attachable.IsPartOfLimb = true;
            }

            // Runs last, because IsPartOfLimb has just been set and feeds the decision.
            SynthesizeHelperBools();
        }

        /// <summary>
        /// Hands this block to a CollisionAction on Body if one exists; blocks without one get no
        /// extra collision setup here.
        /// </summary>
        void SetupCollisions()
        {
            CollisionAction colAction = bodyTransform.gameObject.GetComponent<CollisionAction>();
            
            if (colAction)
            {
                colAction.Setup(this);
            }
        }
        /// <summary>
        /// Output of SynthesizeHelperBools; true for blocks that count toward ground calculations.
        /// </summary>
        public bool UseInGroundCalculations = false;

        /// <summary>
        /// Handle of the blend shape coroutine last started by PlayAnimation, kept so it can be
        /// stopped before the next one starts.
        /// </summary>
        IEnumerator blockAnimation;
        /// <summary>
        /// Guards Highlight and UnHighlight, so repeated calls neither swap the materials twice nor
        /// restore them twice.
        /// </summary>
        bool highlighted = false;
        /// <summary>
        /// Receives the collisions passed on by OnCollisionEnter; CharacterControllerCollision
        /// plays the same role for character controller hits.
        /// </summary>
        public Action<Collision> CollisionEnter;

        public Action<ControllerColliderHit> CharacterControllerCollision;

        /// <summary>
        /// Per skinned renderer, the blend shape index that drives each expression state; built by
        /// SetupBlendShapes and read by BlendShapeAnimationRoutine.
        /// </summary>
        Dictionary<SkinnedMeshRenderer, Dictionary<Creature.CreatureAnimationState, int>> BlendShapeIndex;
        
        /// <summary>
        /// Fills BlendShapeIndex by matching lower-cased blend shape names against the keywords
        /// scared, angry, happy, sad, closed and open. A name containing two keywords is registered
        /// under both states. Two shapes on one mesh matching the same keyword make Dictionary.Add
        /// throw an ArgumentException, which stops setup.
        /// </summary>
        void SetupBlendShapes()
        {
            BlendShapeIndex = new Dictionary<SkinnedMeshRenderer, Dictionary<Creature.CreatureAnimationState, int>>();
            SkinnedMeshRenderer[] skinnedMeshRenderers = bodyTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            foreach (var renderer in skinnedMeshRenderers)
            {
                Mesh mesh = renderer.sharedMesh;
                Dictionary<Creature.CreatureAnimationState, int> indexies = new Dictionary<Creature.CreatureAnimationState, int>();

                for (int i = 0; i < mesh.blendShapeCount; i++)
                {
                    string blendShapeName = mesh.GetBlendShapeName(i);

                    if (blendShapeName.ToLower().Contains("scared"))
                        indexies.Add(Creature.CreatureAnimationState.FEARFUL, i);
                    if (blendShapeName.ToLower().Contains("angry"))
                        indexies.Add(Creature.CreatureAnimationState.ANGRY, i);
                    if (blendShapeName.ToLower().Contains("happy"))
                        indexies.Add(Creature.CreatureAnimationState.HAPPY, i);
                    if (blendShapeName.ToLower().Contains("sad"))
                        indexies.Add(Creature.CreatureAnimationState.SAD, i);
                    if (blendShapeName.ToLower().Contains("closed"))
                        indexies.Add(Creature.CreatureAnimationState.EYECLOSED, i);
                    if (blendShapeName.ToLower().Contains("open"))
                        indexies.Add(Creature.CreatureAnimationState.MOUTHOPEN, i);
                }

                BlendShapeIndex.Add(renderer, indexies);
            }

        }

        public PlayerController AttachedPlayer;
        public GameObject body;
        public GameObject lod;
        /// <summary>
        /// For voxel blocks, the block whose axes give forward, up and sides. It must be set
        /// whenever IsVoxel is true, because OnDrawGizmos and GetSide read it without a null check.
        /// </summary>
        public LifeBlock VoxelParent;
        public GameObject tutorialDisplay;

        /// <summary>
        /// Editor gizmos for voxel blocks: a red line shows VoxelParent's forward and a cyan line
        /// its up, both drawn from this block's position.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (IsVoxel)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.position, transform.position + VoxelParent.transform.forward);
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(transform.position, transform.position + VoxelParent.transform.up);
            }
        }

        /// <summary>
        /// Places this block and attaches it to a creature. A root block, one with no parent model,
        /// attaches to the creature's MainSpringBed with identity rotation. A child attaches to its
        /// parent block at the model's offset: structures are rotated by orientation plus quarter
        /// turns, and other blocks by CalculateRotation. The creature's scale and rotation are
        /// cleared first, so all placement maths runs in unscaled, unrotated space, and the size
        /// factor is put back at the end.
        /// </summary>
        public void AddToCreature(Creature creature)
        {

            // Cleared before any TransformPoint below; otherwise the offsets would be scaled by
            // the creature's current size.
            creature.transform.parent.localScale = Vector3.one;
            creature.transform.rotation = Quaternion.identity;

            GameObject parentGameObject;
            Vector3 parentPosition;
            Quaternion blockRotation;
            if (model.parent == null)
            {
                // The root block defines the creature's frame, so its inherited axes are plain
                // world up and world forward.
                model.localInheritedUp = Vector3.up;
                model.localInheritedForward = Vector3.forward;
                parentGameObject = creature.MainSpringBed.gameObject;
                parentPosition = creature.MainSpringBed.gameObject.transform.position;
                blockRotation = Quaternion.identity;


            }
            else
            {

                parentGameObject = model.parent.lifeBlock.gameObject;
                // The child's position is the model's local offset, turned into world space
                // through the parent block.
                parentPosition = parentGameObject.transform.TransformPoint(model.offsetFromParentToChildLocal);

                if (model.Data.IsStructure)
                {
                    // Structures look along the orientation as seen by the creature's plane block,
                    // and keep world up as their up.
                    blockRotation = Quaternion.LookRotation(creature.GetPlaneBlock().transform.TransformDirection(model.orientation), Vector3.up);

                    // For structures the offset is used directly as a world position, replacing
                    // the transformed point computed above.
                    parentPosition = model.offsetFromParentToChildLocal;
                    // rotationAroundOrientation counts quarter turns about up; for example, 3 adds
                    // 270 degrees.
                    blockRotation *= Quaternion.AngleAxis(model.rotationAroundOrientation * 90f, Vector3.up);


                    RaycastHit h = new RaycastHit();
                    // The ray starts at the block's position and reaches down one unit plus half
                    // the structure's height, checking layer 16 only. Example: a structure of
                    // height 2 probes 2 units below.
                    LayerMask lm = LayerMaskExtensions.Create(new int[] { 16 });

                    if (Physics.Raycast(parentPosition, Vector3.up*-1f, out h, 1f + (model.Data.StructureData.Height * 0.5f), lm))
                    {
                        IsAttachedToGround = true;
                            Debug.Log("ATTACHED TO AGROUND");
                        var go = transform.FindChild("GroundSupport");
                        if (go != null)
                            go.gameObject.SetActive(true);
                    }
                    else
                    {
                        Debug.Log("ATTACHED TO AGROUND NOT!");
                    }
                }
                else
                {
                // Non-structure children take their rotation from the parent transform, the hit
                // orientation and the data flags; see CalculateRotation for the order in which
                // these apply.
                CalculateRotation(parentGameObject.transform, model.orientation, out blockRotation, Model.Data.UseParentUp, false, Model.Data.ReorientToParent, Model.parent.lifeBlock.transform.forward, Model.parent.lifeBlock.transform.up, Model.parent.lifeBlock.IsVoxel, Model.parent);
                }

            }

            // The attach manager is passed on only when the creature has one.
            if ((creature.AttachManager != null))
            {
                Attachable.AttachManager = creature.AttachManager;
            }
            // The quarter turns are passed to Attach in radians, so one turn is PI/2. Structures
            // pass them in the last argument and other blocks in the one before it, and only
            // non-structures switch their colliders on here.
            if (model.Data.IsStructure)
            {
                Attachable.Attach(parentGameObject, parentPosition, blockRotation, 0, model.rotationAroundOrientation * Mathf.PI * 0.5f);
            }
            else
            {

                Attachable.Attach(parentGameObject, parentPosition, blockRotation, model.rotationAroundOrientation * Mathf.PI * 0.5f, 0);
                Attachable.SetColliders(true);
            }
            Attachable.CalculateAttachmentAttributes(parentGameObject);

            // A root block becomes the creature's rootBlock and the centre of the spring bed.
            if (model.parent == null)
            {
                creature.rootBlock = this;
                creature.MainSpringBed.SetCentron(gameObject);
            }
            else
            {
                // The parent's inherited axes go from parent-local to world space and then into
                // this block's local space. This reads the parent's already-computed axes, so
                // parents must be added before their children.
                model.localInheritedUp = Attachable.transform.InverseTransformDirection(model.parent.lifeBlock.transform.TransformDirection(model.parent.localInheritedUp));
                model.localInheritedForward = Attachable.transform.InverseTransformDirection(model.parent.lifeBlock.transform.TransformDirection(model.parent.localInheritedForward));

            }
            Attachable.SetupInheritedUp(model.localInheritedUp, model.localInheritedForward);
            if (helper != null)
            {
                // Mirrored blocks show only the left or right variant, depending on which side of
                // the parent they landed. Eyes then point their eyeball and forward markers at the
                // variant that is now visible.
                if (helper.Mirroring)
                {
                    GameObject go = SetActiveSide(GetSide(Attachable.Parent.transform, transform), helper);
                    // An exact type comparison, so a subclass of DraggableEye would not take this
                    // branch.
                    if (Attachable.GetType().Equals(typeof(DraggableEye)))
                    {
                        DraggableEye de = (DraggableEye)Attachable;
                        de.EyeballTransform = go.transform.FindDeepChild("Eyeball");
                        de.EyeForward = go.transform.FindDeepChild("EyeForward");
                    }
                }

            }

            // The block joins the creature's hierarchy only after it has been attached, and the
            // creature's rotation is cleared again afterwards.
            transform.parent = creature.transform;
            this.creature = creature;
            creature.transform.localRotation = Quaternion.identity;
            // SizeFactor of the creature's size becomes the uniform scale of the creature's
            // parent, undoing the reset to one made at the start.
            float f = Creature.SizeFactor(creature.Size);
            creature.transform.parent.localScale = Vector3.one*f;

            // Footstep sounds are wired only for limbs of entities of type Creature, so structures
            // and other entity types make no steps.
            if (model.Data.IsLimb && creature.controller.Entity.EntityType == EntityType.Creature)
            {
                Attachable.TouchedGround += OnFootTouchedGround;
            }

            // The placement sound plays only for non-structure creatures whose treeIndex is -1.
            if (!creature.IsStructure && creature.treeIndex == -1)
            {
                MasterAudio.PlaySound3DAtVector3AndForget("LifeblockPlaced", transform.position);
            }
            // Each femur of a chicken foot gets a ChickenFoot driver. A foot on its parent's left
            // gets phase 0 and one on the right gets PI, so the left and right feet swing half a
            // cycle apart.
            if (gameObject.name.StartsWith("LifeBlockChickenFoot"))
            {
                ChickenFoot femurLeft = gameObject.transform.FindChild("Body").FindChild("Left").gameObject.AddComponent<ChickenFoot>();
                ChickenFoot femurRight = gameObject.transform.FindChild("Body").FindChild("Right").gameObject.AddComponent<ChickenFoot>();
                femurLeft.Creature = creature;
                femurRight.Creature = creature;
                if (GetSide(Attachable.Parent.transform, transform) == Side.Left)
                {
                    femurLeft.PhaseOffset = 0;
                    femurRight.PhaseOffset = 0;
                }
                else
                {
                    femurLeft.PhaseOffset = Mathf.PI;
                    femurRight.PhaseOffset = Mathf.PI;
                }
            }

            // The helper callback runs only after the block is fully placed, parented and scaled.
            if (helper != null)
            {
                helper.OnCreatureAttachment(creature);
            }

            // A structure helper checks for collisions against the creature once the final
            // placement is known.
            if (transform.GetComponentInChildren<LifeBlockStructureHelper>() != null)
            {
                transform.GetComponentInChildren<LifeBlockStructureHelper>().CheckCollisions(creature);
            }

            // With per-block health, the block gets a LifeblockController, reused if one is
            // already present, bound to this creature and block.
            if (creature.HealthPerLifeblock)
            {
                var lbc = gameObject.GetComponent <LifeblockController>();
                if (lbc == null)
                {
                    lbc = gameObject.AddComponent<LifeblockController>();
                }
                lbc.AttachToCreature(creature, this);
            }
            
        }

        /// <summary>
        /// Spawns this block's item at the block's position and rotation and drops it at once. Only
        /// blocks that have an item id and are not limb nodes convert. The factory also gets the
        /// creature's entity, the model index and the creature's treeIndex.
        /// </summary>
        public void ConvertToItem()
        {
            if (Model.Data.ItemId != 0 && Model.limbNode == byte.MaxValue)
            {
                var model = this.model;
                App.EntityFactory.InstantiateItem(
                    Model.Data.ItemId,
                    transform.position,
                    transform.rotation,
                    creature.controller.Entity,
                    null,
                    model.index,
                    creature.treeIndex,
                    (itemEntity) =>
                    {
                        // Runs once the factory has created the item entity.
                        itemEntity.Drop();
                    }
                );
            }
        }

        /// <summary>
        /// Passes removal on to the helper if there is one; blocks without a helper do nothing
        /// here.
        /// </summary>
        public void OnRemoval()
        {
            if (helper!=null)
            {
                helper.OnRemove();
            }
        }

        /// <summary>
        /// Computes a child block's world rotation, checking cases in order. With reorientToParent,
        /// the block copies its parent's axes; for a voxel parent it copies those of the nearest
        /// non-voxel ancestor instead. A parent belonging to a structure creature gives one fixed
        /// rotation. Otherwise the block looks along the hit orientation, with an up vector chosen
        /// so it never lies along that direction. A final step flips any result whose up points
        /// straight down.
        /// </summary>
        public static void CalculateRotation(Transform parent, Vector3 orientation, out Quaternion blockRotation, bool useParentUp, bool useParentForward, bool reorientToParent, Vector3 parentForward, Vector3 parentUp, bool parentIsVoxel, LifeBlockModel parentModel)
        {
            
            if (reorientToParent && !parentIsVoxel)
            {
                blockRotation = Quaternion.LookRotation(parentForward, parentUp); ;
                return;
            }


            if (reorientToParent)
            {
                // Walks up past voxel ancestors; it stops at the first non-voxel block, or at the
                // top of the chain even if that block is still a voxel.
                LifeBlock searchVoxel = parentModel.lifeBlock;
                while (searchVoxel.IsVoxel)
                {
                    if (searchVoxel.Model.parent != null)
                    {
                        searchVoxel = searchVoxel.Model.parent.lifeBlock;
                    }
                    else
                    {
                        break;
                    }
                }
                blockRotation = Quaternion.LookRotation(searchVoxel.transform.forward, searchVoxel.transform.up);
                Debug.Log("FIND VOXEL ROOT");
                return;
            }
            // The orientation, stored in the parent's local space, is turned into world space;
            // parentUp is then reset from the parent transform, overriding the argument.
            Vector3 hitOrientation = parent.TransformDirection(orientation);
            parentUp = parent.up;

            // For structure creatures, forward becomes world up and up becomes world forward,
            // whatever the orientation is.
            if (parentModel != null && parentModel.lifeBlock.creature.IsStructure)
            {
                blockRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
                return;
            }

            // Draggable parents without UseParentUp use their inherited up rather than their
            // transform up, so a chain of blocks keeps one shared up. Within 20 degrees of that
            // up, or beyond 160, LookRotation would be degenerate, so the inherited forward takes
            // over, negated in the near-up case. Example: placing on top gives 0 degrees, so up
            // becomes minus the inherited forward.
            if (parent.GetComponent<Draggable>() != null && useParentUp == false)
            {

                Draggable drag = parent.GetComponent<Draggable>();
                parentUp = parent.transform.TransformVector(drag.InheritedLocalUp);

                float angle = Vector3.Angle(hitOrientation, parentUp);
                if (angle < 20)
                {
                    parentUp = parent.transform.TransformVector(drag.InheritedLocalForward * -1);
                }
                if (angle > 160)
                {
                    parentUp = parent.transform.TransformVector(drag.InheritedLocalForward);
                }
                // A parent that is a limb node forces up to be the parent's backward axis,
                // overriding the choices above.
                if (parentModel.limbNode != byte.MaxValue)
                {
                    parentUp = parent.transform.forward * -1;
                }

                blockRotation = Quaternion.LookRotation(hitOrientation, parentUp);
            }
            else
            {
                // Other parents use their transform up with the same 20 and 160 degree guard: near
                // up, the parent's forward replaces it, and near down, its negated forward does.
                Vector3 cachedParentUp = parent.up;

                float angle = Vector3.Angle(hitOrientation, parentUp);

                if (angle < 20)
                {
                    cachedParentUp = parent.transform.forward;
                }
                if (angle > 160)
                {
                    cachedParentUp = -parent.transform.forward;
                }

                blockRotation = Quaternion.LookRotation(hitOrientation, cachedParentUp);

            }
            
            // Only an exact 0 degree match to world down triggers the flip; a block tilted even
            // slightly away from straight down keeps its rotation.
            Vector3 blockUp = blockRotation * Vector3.up;
            float downAngle = Vector3.Angle(blockUp, Vector3.down);
            
            // rotate around forward, since up is exactly opposite of world up (down)
            if (downAngle == 0)
            {
                Quaternion rot180 = Quaternion.AngleAxis(180,(blockRotation * Vector3.forward));
                blockRotation = blockRotation * rot180;
            }
        }

        /// <summary>
        /// Works out where a structure piece sits against a parent piece, and how it is turned. The
        /// position starts at the contact point, snapped to the ground when the parent is the
        /// structure plane. Each pairing of wall, floor, fence and other pieces then pushes it out
        /// by half of a size along the attach direction and picks a rotation. Fence and
        /// floor-on-wall placements return early; in the other pairings, every branch whose
        /// condition holds applies in turn, starting from the identity rotation.
        /// </summary>
        public static void CalculateStructurePositionRotation(Vector3 orientation, out Quaternion blockRotation, out Vector3 blockPosition, LifeBlockModel parent, LifeBlockData current, Vector3 contactPoint)
        {
            blockRotation = Quaternion.identity;
            blockPosition = contactPoint;

            if (parent.Data.HashId == LifeblockFactory.StructurePlaneID)
            {

                RaycastHit h = new RaycastHit();
                LayerMask lm = LayerMaskExtensions.Create(new int[] { 16 });
                // The ray starts 10 units above the contact and reaches 100 units down on layer
                // 16; a hit moves the contact onto that surface, and a miss keeps the original
                // point.
                if (Physics.Raycast(blockPosition + Vector3.up * 10f, Vector3.up * -1f, out h, 100f, lm))
                {
                    contactPoint = h.point;
                    blockPosition = contactPoint;
                }
            }


            // Fences face along the attach direction and sit PlacementForwardMultiplier units out
            // along it.
            if (current.StructureData.IsFence)
            {
                blockRotation = Quaternion.LookRotation(parent.lifeBlock.transform.TransformDirection(orientation), Vector3.up);
                blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.PlacementForwardMultiplier);
                return;
            }

            // Later holds the contact point in the parent's local space, which picks the facing of
            // side attachments.
            Vector3 dir = Vector3.zero;

            //wall to floor
            if (current.StructureData.isWall && !parent.Data.StructureData.isWall)
            {
                // Attaching to a top or bottom face, within 10 degrees of world up or down, pushes
                // the wall out by half its height along that direction.
                float angleUp = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), Vector3.up);
                float angleDown = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), Vector3.down);

                if (angleUp < 10 || angleDown < 10)
                {
                    blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Height * 0.5f);
                }
                else
                {
                    // On a side face the wall is lifted so its base lines up with the parent's
                    // base, then pushed out by half its depth. Example: a wall of height 3 against
                    // a piece of height 1 rises by 1.5 - 0.5 = 1.
                    blockPosition = blockPosition + ((current.StructureData.Height * 0.5f - parent.Data.StructureData.Height * 0.5f) * parent.lifeBlock.transform.up);
                    blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Depth * 0.5f);

                    // The contact point's horizontal direction in parent space picks a quarter
                    // turn from identity: within 45 degrees of back turns 180, under 45 degrees
                    // from left turns -90, and within 45 degrees of right turns 90; toward the
                    // front it stays unturned.
                    dir = parent.lifeBlock.transform.InverseTransformPoint(contactPoint);
                    Vector3 indir = dir;
                    indir.y = 0;
                    float backAngle = Vector3.Angle(indir, Vector3.back);
                    float rightAngle = Vector3.Angle(indir, Vector3.right);
                    float leftAngle = Vector3.Angle(indir, Vector3.left);
                    if (backAngle <= 45)
                    {
                        blockRotation = blockRotation * Quaternion.AngleAxis(180, Vector3.up);
                    }
                    if (leftAngle < 45)
                    {
                        blockRotation = blockRotation * Quaternion.AngleAxis(-90, Vector3.up);
                    }
                    if (rightAngle <= 45)
                    {
                        blockRotation = blockRotation * Quaternion.AngleAxis(90, Vector3.up);
                    }


                }
            }

            if (!current.StructureData.isWall && !current.StructureData.isFloor && parent.Data.StructureData.isWall)
            {
                // Pieces that are neither wall nor floor, placed on a wall, move out by 0.51 of
                // their width; the extra 0.01 leaves a gap of one hundredth of the width against
                // the wall.
                blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Width * (0.51f));

                float angleR = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.right);
                float angleL = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.right*-1f);
                float angleU = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.up);

                // If the attach direction lies within 10 degrees of the wall's right, left, up or
                // down, the piece copies the wall's rotation. It is turned a further 180 degrees
                // only when its angle to right is exactly 180.
                if (angleR < 10 || angleL < 10 || angleU < 10 || angleU > 170)
                {
                    blockRotation = parent.lifeBlock.transform.rotation;
                    Debug.Log("REN " + angleR);
                    if (angleR == 180)
                    {
                        blockRotation = parent.lifeBlock.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
                    }
                }
                else
                {

                    // Otherwise the sign of the contact's local z picks the face: behind the wall
                    // (z < 0) turns +90 degrees, and in front turns -90.
                    dir = parent.lifeBlock.transform.InverseTransformPoint(contactPoint);
                    if (dir.z < 0)
                    {
                        blockRotation = parent.lifeBlock.transform.rotation * Quaternion.AngleAxis(90, Vector3.up);
                    }
                    else
                    {

                        blockRotation = parent.lifeBlock.transform.rotation * Quaternion.AngleAxis(-90, Vector3.up);
                    }


                }

            }


            if (current.StructureData.isWall && parent.Data.StructureData.isWall)
            {
                // A wall on a wall uses the same 0.51 offset and the same axis test as above.
                blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Width * (0.51f));

                float angleR = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.right);
                float angleL = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.right * -1f);
                float angleU = Vector3.Angle(parent.lifeBlock.transform.TransformDirection(orientation), parent.lifeBlock.transform.up);

                if (angleR < 10 || angleL < 10 || angleU < 10 || angleU > 170)
                {
                    blockRotation = parent.lifeBlock.transform.rotation;

                }
                else
                {

                    // For face attachments, the sign of z picks +90 or -90, and then the sign of x
                    // can add a 180 degree flip. After a flip, walls of even width shift one unit
                    // along their new right: width 2 moves by 1, width 3 doesn't move.
                    dir = parent.lifeBlock.transform.InverseTransformPoint(contactPoint);
                    if (dir.z < 0)
                    {
                        blockRotation = parent.lifeBlock.transform.rotation * Quaternion.AngleAxis(90, Vector3.up);
                        if (dir.x < 0)
                        {
                            blockRotation = blockRotation * Quaternion.AngleAxis(180, Vector3.up);
                            if (current.StructureData.Width % 2 == 0)
                            {
                                blockPosition = blockPosition + (blockRotation * Vector3.right);
                            }
                        }


                    }
                    else
                    {

                        blockRotation = parent.lifeBlock.transform.rotation * Quaternion.AngleAxis(-90, Vector3.up);
                        if (dir.x >= 0)
                        {
                            blockRotation = blockRotation * Quaternion.AngleAxis(180, Vector3.up);
                            if (current.StructureData.Width % 2 == 0)
                            {
                                blockPosition = blockPosition + (blockRotation * Vector3.right);
                            }
                        }


                    }


                }

            }
            

            if (current.StructureData.isFloor && parent.Data.StructureData.isWall)
            {

                // Here the raw orientation is compared with world up, not its world-space
                // direction. Attaching on top, within 10 degrees, lifts the floor by half its
                // height along the wall's up; any other direction moves it half its width along
                // the attach direction.
                float angleUp = Vector3.Angle(orientation, Vector3.up);

                if (angleUp < 10)
                {
                    blockPosition = blockPosition + (parent.lifeBlock.transform.up * current.StructureData.Height * 0.5f);
                }
                else
                {
                    blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Width * 0.5f);
                }
                blockRotation = parent.lifeBlock.transform.rotation;
                return;
            }

            //floor to floor
            if (current.StructureData.isFloor && parent.Data.StructureData.isFloor)
            {

                // Floor on floor: vertical attachments move by half the height and horizontal ones
                // by half the width, along the attach direction. The rotation stays identity,
                // because no earlier branch applies to this pairing.
                float angleUp = Vector3.Angle(orientation, Vector3.up);
                float angleDown = Vector3.Angle(orientation, Vector3.down);

                if (angleUp < 10 || angleDown < 10)
                {
                    blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Height * 0.5f);
                }
                else
                {
                    blockPosition = blockPosition + (parent.lifeBlock.transform.TransformDirection(orientation) * current.StructureData.Width * 0.5f);

                }

            }

        }

        /// <summary>
        /// Returns Left when the block's position lies at negative local x of the parent, otherwise
        /// Right, so x of exactly 0 counts as Right. A voxel parent is measured in its
        /// VoxelParent's space instead of its own.
        /// </summary>
        public static Side GetSide(Transform parent, Transform thisTransform)
        {
            Vector3 offsetDirection = parent.InverseTransformPoint(thisTransform.position);
            LifeBlock lifeblock = parent.gameObject.GetComponent<LifeBlock>();
            if (lifeblock != null && lifeblock.IsVoxel)
            {
                offsetDirection = lifeblock.VoxelParent.transform.InverseTransformPoint(thisTransform.transform.position);
                if (offsetDirection.x < 0)
                {
                    return Side.Left;
                }
                else
                {
                    return Side.Right;
                }
            }
            if (offsetDirection.x < 0)
            {
                return Side.Left;
            }
            else
            {
                return Side.Right;
            }
        }

        /// <summary>
        /// Same rule as the Transform overload, applied to a world-space point.
        /// </summary>
        public static Side GetSide(Transform parent, Vector3 thisTransform)
        {
            Vector3 offsetDirection = parent.InverseTransformPoint(thisTransform);
            LifeBlock lifeblock = parent.gameObject.GetComponent<LifeBlock>();
            if (lifeblock != null && lifeblock.IsVoxel)
            {
                offsetDirection = lifeblock.VoxelParent.transform.InverseTransformPoint(thisTransform);
                if (offsetDirection.x < 0)
                {
                    return Side.Left;
                }
                else
                {
                    return Side.Right;
                }
            }
            if (offsetDirection.x < 0)
            {
                return Side.Left;
            }
            else
            {
                return Side.Right;
            }
        }

        /// <summary>
        /// Shows exactly one of the helper's mirrored variants and returns it; any side other than
        /// Left shows the right variant.
        /// </summary>
        public static GameObject SetActiveSide(Side side, LifeBlockHelper helper)
        {
            if (side == Side.Left)
            {
                helper.leftGameObject.SetActive(true);
                helper.rightGameObject.SetActive(false);
                return helper.leftGameObject;
            }
            else
            {
                helper.leftGameObject.SetActive(false);
                helper.rightGameObject.SetActive(true);
                return helper.rightGameObject;
            }
        }

        /// <summary>
        /// Eyes and mouths give their parent block a LookingNeck and call its Attach, so
        /// TrackTarget on the parent can steer it. Root blocks and blocks whose parent has no
        /// lifeBlock are skipped, and a neck that already exists is left as it is.
        /// </summary>
        public void SetupLookingNeck()
        {
            if (Model.Data.CanSee || Model.Data.IsMouth)
            {
                if (model.parent == null || model.parent.lifeBlock == null)
                {
                    return;
                }
                GameObject parentGameObject = model.parent.lifeBlock.gameObject;
                if (parentGameObject.GetComponent<LookingNeck>() == null)
                {
                    LookingNeck neck = parentGameObject.AddComponent<LookingNeck>();
                    neck.Attach();
                }
            }
        }

        /// <summary>
        /// Removes a neck from this block, which is where SetupLookingNeck places one when this
        /// block is the parent of an eye or mouth.
        /// </summary>
        public void RemoveLookingNeck()
        {
            if (gameObject.GetComponent<LookingNeck>() != null)
            {
                GameObject.Destroy(gameObject.GetComponent<LookingNeck>());
            }
        }

        /// <summary>
        /// Sets the look target on this block's neck; does nothing if the block has none.
        /// </summary>
        public void TrackTarget(Vector3 target)
        {
            if (gameObject.GetComponent<LookingNeck>() != null)
            {
                gameObject.GetComponent<LookingNeck>().Target = target;
            }
        }

        /// <summary>
        /// Last state set through SetAnimationState; short plays through PlayAnimation, such as
        /// chewing, leave it unchanged.
        /// </summary>
        public Creature.CreatureAnimationState animationState;

        public Animation stateAnimator;
        public void SetAnimationState(Creature.CreatureAnimationState state)
        {
            animationState = state;
            PlayAnimation(state);
        }

        /// <summary>
        /// Plays an expression on whichever system the block has: named clips when an Animation was
        /// found, otherwise a blend shape fade toward weight val over duration seconds. Inactive
        /// blocks return at once, because Unity cannot start coroutines on them. With unsetOthers,
        /// every other mapped expression fades toward 0 at the same time.
        /// </summary>
        public void PlayAnimation(Creature.CreatureAnimationState state, float duration = 1f, float val = 100, bool unsetOthers = true)
        {

            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (stateAnimator != null)
            {
                PlayFrameAnimation(state);
            }
            else
            {
                // Only one tracked fade runs at a time; the new one starts from whatever weights
                // the stopped one left.
                if (blockAnimation != null) StopCoroutine(blockAnimation);

                blockAnimation = BlendShapeAnimationRoutine(state, duration, unsetOthers, val);
                StartCoroutine(blockAnimation);
            }

        }

        /// <summary>
        /// Starts a fade without stopping or recording the tracked one, so it can run alongside the
        /// fade PlayAnimation manages.
        /// </summary>
        void PlayBlendShapeAnimation(Creature.CreatureAnimationState state, float duration, float val, bool resetOthers)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(BlendShapeAnimationRoutine(state, duration, resetOthers, val));
            }
        }

        /// <summary>
        /// Previous state passed to PlayFrameAnimation; it chooses which Leave clip plays on the
        /// return to NEUTRAL.
        /// </summary>
        Creature.CreatureAnimationState lastFrameState;
        /// <summary>
        /// Maps a state to its Enter clip, or, on a return to NEUTRAL, to the Leave clip of the
        /// state that was active. EYECLOSED, and NEUTRAL returns with no matching Leave clip,
        /// cross-fade to the Neutral clip. The Animation must hold a clip with the chosen name.
        /// </summary>
        void PlayFrameAnimation(Creature.CreatureAnimationState state)
        {


            string animName = "Neutral";

            if (state == Creature.CreatureAnimationState.ANGRY)
                animName = "EnterAngry";
            else if (state == Creature.CreatureAnimationState.FEARFUL)
                animName = "EnterSurprise";
            else if (state == Creature.CreatureAnimationState.SAD)
                animName = "EnterSad";
            else if (state == Creature.CreatureAnimationState.HAPPY)
                animName = "EnterHappy";
            else if (state == Creature.CreatureAnimationState.MOUTHOPEN)
                animName = "Eating";
            else if (state == Creature.CreatureAnimationState.NEUTRAL)
            {
                if (lastFrameState == Creature.CreatureAnimationState.ANGRY || state == Creature.CreatureAnimationState.MOUTHOPEN)
                    animName = "LeaveAngry";
                else if (lastFrameState == Creature.CreatureAnimationState.FEARFUL)
                    animName = "LeaveSurprise";
                else if (lastFrameState == Creature.CreatureAnimationState.SAD)
                    animName = "LeaveSad";
                else if (lastFrameState == Creature.CreatureAnimationState.HAPPY)
                    animName = "LeaveHappy";
            }

            lastFrameState = state;

            stateAnimator.CrossFade(animName);
        }


        /// <summary>
        /// Each frame, every mapped weight is lerped from its live value toward its target by t:
        /// the chosen state toward val, and the others toward 0 when unsetOthers is set. Because
        /// each step starts from the live value, most of the change happens early rather than
        /// evenly. A final pass then sets the exact targets.
        /// </summary>
        IEnumerator BlendShapeAnimationRoutine(Creature.CreatureAnimationState state, float duration = 1f, bool unsetOthers = true, float val = 100)
        {
            float t = 0;

            while (t < 1)
            {
                foreach (var re in BlendShapeIndex.Keys)
                {
                    Dictionary<Creature.CreatureAnimationState, int> indexes = BlendShapeIndex[re];

                    // States are visited by casting the loop counter to CreatureAnimationState;
                    // only those with a mapped index on this renderer are changed.
                    for (int i = 0; i < 7; i++)
                    {
                        Creature.CreatureAnimationState actionState = (Creature.CreatureAnimationState)i;
                        if (indexes.ContainsKey(actionState))
                        {
                            float value = re.GetBlendShapeWeight(indexes[actionState]);

                            if (actionState == state) value = Mathf.Lerp(value, val, t);
                            else if (unsetOthers) value = Mathf.Lerp(value, 0, t);

                            // Any NaN weight is replaced by 0 before it reaches the renderer.
                            if (float.IsNaN(value)) value = 0;

                            re.SetBlendShapeWeight(indexes[actionState], value);
                        }
                    }
                }

                // Example: with a duration of 0.15 s at 60 frames per second, t grows by about
                // 0.11 each frame, so the loop runs about 9 frames. With a duration of 0, the
                // first step makes t infinite and the loop ends after one frame.
                t += Time.deltaTime / duration;
                yield return null;
            }

            foreach (var re in BlendShapeIndex.Keys)
            {
                Dictionary<Creature.CreatureAnimationState, int> indexes = BlendShapeIndex[re];

                for (int i = 0; i < 7; i++)
                {
                    Creature.CreatureAnimationState actionState = (Creature.CreatureAnimationState)i;
                    if (indexes.ContainsKey(actionState))
                    {
                        float value = re.GetBlendShapeWeight(indexes[actionState]);

                        if (actionState == state) value = val;
                        else if (unsetOthers) value = 0;

                        re.SetBlendShapeWeight(indexes[actionState], value);
                    }
                }
            }
        }

        /// <summary>
        /// Chews three times, each an open over 0.15 s and a close over 0.15 s, with the optional
        /// sound at each close, for about 0.9 s in all. The block then returns to the creature's
        /// current expression. Inactive blocks don't chew.
        /// </summary>
        public void Chew(CreatureSoundType soundType = CreatureSoundType.None)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ChewRoutine(soundType));
            }
        }

        IEnumerator ChewRoutine(CreatureSoundType soundType)
        {
            // Each PlayAnimation call here stops the previous fade, so opening and closing never
            // overlap.
            for (int i = 0; i < 3; i++)
            {
                PlayAnimation(Creature.CreatureAnimationState.MOUTHOPEN, 0.15f);
                yield return new WaitForSeconds(0.15f);

                // A val of 0 fades the mouth shut; unsetOthers stays on, so other expressions are
                // held at 0 while chewing.
                PlayAnimation(Creature.CreatureAnimationState.MOUTHOPEN, 0.15f, 0);

                if (soundType != CreatureSoundType.None)
                {
                    PlaySound(soundType);
                }

                yield return new WaitForSeconds(0.15f);

            }

            // Uses the creature's animationState rather than this block's, so after chewing the
            // face rejoins the creature's current mood.
            PlayAnimation(creature.animationState, 0.15f);
        }

        public void Shake()
        {

        }

        /// <summary>
        /// Puts back the arrays captured in SetupMaterials on every renderer under Body, replacing
        /// the outlined instances that ChangeShader created.
        /// </summary>
        public void UnHighlight()
        {
            if (!highlighted) return;
            highlighted = false;

            if (bodyTransform)
            {
                foreach (MeshRenderer mr in bodyTransform.GetComponentsInChildren<MeshRenderer>(true))
                {
                    mr.materials = meshMaterials[mr];
                }

                foreach (SkinnedMeshRenderer smr in bodyTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    smr.materials = skinnedMeshMaterials[smr];
                }
            }
        }

        /// <summary>
        /// Swaps Standard materials for an outlined, transparent variant with a red outline. The
        /// flag is set before the structure check, so a structure counts as highlighted with no
        /// visible change, and UnHighlight will still reassign its cached materials.
        /// </summary>
        public void Highlight()
        {
            if (highlighted) return;
            highlighted = true;

            if (bodyTransform)
            {

                if (Model.Data.IsStructure)
                    return;


                foreach (MeshRenderer mr in bodyTransform.GetComponentsInChildren<MeshRenderer>(true))
                {
                    ChangeShader(mr);
                }
                foreach (SkinnedMeshRenderer smr in bodyTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    ChangeShader(smr);
                }
            }
        }

        /// <summary>
        /// Reading renderer.materials yields per-renderer instances, so changing the shader doesn't
        /// touch the shared assets that other blocks use. Only materials on the Standard shader are
        /// changed; all others are kept as they are.
        /// </summary>
        void ChangeShader(Renderer renderer)
        {
            Material[] materials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                materials[i] = renderer.materials[i];
                if (materials[i].shader != Shader.Find("Standard"))
                {
                    continue;
                }
                materials[i].shader = Shader.Find("Standard (Outlined)");
                // Set standard transparent stuff.
                materials[i].SetTransparent();
                // Red outline at half alpha.
                materials[i].SetColor("_OutlineColor", new Color(1, 0, 0, 0.5f));
            }
            renderer.materials = materials;
            
        }

        public int DamageExpression;
        /// <summary>
        /// A hit counts only on blocks whose data allows attachment.
        /// </summary>
        public bool IsValidHit()
        {
            return Model.Data.AllowAttachment;
        }

        /// <summary>
        /// Unity physics callback; passes the collision to CollisionEnter if anything is assigned.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            if (CollisionEnter != null)
            {
                CollisionEnter(collision);
            }
        }

        /// <summary>
        /// Passes character controller hits on in the same way. The delegate field keeps every
        /// handler added with +=, while a plain assignment replaces them all.
        /// </summary>
        public void OnCharacterControllerCollision(ControllerColliderHit hit)
        {
            if (CharacterControllerCollision != null)
            {
                CharacterControllerCollision(hit);
            }
        }

        /// <summary>
        /// Plays a sound for the creatures LifeBlock
        /// </summary>
        /// <returns><c>true</c>, if group name to play was found, <c>false</c> otherwise.</returns>
        /// <param name="soundType">Reference to a sound type</param>
        /// <param name="animateMouth">If set to <c>true</c> also animates the mouth.</param>
        public bool PlaySound(CreatureSoundType soundType, bool animateMouth = false, bool replicate = false)
        {
            // With replicate, the request goes to the creature controller along with this block's
            // model index, and the method returns false without playing anything itself. Otherwise
            // it picks one of the block's groups at random (Random.Range excludes the upper bound
            // for ints) and plays it following bodyTransform. An empty first entry counts as no
            // sound.
            if (replicate)
            {
                ((CreatureController)creature.controller).PlaySound(soundType, animateMouth, model.index);
                return false;
            }
            string[] soundName = GetSoundGroups(soundType);
            if (soundName != null && soundName.Length > 0 && !(soundName[0].Equals(string.Empty)))
            {
                MasterAudio.PlaySound3DFollowTransform(soundName[UnityEngine.Random.Range(0, soundName.Length)], bodyTransform);
                return true;
            }
            return false;
        }

        public bool HasSound(CreatureSoundType soundType)
        {
            // Same test that PlaySound makes before playing, without playing anything.
            string[] soundNameStrings = GetSoundGroups(soundType);
            return (soundNameStrings != null && soundNameStrings.Length > 0 && !(soundNameStrings[0].Equals(string.Empty)));
        }

        /// <summary>
        /// Maps a sound type to group names from the block's data. Burp and Fart use fixed group
        /// names, the same for every block, and None or any unlisted value returns null.
        /// </summary>
        public string[] GetSoundGroups(CreatureSoundType soundType)
        {
            string[] soundNameStrings = null;
            switch (soundType)
            {
                case CreatureSoundType.Idle:
                    soundNameStrings = Model.Data.IdleSound;
                    break;
                case CreatureSoundType.SadIdle:
                    soundNameStrings = Model.Data.SadIdleSound;
                    break;
                case CreatureSoundType.AngryIdle:
                    soundNameStrings = Model.Data.AngryIdleSound;
                    break;
                case CreatureSoundType.ScaredIdle:
                    soundNameStrings = Model.Data.ScaredIdleSound;
                    break;
                case CreatureSoundType.HappyIdle:
                    soundNameStrings = Model.Data.HappyIdleSound;
                    break;
                case CreatureSoundType.SignalAttack:
                    soundNameStrings = Model.Data.SignalAttackSound;
                    break;
                case CreatureSoundType.SignalDanger:
                    soundNameStrings = Model.Data.SignalDangerSound;
                    break;
                case CreatureSoundType.PainGrunt:
                    soundNameStrings = Model.Data.PainGruntSound;
                    break;
                case CreatureSoundType.AffectionGroan:
                    soundNameStrings = Model.Data.AffectionGroanSound;
                    break;
                case CreatureSoundType.Hostility:
                    soundNameStrings = Model.Data.HostilitySound;
                    break;
                case CreatureSoundType.Sleeping:
                    soundNameStrings = Model.Data.SleepingSound;
                    break;
                case CreatureSoundType.Eating:
                    soundNameStrings = Model.Data.EatingSound;
                    break;
                case CreatureSoundType.Sniffing:
                    soundNameStrings = Model.Data.SniffingSound;
                    break;
                case CreatureSoundType.Whine:
                    soundNameStrings = Model.Data.WhineSound;
                    break;
                case CreatureSoundType.Breath:
                    soundNameStrings = Model.Data.BreathSound;
                    break;
                case CreatureSoundType.Burp:
                    soundNameStrings = new[] { "Burp" };
                    break;
                case CreatureSoundType.Fart:
                    soundNameStrings = new[] { "Fart" };
                    break;
            }
            return soundNameStrings;
        }

        public string SoundGroupForTerrain()
        {
            // Picks the footstep group for the main terrain texture under the block: 0 sand, 1
            // leaves, 2 grass, 3 stone, 4 and 5 dirt. Any other index returns null, and the step
            // is then silent.
            int terrainIndex = TerrainSurface.GetMainTexture(transform.position);
            string foundSoundGroupString = null;
            switch (terrainIndex)
            {
                case 0:
                    foundSoundGroupString = Model.Data.FootstepSandSound;
                    break;
                case 1:
                    foundSoundGroupString = Model.Data.FootstepLeavesSound;
                    break;
                case 2:
                    foundSoundGroupString = Model.Data.FootstepGrassSound;
                    break;
                case 3:
                    foundSoundGroupString = Model.Data.FootstepStoneSound;
                    break;
                case 4:
                    foundSoundGroupString = Model.Data.FootstepDirtSound;
                    break;
                case 5:
                    foundSoundGroupString = Model.Data.FootstepDirtSound;
                    break;
            }
            return foundSoundGroupString;
        }

        /// <summary>
        /// Time of this block's last footstep sound, used for the 0.1 s limit.
        /// </summary>
        float lastFootstepTime;

        void OnFootTouchedGround()
        {
            // Runs on the Attachable's TouchedGround event, which is wired only for creature
            // limbs. A touch within 0.1 s of the last step, or while the motor isn't grounded, is
            // dropped; for example, a touch at 5.05 s after a step at 5.0 s is skipped.
            if (lastFootstepTime > (Time.time - 0.1f) || !((CreatureController)creature.controller).motor.Grounded)
                return;
            lastFootstepTime = Time.time;
                
            string footstepGroupName = SoundGroupForTerrain();
            if (footstepGroupName != null)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(footstepGroupName, transform.position);
            }
        }
        
        
        /// <summary>
        /// Removes every null or destroyed entry first, then sorts the list in place by squared distance from
        /// each block's body to the position, nearest first. Squared distances give the same order
        /// without taking square roots.
        /// </summary>
        public static void SortLifeblocksByDistance(ref List<LifeBlock> targetBlocks, Vector3 position)
        {
            targetBlocks.RemoveAll(utility.ObjectUtility.IsNullOrDestroyed);
            targetBlocks.Sort(
                (LifeBlock t1, LifeBlock t2) => {
                var sqrMagnitude = (t1.bodyTransform.position - position).sqrMagnitude;
                return sqrMagnitude.CompareTo((t2.bodyTransform.position - position).sqrMagnitude);
                }
            );
        }
    }

}
