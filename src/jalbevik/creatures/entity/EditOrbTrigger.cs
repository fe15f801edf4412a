/*
 * Runs a networked edit field around a player. The owner decides whether it is Active, and the
 * synced flag makes every peer run TurnOn or TurnOff as a coroutine. On the owner, TurnOn enables
 * the trigger, spawns a heart creature below the orb, and turns the field back off if the owner is
 * not inside two fixed steps later. Trigger events keep a list of controllers and the heart and
 * tell each one when it enters or leaves, while other creatures are scared off. In Adventure mode,
 * StartUp refuses activation if a nearby creature does not trust the owner.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.entity.empathicintelligence;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

using BeardedManStudios.Network;
using jalbevik.creatures.lifeblock;
using System.IO;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity
{
    public class EditOrbTrigger : NetworkedMonoBehavior, IEntity
    {
        /// <summary>
        /// When set, the owner destroys the orb five seconds after it turns off or fails.
        /// </summary>
        public bool destroyOnShutdown = false;
        /// <summary>
        /// StartUp does nothing unless this is set.
        /// </summary>
        public bool turnOnAttach = false;

        bool structureMode = false;

        public PlayerController owner;

        /// <summary>
        /// The heart creature tied to this orb; it is the only creature allowed into the entity
        /// list.
        /// </summary>
        public ICreature frozenCreature;

        /// <summary>
        /// Every entity added here has had EnteredEditOrb called; removal or TurnOff calls
        /// ExitedEditOrb on it.
        /// </summary>
        List<IOrbEntity> entities;

        public SphereCollider sphereCollider;

        Transform transform;

        LayerMask mask;

        /// <summary>
        /// Written only on the owner; the change callback runs on every peer, the owner included.
        /// </summary>
        [NetSync("ActiveChanged", NetworkCallers.Everyone)]
        public bool Active = false;

        System.Collections.IEnumerator coroutine;

        PlaySoundResult sound;

        /// <summary>
        /// The trigger stays disabled until TurnOn, so no entity is counted before the field is
        /// active. The mask limits StartUp's overlap test to the two movement layers.
        /// </summary>
        private void Awake()
        {
            entities = new List<IOrbEntity>();

            sphereCollider.enabled = false;

            transform = GetComponent<Transform>();

            StopParticleSystem();

            mask = LayerMask.GetMask(App.Layers.NonblockMove, App.Layers.BlockMove);
        }

        /// <summary>
        /// In Adventure mode, each creature with a collider inside the sphere radius is checked
        /// once, even if it has several colliders. The first one whose friend index for the owner
        /// is below the accepted index reacts as if petted with 0, and the orb fails without
        /// activating. In other modes, or when every creature passes, the owner is asked to
        /// activate.
        /// </summary>
        public void StartUp()
        {
            if (turnOnAttach)
            {
                if (App.GameplayMode == App.GameplayType.Adventure)
                {
                    Collider[] objectsNear = Physics.OverlapSphere(transform.position, sphereCollider.radius, mask.value);
                    List<IEntity> processed = new List<IEntity>();
                    foreach (var obj in objectsNear)
                    {
                        IEntity IE = Entity.GetEntity(obj.gameObject);
                        if (!ObjectUtility.IsNullOrDestroyed(IE))
                        {
                            if (IE.EntityType == EntityType.Creature && !processed.Contains(IE))
                            {
                                processed.Add(IE);
                            }
                        }
                    }

                    foreach (var IE in processed)
                    {
                        if (!ObjectUtility.IsNullOrDestroyed(IE))
                        {
                            CreatureController ce = (CreatureController)IE;
                            if (ce.empathicIntelligence.FriendIndex(owner) < EmpathicIntelligence.AcceptedFriendIndex)
                            {
                                ce.ai.ReactToBeingPet(owner, 0);
                                ActiveOrbFail();
                                return;
                            }
                        }

                        if (frozenCreature != null)
                        {
                            CreatureController ce = (CreatureController)frozenCreature;
                            if (ce.empathicIntelligence.FriendIndex(owner) < EmpathicIntelligence.AcceptedFriendIndex)
                            {
                                ce.ai.ReactToBeingPet(owner, 0);
                                ActiveOrbFail();
                                return;
                            }
                        }
                    }
                }
                SetEditModeActive(true);
            }
        }

        /// <summary>
        /// Stops whichever transition coroutine is running so an on and an off sequence never
        /// overlap; activation starts from an empty entity list.
        /// </summary>
        private void ActiveChanged()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);

            if (Active)
            {
                entities = new List<IOrbEntity>();

                coroutine = TurnOn();
                StartCoroutine(coroutine);
            }
            else
            {
                coroutine = TurnOff();
                StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// The 0.25 s delay lets the blue particles start before the trigger can fire. The two
        /// fixed-update waits give trigger enter events time to run. If the owner is not in the
        /// list by then, writing Active false syncs to all peers and runs TurnOff.
        /// </summary>
        System.Collections.IEnumerator TurnOn()
        {
            StartBlueParticleSystem();

            yield return new WaitForSeconds(0.25f);

            sphereCollider.enabled = true;

            MasterAudio.PlaySound3DAtTransformAndForget("EditMode", transform, 1, 1, 0, "EditOpen");
            MasterAudio.PlaySound3DFollowTransformAndForget("EditModeLoop", transform);

            if (IsOwner)
            {
                if (ObjectUtility.IsNullOrDestroyed(frozenCreature))
                    SpawnCreature();

                yield return new WaitForFixedUpdate();

                yield return new WaitForFixedUpdate();

                foreach (IEntity ent in entities)
                    if (owner == ent)
                        yield break;

                Active = false;
            }
        }

        public bool EditModeActive()
        {
            return Active;
        }

        /// <summary>
        /// Routes the request to the owner, the only peer that writes Active.
        /// </summary>
        public void SetEditModeActive(bool active)
        {
            RPC("RPC_SetEditModeActive", NetworkReceivers.Owner, active);
        }

        [SimpleNetworkedMonoBehavior.BRPC]
        public void RPC_SetEditModeActive(bool active)
        {
            if (IsOwner)
                Active = active;
        }

        /// <summary>
        /// Plays the failure effect on the RPC's receivers without changing Active.
        /// </summary>
        public void ActiveOrbFail()
        {
            RPC("RPC_ActiveOrbFail");
        }

        [SimpleNetworkedMonoBehavior.BRPC]
        public void RPC_ActiveOrbFail()
        {
            StartCoroutine(FailedOrb());
        }

        /// <summary>
        /// Red particles and the open sounds run for one second and then stop. After five more
        /// seconds the owner destroys the orb if destroyOnShutdown is set.
        /// </summary>
        IEnumerator FailedOrb()
        {
            StartRedParticleSystem();

            MasterAudio.PlaySound3DAtTransformAndForget("EditMode", transform, 1, 1, 0, "EditOpen");
            MasterAudio.PlaySound3DFollowTransformAndForget("EditModeLoop", transform);

            yield return new WaitForSeconds(1.0f);

            MasterAudio.StopSoundGroupOfTransform(transform, "EditModeLoop");
            MasterAudio.PlaySound3DAtTransformAndForget("EditMode", transform, 1, 1, 0, "EditClose");

            StopParticleSystem();
            yield return new WaitForSeconds(5);

            if (IsOwner && destroyOnShutdown)
                Networking.Destroy(this);
        }

        void StartBlueParticleSystem()
        {
            ParticleSystem[] particleSystems = transform.FindChild("BlueSphere").GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
                particleSystem.Play();
        }

        void StartRedParticleSystem()
        {
            ParticleSystem[] particleSystems = transform.FindChild("RedSphere").GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
                particleSystem.Play();
        }

        void StopParticleSystem()
        {
            ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
                particleSystem.Stop();
        }

        /// <summary>
        /// Every tracked entity that still exists is told it left, which lowers its orb count,
        /// before the trigger is disabled. Destruction follows after five seconds, as in FailedOrb.
        /// </summary>
        IEnumerator TurnOff()
        {
            MasterAudio.PlaySound3DAtTransformAndForget("EditMode", transform, 1, 1, 0, "EditClose");
            MasterAudio.StopSoundGroupOfTransform(transform, "EditModeLoop");

            StopParticleSystem();

            foreach (IOrbEntity entity in entities)
                if(!ObjectUtility.IsNullOrDestroyed(entity))
                    entity.ExitedEditOrb();

            sphereCollider.enabled = false;
            yield return new WaitForSeconds(5);

            if (IsOwner && destroyOnShutdown)
                Networking.Destroy(this);
        }

        /// <summary>
        /// Controllers and the frozen heart are tracked and told they entered, while any other
        /// creature is scared instead of tracked. FadeHeartIn also calls this with the heart's
        /// first collider, so the heart counts without having to move.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            IOrbEntity entity = Entity.GetOrbEntity(other.gameObject);
            if (ObjectUtility.IsNullOrDestroyed(entity))
                return;

            if (!entities.Contains(entity))
            {
                if (entity.EntityType == EntityType.Player ||
                    ((frozenCreature != null) && (!ObjectUtility.IsNullOrDestroyed(frozenCreature.Entity)) && entity == frozenCreature.Entity))
                {
                    entities.Add(entity);
                    entity.EnteredEditOrb(this);
                }
                else
                    if (entity.EntityType == EntityType.Creature)
                {
                    CreatureController ce = (CreatureController)entity;
                    ce.ai.Scare(0.6f, this);
                }
            }
        }

        /// <summary>
        /// Exit events alone are not taken as leaving: the entity counts as gone only when its
        /// position is farther from the orb's centre than the radius. Example: with radius 5, an
        /// entity 4 away stays tracked. If the owner leaves, the whole field is asked to shut off.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            IOrbEntity entity = Entity.GetOrbEntity(other.gameObject);
            if (ObjectUtility.IsNullOrDestroyed(entity))
                return;

            if (Vector3.Distance(entity.transform.position, transform.position) > sphereCollider.radius)
            {
                if (entities.Contains(entity))
                {
                    entities.Remove(entity);
                    entity.ExitedEditOrb();
                }

                if (entity == owner)
                    SetEditModeActive(false);
            }
        }

        #region Structure Code

        /// <summary>
        /// Spawns the heart 10 units below the orb and seeds its trust in the owner with a pet
        /// interaction weighted at ten times PetWeight plus 60 of time spent near. It then shares
        /// the heart's networked id so every peer can link it.
        /// </summary>
        void SpawnCreature()
        {
            LifeBlockModel blockModel = new LifeBlockModel(LifeblockFactory.HeartID);
            App.EntityFactory.InstantiateCreature(blockModel, transform.position + (-Vector3.up) * 10, Quaternion.identity, false, (creatureController) =>
            {
                frozenCreature = creatureController;
                creatureController.empathicIntelligence.AddInteraction(owner, InteractionType.PetByEntity, EmpathicIntelligence.PetWeight * 10);
                creatureController.empathicIntelligence.AddTimeSpentNear(owner, 60);
                RPC("CreatureInstantiated", creatureController.NetworkedObject.NetworkedId);
            });
        }

        /// <summary>
        /// Each receiving peer resolves the id to its local copy before starting the fade. If the
        /// id is not found, frozenCreature keeps its previous value.
        /// </summary>
        [SimpleNetworkedMonoBehavior.BRPC]
        private void CreatureInstantiated(ulong creatureNetworkedId)
        {
            var creatureNetworkedMonoBehavior = NetworkedMonoBehavior.Locate(creatureNetworkedId);
            if (creatureNetworkedMonoBehavior != null)
            {
                var creature = (ICreature)creatureNetworkedMonoBehavior;
                frozenCreature = creature;
            }

            StartCoroutine(FadeHeartIn());
        }

        /// <summary>
        /// Waits until the heart's root block exists, registers it with the field, then switches
        /// its material to the Standard shader's fade settings at alpha 0. Each frame the colour
        /// moves 3 × Time.deltaTime of the remaining way to white; at 60 fps that is 5% per frame,
        /// so alpha passes 0.99 after about 90 frames, roughly 1.5 s. The loop stops if the
        /// renderer is destroyed; otherwise the material returns to mode 0 with depth writing on.
        /// </summary>
        IEnumerator FadeHeartIn()
        {
            while (frozenCreature.Creature.rootBlock == null)
                yield return null;

            if (frozenCreature.Creature.rootBlock.PhysicalColliders.Count > 0)
                OnTriggerEnter(frozenCreature.Creature.rootBlock.PhysicalColliders[0]);

            MeshRenderer r = frozenCreature.Creature.rootBlock.bodyTransform.GetComponent<MeshRenderer>();

            r.material.color = new Color(1f, 1f, 1f, 0.0f);

            r.material.SetFloat("_Mode", 2);
            r.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            r.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            r.material.SetInt("_ZWrite", 0);
            r.material.DisableKeyword("_ALPHATEST_ON");
            r.material.EnableKeyword("_ALPHABLEND_ON");
            r.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            r.material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

            while (true)
            {
                if (r == null)
                    yield break;

                if (r.material.color.a > 0.99f)
                    break;

                const float fadeSpeed = 3f;
                r.material.color = Color.Lerp(r.material.color, Color.white, fadeSpeed * Time.deltaTime);

                yield return null;
            }

            r.material.color = Color.white;

            r.material.SetFloat("_Mode", 0);
            r.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            r.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            r.material.SetInt("_ZWrite", 1);
            r.material.EnableKeyword("_ALPHATEST_ON");
            r.material.DisableKeyword("_ALPHABLEND_ON");
            r.material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            r.material.renderQueue = 0;
        }

        #endregion

        #region Entity Interface

        /// <summary>
        /// Damage is ignored and Health reports float.MaxValue, so the field's health is never
        /// reduced.
        /// </summary>
        public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
        {
        }

        public string EmpathicHash { get { return "EditOrb"; } }
        public string BroadEmpathicHash { get { return "EditOrb"; } }
        public EntityType EntityType { get { return EntityType.EditField; } }
        public int AttackRating { get { return 0; } }
        public float CuriosityRating { get { return 1f; } }
        public Vector3 Velocity { get { return Vector3.zero; } }
        public float Health { get { return float.MaxValue; } }

        public void WriteData(BinaryWriter writer)
        {
        }

        public NetworkedMonoBehavior NetworkedObject
        {
            get
            {
                return this;
            }
        }

        public string Name { get { return gameObject.name; } }

        #endregion

        /// <summary>
        /// Returns base.transform because this class declares its own transform field.
        /// </summary>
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
