/*
 * Grows, hatches or breaks a networked egg built from a creature's lifeblock tree. SetupDNA walks
 * the tree to total attack and hit points and picks one of five size levels from that score. The
 * level sets max health, health regeneration and a random hatch time, and other clients are told
 * which level model to show. Nearby time passed to AddTimeLoaded hatches the creature once it
 * exceeds the hatch time. Owner-side damage lowers health and marks the attacker hostile on all
 * clients, which angers nearby creatures sharing the egg's EmpathicHash; at zero health the egg
 * drops lifeblock items and is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

using Random = UnityEngine.Random;
using BeardedManStudios.Network;
using BeardedManStudios;
using DarkTonic.MasterAudio;

using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.client;

namespace jalbevik.creatures.entity
{
	public class EggEntity : NetworkedMonoBehavior, IEntity
	{
		[NonSerialized]
		public new Transform transform;

		[NonSerialized]
		public new Rigidbody rigidbody;

		[NonSerialized]
		public IEntity spawningEntity;

		[NonSerialized]
		public AttributeSystem attributeSystem;

		/// <summary>
		/// One model per size level, indexed 0 to 4 by SetupDNA, so at least five entries are
		/// needed; all are hidden in Awake and exactly one is shown later.
		/// </summary>
		public GameObject[] Levels;

		public float timeSpentNear;
		public float hatchTime = 60f;

		private LifeBlockModel model;
		/// <summary>
		/// Distinct lifeblock data of the tree: data reached twice is stored once, so CrackOpen
		/// drops its items once even though levelScore counts it at every node.
		/// </summary>
		private HashSet<LifeBlockData> lifeblocks;

		private string empathicHash = "egg";
		/// <summary>
		/// Sum of AttackPoints and HitPoints over every node of the model tree, compared against
		/// the cutoffs below.
		/// </summary>
		private float levelScore;

		/// <summary>
		/// Upper bounds of levels 0 to 3; a score at or above Level4Cutoff gives level 4. For
		/// example, a score of 600 is not below 250 or 500 but is below 1000, so it is level 2.
		/// </summary>
		public static float Level1Cutoff = 250f;
		public static float Level2Cutoff = 500f;
		public static float Level3Cutoff = 1000f;
		public static float Level4Cutoff = 2000f;

		private LifeBlockDamageHelper damageHelper;
		/// <summary>
		/// Layers NonblockMove and BlockMove, searched for creatures to anger.
		/// </summary>
		private LayerMask mask;

		private Vector3 lastPos = Vector3.zero;

		/// <summary>
		/// Hatches only when the total strictly exceeds hatchTime: with hatchTime 600, sixty calls
		/// of 10 seconds reach exactly 600 and do not hatch, and the next call does.
		/// </summary>
		public void AddTimeLoaded(float time)
		{
			this.timeSpentNear += time;

			if (this.timeSpentNear > this.hatchTime)
			{
				SpawnCreature();
			}
		}

		public int HostileEntityInteractionId;
		private IEntity hostileEntity;
		private IEnumerator ResetHostileEntityRoutine;

		public IEntity HostileEntity
		{
			get { return this.hostileEntity; }
		}

		/// <summary>
		/// Broadcasts to every client, owner included. A missing or destroyed entity is sent as
		/// ulong.MaxValue, which the receiver treats like any id it cannot locate and clears the
		/// target.
		/// </summary>
		public void SetHostileEntity(IEntity hostileEntity)
		{
			if (!hostileEntity.IsNullOrDestroyed())
			{
				this.RPC("RPC_SetHostileEntity", NetworkReceivers.All, hostileEntity.NetworkedObject.NetworkedId);
			}
			else
			{
				this.RPC("RPC_SetHostileEntity", NetworkReceivers.All, ulong.MaxValue);
			}
		}

		[BRPC]
		public void RPC_SetHostileEntity(ulong hostileEntityNetworkedId)
		{
			// Runs on every receiver, so each client updates its own copy of the target and angers
			// its own nearby creatures.
			SimpleNetworkedMonoBehavior hostileEntityNetworkedMono = SimpleNetworkedMonoBehavior.Locate(hostileEntityNetworkedId);

			if (hostileEntityNetworkedMono != null)
			{
				IEntity hostileEntity = hostileEntityNetworkedMono.gameObject.GetEntity();

				// A repeat of the current target does nothing, so the reset timer is not restarted
				// and the target clears 5 seconds after it was first set.
				if (this.hostileEntity != hostileEntity)
				{
					this.hostileEntity = hostileEntity;

					this.HostileEntityInteractionId = jalbevik.creatures.ai.CreatureAI.GetUniqueInteractionId();
					ResetHostileEntity();


					// One creature can own several colliders within the 30 unit sphere, so the
					// list keeps each creature to a single Anger call.
					Collider[] colliders = Physics.OverlapSphere(this.transform.position, 30f, this.mask.value);

					List<IEntity> entities = new List<IEntity>();

					foreach (Collider collider in colliders)
					{
						IEntity colliderEntity = collider.gameObject.GetEntity();

						if (!colliderEntity.IsNullOrDestroyed() && colliderEntity.EntityType == EntityType.Creature)
						{
							// Only creatures whose EmpathicHash matches the egg's, which SetupDNA
							// copies from its caller, are angered.
							if (entities.Contains(colliderEntity) || colliderEntity.EmpathicHash != this.EmpathicHash)
							{
								continue;
							}

							entities.Add(colliderEntity);

							CreatureController colliderCreature = (CreatureController)colliderEntity;

							colliderCreature.ai.Anger(true, HostileEntityInteractionId, hostileEntity);
						}
					}
				}
			}
			else
			{
				this.hostileEntity = null;
			}
		}

		/// <summary>
		/// Stopping the old coroutine first keeps only one reset pending.
		/// </summary>
		private void ResetHostileEntity()
		{
			if (ResetHostileEntityRoutine != null)
			{
				StopCoroutine(ResetHostileEntityRoutine);
			}

			ResetHostileEntityRoutine = this.ResetHostileEntityCR();
			StartCoroutine(ResetHostileEntityRoutine);
		}

		private IEnumerator ResetHostileEntityCR()
		{
			yield return new WaitForSeconds(5f);

			// Clears through the broadcast path, so every client drops the target.
			this.SetHostileEntity(null);
		}

		void Awake()
		{
			this.transform = this.GetComponent<Transform>();
			this.rigidbody = this.GetComponent<Rigidbody>();

			this.attributeSystem = this.GetComponent<AttributeSystem>();

			this.levelScore = 0f;

			this.mask = LayerMask.GetMask(App.Layers.NonblockMove, App.Layers.BlockMove);

			for (int i = 0; i < Levels.Length; i++)
			{
				Levels[i].SetActive(false);
			}

			// Counted among the chunk manager's entities and loaded creatures; OnDestroy undoes
			// both.
			App.ChunkManager.entities.Add(this);
			App.ChunkManager.loadedCreatures++;
		}

		private ChunkController chunk;

		void Start()
		{
			RaycastHit hit;
			// Casts down from 10 units above over 100 units against the terrain layer only and
			// rests the egg 1 unit above the hit; with no hit the spawn position is kept.
			if (Physics.Raycast(new Ray(transform.position + Vector3.up * 10, Vector3.down), out hit, 100f, 1 << LayerMask.NameToLayer(App.Layers.Terrain)))
			{
				transform.position = hit.point + Vector3.up;
			}

			App.Onboarding.CreateTrigger(this.gameObject, OnboardingHelperDisplay.TrackingType.EGG, this);
		}

		protected override void NetworkInitialized()
		{
			base.NetworkInitialized();

			// Only the owner registers with EggHatcher.
			if (this.IsOwner)
			{
				App.EggHatcher.AddEgg(this);
			}
		}

		void FixedUpdate()
		{
			// Re-checks only after the egg has moved, so a resting egg skips the terrain lookup.
			if (this.lastPos != this.transform.position)
			{
				this.lastPos = this.transform.position;

				Vector3 pos = this.transform.position;

				SceneSplit scene = App.ChunkManager.TerrainStreamer.GetSceneAtPosition(pos);

				Terrain terrain = scene.sceneGo.GetComponentInChildren<Terrain>();

				// Keeps x and z and takes the sampled terrain height there; the egg is lifted when
				// below it, never pushed down.
				pos.y = terrain.SampleHeight(pos);

				if (this.transform.position.y < pos.y)
				{
					this.transform.position = pos;
				}
			}
		}

		/// <summary>
		/// Needs Awake to have run first, since it relies on the cached attributeSystem and on
		/// levelScore starting at zero.
		/// </summary>
		public void SetupDNA(LifeBlockModel model, string empathicHash)
		{
			this.model = model;

			this.empathicHash = empathicHash;

			lifeblocks = new HashSet<LifeBlockData>();

			this.RecursiveParse(model);

			GameObject Level;
			int level;

			// Hatch time is a whole number of minutes; integer Random.Range excludes its upper
			// bound, so level 0 gets 5 to 9 minutes, that is 300 to 540 seconds.
			if (levelScore < Level1Cutoff)
			{
				level = 0;
				Level = this.Levels[0];
				attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, 25f);
				this.hatchTime = UnityEngine.Random.Range(5, 10) * 60f;
			}
			else if (levelScore < Level2Cutoff)
			{
				level = 1;
				Level = this.Levels[1];
				attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, 100f);
				this.hatchTime = UnityEngine.Random.Range(7, 12) * 60f;
			}
			else if (levelScore < Level3Cutoff)
			{
				level = 2;
				Level = this.Levels[2];
				attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, 250f);
				this.hatchTime = UnityEngine.Random.Range(10, 15) * 60f;
			}
			else if (levelScore < Level4Cutoff)
			{
				level = 3;
				Level = this.Levels[3];
				attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, 500f);
				this.hatchTime = UnityEngine.Random.Range(12, 17 ) * 60f;
			}
			else
			{
				level = 4;
				Level = this.Levels[4];
				attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, 1000f);
				this.hatchTime = UnityEngine.Random.Range(15, 20) * 60f;
			}

			Level.gameObject.SetActive(true);

			// TakeDamage applies impulses through this helper, so it needs SetupDNA or SetEggLevel
			// to have run.
			damageHelper = Level.gameObject.AddComponent<LifeBlockDamageHelper>();

			// Regenerates 10% of max health per second, for example 2.5 per second at level 0's
			// max of 25; Reset then fills health before the system registers.
			this.attributeSystem.SetRechargePerSecond(AttributeSystem.AttributeType.Health, this.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Health) * 0.1f);
			this.attributeSystem.Reset(AttributeSystem.AttributeType.Health);
			this.attributeSystem.RegisterSystem();

			// Buffered so clients that join later also show the level; the sender already did the
			// same locally above.
			this.RPC("SetEggLevel", NetworkReceivers.OthersBuffered, level);
		}

		[BRPC]
		void SetEggLevel(int level)
		{
			Levels[level].SetActive(true);
			damageHelper = Levels[level].gameObject.AddComponent<LifeBlockDamageHelper>();
		}

		/// <summary>
		/// Depth first over the tree, skipping null children; every node's points count, including
		/// data seen before.
		/// </summary>
		private void RecursiveParse(LifeBlockModel model)
		{
			lifeblocks.Add(model.Data);

			foreach (LifeBlockModel child in model.Children)
			{
				if (child != null)
				{
					this.RecursiveParse(child);
				}
			}

			this.levelScore += model.Data.AttackPoints;
			this.levelScore += model.Data.HitPoints;
		}

		public float GetHealthRatio()
		{
			return Health / attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Health);
		}

		/// <summary>
		/// Runs on the owner, from TakeDamage. itemId records the first lifeblock item chosen, or
		/// -1 if none, for the analytics event.
		/// </summary>
		private void CrackOpen()
		{
			int itemId = -1;

			// After onboarding, each distinct lifeblock rolls its ChanceToSpawn, so a chance of
			// 0.3 drops items about 30% of the time.
			if (App.Onboarding.eggDone)
			{
				foreach (LifeBlockData lifeblock in lifeblocks)
				{
					float spawnChanceRand = Random.value;

					if (spawnChanceRand < lifeblock.ChanceToSpawn)
					{
						// Integer Range excludes the upper bound: MaxToSpawn 4 gives 1 to 3 items.
						int amountToSpawn = Random.Range(1, lifeblock.MaxToSpawn);

						if (itemId == -1)
						{
							itemId = lifeblock.ItemId;
						}

						for (int i = 0; i < amountToSpawn; i++)
						{
							// Each item appears within a unit sphere around a point 1 unit above
							// the egg and is dropped with the egg's rigidbody velocity.
							App.EntityFactory.InstantiateItem(lifeblock.ItemId, this.transform.position + UnityEngine.Random.insideUnitSphere + Vector3.up, Quaternion.identity, this, null, -1, -1, (item) =>
							{
								item.Drop(rigidbody.velocity);
							});
						}
					}
				}
			}
			else
			{
				// During onboarding every lifeblock drops exactly one item, with no chance roll.
				foreach (LifeBlockData lifeblock in lifeblocks)
				{
					if (itemId == -1)
					{
						itemId = lifeblock.ItemId;
					}

					int amountToSpawn = Random.Range(1, lifeblock.MaxToSpawn);

					for (int i = 0; i < 1; i++)
					{
						App.EntityFactory.InstantiateItem(lifeblock.ItemId, this.transform.position + UnityEngine.Random.insideUnitSphere + Vector3.up, Quaternion.identity, this, null, -1, -1, (item) =>
						{
							item.Drop(rigidbody.velocity);
						});
					}
				}
			}

			App.Onboarding.EggDone();

			// The post-increment sends the count before this break and then raises the local
			// total.
			Analytics.Track("eggsBroken", new Dictionary<string, object>
			{
				{ "actionCount", App.LocalPlayer.playerAnalytics.eggsBroken++ },
				{ "gameMode", App.GameplayTypeInt },
				{ "gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime) },
				{ "itemID", itemId },
				{ "steamID", Analytics.steamID },
				{ "worldPosition", transform.position.x + ":" + transform.position.y + ":" + transform.position.z },
			});

			// Plays the sound on all clients, then stops pending coroutines such as the hostile
			// reset before the egg is destroyed across the network.
			URPC("EggCrackOpen", NetworkReceivers.All, this.transform.position);

			StopAllCoroutines();

			Networking.Destroy(this);
		}

		void SpawnCreature()
		{
			URPC("EggCrackOpen", NetworkReceivers.All, this.transform.position);

			Networking.Destroy(this);

			App.EntityFactory.AddCreature(this.model, this.transform.position, false, null);
		}

		[BRPC]
		public void EggCrack(Vector3 position)
		{
			MasterAudio.PlaySound3DAtVector3AndForget("EggCrack", position);
		}

		[BRPC]
		public void EggCrackOpen(Vector3 position)
		{
			MasterAudio.PlaySound3DAtVector3AndForget("EggCrackOpen", position);
		}

		public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
		{
			// Pushes the level model away from the attacker, scaled by damage over health before
			// the damage lands: 10 damage at 25 health gives 5/25*10*1.6 = 3.2.
			this.damageHelper.TakeDamage(transform.position - aggressor.transform.position, (5f / this.Health) * damage * 1.6f, 1f);

			// Only the owner changes health and decides whether the egg breaks; fall damage marks
			// no one hostile.
			if (this.IsOwner)
			{
				if (!fall)
					SetHostileEntity(aggressor);

				this.attributeSystem.Decrease(AttributeSystem.AttributeType.Health, damage);

				// A threshold rather than zero, so a tiny float remainder still counts as broken.
				if (this.Health < 0.01f)
				{
					CrackOpen();
				}
				else
				{
					URPC("EggCrack", NetworkReceivers.All, this.transform.position);
				}
			}
		}

		#region IEntity:

		public string EmpathicHash
		{
			get { return this.empathicHash; }
		}

		public string BroadEmpathicHash
		{
			get { return "Egg"; }
		}

		public EntityType EntityType
		{
			get { return EntityType.Egg; }
		}

		public int AttackRating
		{
			get { return 0; }
		}

		public float CuriosityRating
		{
			get { return 1f; }
		}

		public Vector3 Velocity
		{
			get { return Vector3.zero; }
		}

		public float Health
		{
			get { return this.attributeSystem.GetValue(AttributeSystem.AttributeType.Health); }
		}

		#endregion IEntity

		/// <summary>
		/// Field order must match ReadData: transform, model, timeSpentNear, hatchTime.
		/// </summary>
		public void WriteData(BinaryWriter writer)
		{
			Serialization.WriteTransform(this.transform, writer);

			LifeBlockModel.WriteData(model, writer);

			writer.Write(this.timeSpentNear);
			writer.Write(this.hatchTime);
		}

		/// <summary>
		/// Derives the empathic hash from the model's species classification instead of reading it
		/// from the data, then applies the saved timers to the new egg.
		/// </summary>
		public static void ReadData(BinaryReader reader)
		{
			Vector3 pos;
			Quaternion rot;
			Serialization.ReadTransform(reader, out pos, out rot);

			LifeBlockModel model = LifeBlockModel.ReadData(reader, null);

			float timeSpentNear = reader.ReadSingle();
			float hatchTime = reader.ReadSingle();

			CreatureClassification classification = new CreatureClassification();
			classification.BuildClassification(model);

			App.EntityFactory.InstantiateEgg(pos, rot, model, classification.SpeciesHash, (eggEntity) =>
			{
				eggEntity.timeSpentNear = timeSpentNear;
				eggEntity.hatchTime = hatchTime;
			});
		}

		#region IEntity
		public NetworkedMonoBehavior NetworkedObject
		{
			get { return this; }
		}

		public new string Name
		{
			get { return this.gameObject.name; }
		}
		#endregion

		/// <summary>
		/// Undoes Awake's registration with the chunk manager and removes the egg from EggHatcher.
		/// </summary>
		private void OnDestroy()
		{
			App.ChunkManager.entities.Remove(this);

			App.EggHatcher.RemoveEgg(this);
			App.ChunkManager.loadedCreatures--;
		}

		#region IEntity
		/// <summary>
		/// IEntity callers get Unity's transform even before the cached field is set.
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
				return base.gameObject;
			}
		}
		#endregion
	}
}
