/*
 * Runs a destructible world object owned by a chunk. InitEntity picks its data and a pooled
 * appearance and fills its health, and TakeDamage shakes the appearance and lowers health. At zero
 * health it reports an analytics event and spawns item drops. Removal goes through the
 * ChunkController's RemoveBreakable with the stored index, either directly or from each spawned
 * item's callback, and OnDestroy hands the pooled appearance back. Its IEntity members return
 * fixed values.
 */
using BeardedManStudios.Network;
using jalbevik.creatures.lifeblock;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity
{
    public class BreakableEntityController : MonoBehaviour, IEntity
	{
		[NonSerialized]
		public new Transform transform;
		[NonSerialized]
		public AttributeSystem AttributeSystem;

		public BreakableEntityData data;

		public int varationIndex;
		GameObject appearance;
		LifeBlockDamageHelper damageHelper;
		ChunkController networkedObject;

		public int index;

		public bool isFood;

		public Action EntityDestroyed;

		public float Health => AttributeSystem.GetValue(AttributeSystem.AttributeType.Health);

		Transform IEntity.transform => base.transform;
		GameObject IEntity.gameObject => base.gameObject;
		public string EmpathicHash => "BreakableEntity";
		public string BroadEmpathicHash => "BreakableEntity";
		public EntityType EntityType => EntityType.Breakable;
		public int AttackRating => 0;
		public float CuriosityRating => 1f;
		public Vector3 Velocity => Vector3.zero;
		public NetworkedMonoBehavior NetworkedObject => networkedObject;
		public string Name => gameObject.name;

		protected void Awake()
		{
			transform = GetComponent<Transform>();
			AttributeSystem = GetComponent<AttributeSystem>();

			// Energy is set not to diminish for breakables.
			AttributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, false);
		}

		public void InitEntity(int id, int varationIndex, ChunkController ctrl, int index)
		{
			networkedObject = ctrl;
			this.index = index;
			data = App.GameData.GetBreakableEntityData(id);

			this.varationIndex = varationIndex;
			// varationIndex selects one of the data's prefab names; the appearance is parented at
			// the local origin so it sits on this object.
			appearance = App.Pool.GetPrefab(data.prefabNames[varationIndex]);
			appearance.transform.SetParent(transform, false);
			appearance.transform.localPosition = Vector3.zero;
			appearance.transform.localRotation = Quaternion.identity;

			damageHelper = appearance.gameObject.GetComponent<LifeBlockDamageHelper>();
			if (damageHelper == null)
				damageHelper = appearance.gameObject.AddComponent<LifeBlockDamageHelper>();

			// Health starts full at the data's hitPoints.
			AttributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, data.hitPoints);
			AttributeSystem.Reset(AttributeSystem.AttributeType.Health);
			
			DynamicBone dynamicBone = gameObject.GetComponentInChildren<DynamicBone>();
			if (dynamicBone)
			{
				dynamicBone.enabled = false;
			}

			LifeBlockHelper script = gameObject.GetComponentInChildren<LifeBlockHelper>();
			if (script)
			{
				script.OnCreatureAttachment(null);
				// An exact type check, so only a FruitInteraction itself, not a subclass, marks
				// this object as food.
				if (script.GetType() == typeof(FruitInteraction))
				{
					isFood = true;
				}
			}
		}

		public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
		{
			if (Health <= 0)
				return;
			if (!ObjectUtility.IsNullOrDestroyed(aggressor))
            {
				// The shake strength uses health before this hit: at 20 health, 10 damage gives 5
				// / 20 * 10 * 1.6 = 4, pushed away from the aggressor.
				damageHelper.TakeDamage((transform.position - aggressor.transform.position), (5f / Health) * damage * 1.6f, 1f);
			}

			AttributeSystem.Decrease(AttributeSystem.AttributeType.Health, damage);
			if (Health == 0)
			{
				// Objects with items drop them and are removed through the spawn callbacks;
				// objects without items are removed at once.
				if (data.itemId.Length > 0)
                {
					string killerEntity = "None";
					int actionCount = -1;
					if (!ObjectUtility.IsNullOrDestroyed(aggressor))
					{
						killerEntity = aggressor.EntityType.ToString();
						if(aggressor.gameObject.GetComponent<PlayerController>() != null)
                        {
							// Bumps the player's own counter and sends the new value; actionCount
							// stays -1 when the aggressor is missing or not a player.
							actionCount = ++aggressor.gameObject.GetComponent<PlayerController>().playerAnalytics.breakableBroken;
						}
						
					}
					Analytics.Track("breakableBroken", new Dictionary<string, System.Object> {
																  {"gameTime", Mathf.RoundToInt(Time.time - App.GameStartedTime)},
																  {"itemID", data.itemId[0]},
																  {"killerID", killerEntity },
																  {"gameMode", App.GameplayTypeInt },
																  {"steamID", Analytics.steamID },
                                                                  { "actionCount", actionCount },
                                                                  { "worldPosition", transform.position.x+":"+ transform.position.y + ":" + transform.position.z }
															  });

					for (int i = 0; i < data.itemId.Length; i++)
					{
						int id = data.itemId[i];
						// Integer Random.Range excludes its top, so each item id drops between 1
						// and maxDrops - 1 copies, for example 1 to 3 when maxDrops is 4; a
						// maxDrops of 1 still gives one.
						for (int j = UnityEngine.Random.Range(1, data.maxDrops); j > 0; j--)
						{
							Vector3 pos = UnityEngine.Random.insideUnitSphere;
							pos.y = 2f;
							App.EntityFactory.InstantiateItem(id, transform.position + pos, UnityEngine.Random.rotation, this, null, -1, -1, delegate (ItemEntity itemEntity)
							{
								if (this != null)
								{ // accounting for multiple entities within chunks damage event breakable could have been destroyed instantly due to
                                  // Items wont spawn within a few centimeters of breakable weirdly enough.
									if (EntityDestroyed != null)
										EntityDestroyed();
									networkedObject.RemoveBreakable(index);
								}

								itemEntity.Drop();
							});
						}
					}

				} else if (this != null)
                {
					networkedObject.RemoveBreakable(index);
				}
			}
		}

		void OnDestroy()
		{
			// The appearance came from the pool, so it is unparented and returned for reuse.
			if (appearance != null)
			{
				appearance.transform.SetParent(null);
				App.Pool.ReturnPrefab(appearance);
			}
		}

		void OnDropSpawned(ItemEntity itemEntity)
        {
			if (this != null)
			{ // accounting for multiple entities within chunks damage event breakable could have been destroyed instantly due to
			  // Items wont spawn within a few centimeters of breakable weirdly enough.
				if (EntityDestroyed != null)
					EntityDestroyed();
				networkedObject.RemoveBreakable(index);
			}

			itemEntity.Drop();
		}

		public void WriteData(BinaryWriter writer)
		{
		}
	}
}
