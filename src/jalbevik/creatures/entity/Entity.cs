/*
 * Static helpers that turn Unity game objects and physics hits into game entities. The GetEntity,
 * GetOrbEntity and GetCreature lookups search the object itself, then its children, then its
 * parents, and return the first component that is not null or destroyed. The ray and sphere-cast
 * queries sort all hits nearest first and return the first entity not excluded; the plain ray
 * versions give up at a hit on layer 16. GetEntityInSphere does the same for an overlap sphere,
 * ranked by transform distance.
 */
using jalbevik.creatures.entity;
using UnityEngine;

namespace jalbevik.creatures.entity
{
	public static class Entity
	{
		/// <summary>
		/// The object itself wins over a child or parent; null when none of the three searches
		/// finds a live entity.
		/// </summary>
		public static IEntity GetEntity(this GameObject g)
		{
			IEntity entity = g.GetComponent<IEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			entity = g.GetComponentInChildren<IEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			entity = g.GetComponentInParent<IEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			return null;
		}

		/// <summary>
		/// Same search order as GetEntity, for orb entities.
		/// </summary>
		public static IOrbEntity GetOrbEntity(this GameObject g)
		{
			IOrbEntity entity = g.GetComponent<IOrbEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			entity = g.GetComponentInChildren<IOrbEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			entity = g.GetComponentInParent<IOrbEntity>();

			if (!entity.IsNullOrDestroyed())
				return entity;

			return null;
		}

		/// <summary>
		/// Same search order as GetEntity, for creatures.
		/// </summary>
		public static jalbevik.creatures.lifeblock.ICreature GetCreature(this GameObject g)
		{
			jalbevik.creatures.lifeblock.ICreature creature = g.GetComponent<jalbevik.creatures.lifeblock.ICreature>();

			if (!creature.IsNullOrDestroyed())
				return creature;

			creature = g.GetComponentInChildren<jalbevik.creatures.lifeblock.ICreature>();

			if (!creature.IsNullOrDestroyed())
				return creature;

			creature = g.GetComponentInParent<jalbevik.creatures.lifeblock.ICreature>();

			if (!creature.IsNullOrDestroyed())
				return creature;

			return null;
		}

		/// <summary>
		/// Overload that discards the hit.
		/// </summary>
		public static IEntity GetEntityAtCameraForward(PlayerController player, LayerMask layerMask, float distance = float.PositiveInfinity, IEntity ignoreEntity = null)
		{
			RaycastHit outHit;
			return GetEntityAtCameraForward(player, layerMask, out outHit, distance, ignoreEntity);
		}

		public static IEntity GetEntityAtCameraForward(PlayerController player, LayerMask layerMask, out RaycastHit outHit, float distance = float.PositiveInfinity, IEntity ignoreEntity = null)
		{
			// RaycastAll returns hits in no set order, so they are sorted nearest first before the
			// search.
			Ray ray = new Ray(player.CameraPosition, player.CameraRotation * Vector3.forward);
			RaycastHit[] rawHits = Physics.RaycastAll(ray, distance, layerMask.value);
			System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>(rawHits);

			hits.Sort((r1, r2) =>
			{
				return r1.distance.CompareTo(r2.distance);
			});

			foreach (RaycastHit hit in hits)
			{
				// A layer 16 hit nearer than any entity ends the search with an empty hit and
				// null, so entities behind it are not returned.
				if (hit.collider.gameObject.layer == 16)
				{
					outHit = new RaycastHit();
					return null;
				}

				IEntity otherEntity = hit.collider.gameObject.GetEntity();

				// ignoreEntity is compared by reference; its hits are skipped and the next nearest
				// is tried.
				if (!otherEntity.IsNullOrDestroyed() && otherEntity != ignoreEntity)
				{
					outHit = hit;
					return otherEntity;
				}
			}

			outHit = new RaycastHit();
			return null;
		}

		public static jalbevik.creatures.lifeblock.ICreature GetCreatureAtCameraForward(PlayerController player, LayerMask layerMask, float distance = float.PositiveInfinity, IEntity ignoreEntity = null)
		{
			RaycastHit outHit;
			return GetCreatureAtCameraForward(player, layerMask, out outHit, distance, ignoreEntity);
		}

		/// <summary>
		/// Like GetEntityAtCameraForward but matches ICreature components, so entities that are not
		/// creatures are passed over.
		/// </summary>
		public static jalbevik.creatures.lifeblock.ICreature GetCreatureAtCameraForward(PlayerController player, LayerMask layerMask, out RaycastHit outHit, float distance = float.PositiveInfinity, IEntity ignoreEntity = null)
		{
			Ray ray = new Ray(player.CameraPosition, player.CameraRotation * Vector3.forward);
			RaycastHit[] rawHits = Physics.RaycastAll(ray, distance, layerMask.value);
			System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>(rawHits);

			hits.Sort((r1, r2) => 
			{
				return r1.distance.CompareTo(r2.distance);
			});

			foreach (RaycastHit hit in hits)
			{
				if (hit.collider.gameObject.layer == 16)
				{
					outHit = new RaycastHit();
					return null;
				}

				jalbevik.creatures.lifeblock.ICreature otherEntity = hit.collider.gameObject.GetCreature();

				if (!otherEntity.IsNullOrDestroyed() && otherEntity != ignoreEntity)
				{
					outHit = hit;
					return otherEntity;
				}
			}

			outHit = new RaycastHit();
			return null;
		}

		public static IEntity GetEntityAtPlayerForward(PlayerController player, LayerMask layerMask, out RaycastHit outHit, float distance = float.PositiveInfinity, params IEntity[] ignoreEntities)
		{
			// Starts 1 unit above the player's position but aims along the camera's rotation.
			Ray ray = new Ray(player.transform.position + Vector3.up, player.CameraRotation * Vector3.forward);
			RaycastHit[] rawHits = Physics.RaycastAll(ray, distance, layerMask.value);
			System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>(rawHits);

			hits.Sort((r1, r2) =>
			{
				return r1.distance.CompareTo(r2.distance);
			});

			foreach (RaycastHit hit in hits)
			{
				if (hit.collider.gameObject.layer == 16)
				{
					outHit = new RaycastHit();
					return null;
				}

				IEntity otherEntity = hit.collider.gameObject.GetEntity();

				// Skips the player's own entity and anything in ignoreEntities, compared by
				// reference.
				if (otherEntity.IsNullOrDestroyed() || otherEntity == player)
					continue;

				bool ignore = false;
				for (int i = 0; i < ignoreEntities.Length; i++)
				{
					if (otherEntity == ignoreEntities[i])
					{
						ignore = true;
						break;
					}
				}
				if (ignore)
					continue;

				outHit = hit;
				return otherEntity;
			}

			outHit = new RaycastHit();
			return null;
		}

		public static IEntity GetEntityAtPlayerForward(PlayerController player, LayerMask layerMask, out RaycastHit outHit, float radius, float distance = float.PositiveInfinity, params IEntity[] ignoreEntities)
		{
			// The cast starts radius units ahead along the player's forward; unlike the ray
			// version it has no layer 16 stop.
			Ray ray = new Ray(player.transform.position + Vector3.up + player.transform.forward * radius, player.CameraRotation * Vector3.forward);
			RaycastHit[] rawHits = Physics.SphereCastAll(ray, radius, distance, layerMask.value);
			System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>(rawHits);

			hits.Sort((r1, r2) =>
			{
				return r1.distance.CompareTo(r2.distance);
			});

			foreach (RaycastHit hit in hits)
			{
				IEntity otherEntity = hit.collider.gameObject.GetEntity();

				if (otherEntity.IsNullOrDestroyed() || otherEntity == player)
					continue;

				bool ignore = false;
				for (int i = 0; i < ignoreEntities.Length; i++)
				{
					if (otherEntity == ignoreEntities[i])
					{
						ignore = true;
						break;
					}
				}
				if (ignore)
					continue;

				outHit = hit;
				return otherEntity;
			}

			outHit = new RaycastHit();
			return null;
		}

		/// <summary>
		/// Returns the closest entity found by an overlap sphere
		/// </summary>
		/// <returns>An entity, excluding those in the ignore list. Null if no entities appropriate were found.</returns>
		public static IEntity GetEntityInSphere(Vector3 position, float radius, LayerMask layerMask, out Collider hitCollider, params IEntity[] ignoreEntities)
		{
			// Trigger colliders are ignored.
			Collider[] colliders = Physics.OverlapSphere(position, radius, layerMask.value, QueryTriggerInteraction.Ignore);

			System.Collections.Generic.List<Collider> results = new System.Collections.Generic.List<Collider>(colliders);

			// Ranks by distance to each collider's transform position, not its surface, so a large
			// collider with a distant centre can rank behind a smaller nearer one.
			results.Sort((r1, r2) =>
			{
				return Vector3.Distance(r1.transform.position, position).CompareTo(Vector3.Distance(r2.transform.position, position));
			});

			foreach (Collider collider in results)
			{
				IEntity entity = collider.gameObject.GetEntity();

				bool ignore = false;
				for (int i = 0; i < ignoreEntities.Length; i++)
				{
					if (entity == ignoreEntities[i])
					{
						ignore = true;
						break;
					}
				}
				// hitCollider is the collider through which the returned entity was found, or null
				// when none qualifies.
				if (entity.IsNullOrDestroyed() || ignore)
					continue;

				hitCollider = collider;
				return entity;
			}

			hitCollider = null;
			return null;
		}
	}
}
