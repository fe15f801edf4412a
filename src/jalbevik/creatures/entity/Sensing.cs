/*
 * Tracks which entities are inside this object's trigger collider, accumulates how long each one
 * stays near, and answers queries for food, threats, balls, nearest entity, friends and
 * nonfriends. Trigger enter and exit keep the targets list and the timeEntered start times in
 * step, and a five-second coroutine flushes elapsed time into the controller's empathic
 * intelligence. Every public query first strips null entries, then filters or ranks the targets
 * and usually gates each candidate through TargetValid. TargetValid accepts a target that was
 * recently touched or that one of the creature's eyes can see within AwarenessDistance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using jalbevik.creatures.entity;
using jalbevik.creatures.ai;
using jalbevik.creatures.entity.empathicintelligence;
using jalbevik.creatures.lifeblock;
using com.jalbevik.practicalik;

namespace jalbevik.creatures.entity
{
    public class Sensing : MonoBehaviour
    {

        /// <summary>
        /// Layers the eye raycasts in TargetValid can hit, so it decides which colliders can block
        /// or reveal a target.
        /// </summary>
        public LayerMask layerMask;
        public float fieldOfViewAngle = 110f;
        /// <summary>
        /// Maximum distance from an eyeball at which a target can be seen; touched targets skip
        /// this limit.
        /// </summary>
        public float AwarenessDistance = 30f;

        /// <summary>
        /// Layer index compared against each raycast hit's layer, so a terrain hit ends that eye's
        /// line of sight.
        /// </summary>
        private LayerMask terrainLayer;

        /// <summary>
        /// Entities currently inside the trigger, with no duplicates and never this creature
        /// itself; the distance queries reorder it in place.
        /// </summary>
        private List<IEntity> targets;
        /// <summary>
        /// Entities felt by touch within the last three seconds, which TargetValid treats as
        /// perceivable without a line of sight.
        /// </summary>
        private List<IEntity> touchedTargets;

        /// <summary>
        /// Exposes the live list rather than a copy, so its order changes whenever a distance query
        /// sorts it.
        /// </summary>
        public List<IEntity> Targets { get { return targets; } }

        private Transform transform;
        private CreatureController controller;
        /// <summary>
        /// Start of the not yet counted time near each tracked entity; the value is reset after
        /// each flush so no span is counted twice.
        /// </summary>
        private Dictionary<IEntity, float> timeEntered;

        // Use this for initialization
        void Awake()
        {
            targets = new List<IEntity>();
            touchedTargets = new List<IEntity>();
            timeEntered = new Dictionary<IEntity, float>();
            transform = gameObject.transform;
            terrainLayer = LayerMask.NameToLayer(App.Layers.Terrain);
            controller = GetComponentInParent<CreatureController>();
            // Starts the periodic time flush, which runs for as long as this component lives.
            StartCoroutine(UpdateTimeNear());
        }
        IEnumerator UpdateTimeNear()
        {
            while(true)
            {
                // Iterates over a copy of the keys because the loop writes to the dictionary,
                // which would invalidate an enumeration of the live key collection.
                List<IEntity> keys = new List<IEntity>(timeEntered.Keys);
                foreach(var entity in keys)
                {
                    if(!ObjectUtility.IsNullOrDestroyed(entity))
                    {
                        // Example: an entity entered at t=12 and the tick runs at t=15, so 3
                        // seconds are added and the start moves to 15; an exit at t=17 then adds
                        // only 2.
                        var time = Time.time - timeEntered[entity];
                        controller.empathicIntelligence.AddTimeSpentNear(entity, time);
                        timeEntered[entity] = Time.time;
                    }
                }
                yield return new WaitForSeconds(5f);
            }
        }
        void OnTriggerEnter(Collider other)
        {
            // Only objects tagged Entity or Temporary are tracked; everything else that enters the
            // trigger is ignored.
            if(other.gameObject.tag == "Entity" || other.gameObject.tag == "Temporary")
            {
                IEntity target = Entity.GetEntity(other.gameObject);
                if(ObjectUtility.IsNullOrDestroyed(target))
                {
                    return;
                }
                // Entities without an empathic hash are never tracked, so later hash comparisons
                // in NearestNonfriends see a non-null value.
                if(target.EmpathicHash == null)
                {
                    return;
                }
                // The duplicate check also protects timeEntered.Add below, which would throw on a
                // key that is already present.
                if(targets.Count > 0 && targets.Contains(target))
                {
                    return;
                }
                if (target == controller)
                {
                    return;
                }
                targets.Add(target);
                timeEntered.Add(target, Time.time);
            }
        }
        /// <summary>
        /// Removes the entity from both lists and flushes its time since the last periodic tick; a
        /// destroyed entity gets no final flush.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            var target = Entity.GetEntity(other.gameObject);
            targets.Remove(target);
            touchedTargets.Remove(target);
            if(!ObjectUtility.IsNullOrDestroyed(target) 
                && timeEntered.ContainsKey(target))
            {
                var time = Time.time - timeEntered[target];
                controller.empathicIntelligence.AddTimeSpentNear(target, time);
                timeEntered.Remove(target);
            }
        }
        /// <summary>
        /// Marks an entity as perceivable for three seconds. A repeat touch inside that window does
        /// not restart the timer, so the mark expires three seconds after the first touch.
        /// </summary>
        public void FeltEntity(IEntity entity)
        {
            if(!touchedTargets.Contains(entity))
            {
                touchedTargets.Add(entity);
                // Guards against starting a coroutine on a component Unity has already destroyed.
                if(this != null)
                {
                    StartCoroutine(RemoveFeltEntity(entity));
                }
            }
        }
        IEnumerator RemoveFeltEntity(IEntity entity)
        {
            yield return new WaitForSeconds(3f);
            touchedTargets.Remove(entity);
        }
        /// <summary>
        /// Sorts the shared targets list in place, nearest first, measured from this object's
        /// position.
        /// </summary>
        void SortTargetsByDistance()
        {
            targets.Sort((t1, t2) => (Vector3.Distance(t1.transform.position, transform.position)).CompareTo(Vector3.Distance(t2.transform.position, transform.position)));
        }
        /// <summary>
        /// Decides whether the creature perceives a target: never the local player while the
        /// creature is player controlled, always if recently touched, and otherwise only when some
        /// eye has a clear ray to it.
        /// </summary>
        public bool TargetValid(IEntity target)
        {
            if(controller.PlayerControlled && target == App.LocalPlayer)
            {
                return false;
            }
            if(touchedTargets.Contains(target))
            {
                return true;
            }
            foreach(LifeBlock eye in controller.Creature.eyeBlocks)
            {
                // The cast expects every eye block's attachable to be a DraggableEye.
                DraggableEye draggableEye = (DraggableEye)eye.Attachable;
                var delta = target.transform.position - draggableEye.EyeballTransform.position;
                var angle = Vector3.Angle(delta, draggableEye.EyeballTransform.transform.forward);
                // Targets farther than AwarenessDistance from this eye are skipped; a later eye
                // may still see them.
                if (delta.magnitude < AwarenessDistance)
                {
                    var ray = new Ray(draggableEye.EyeballTransform.position, delta.normalized);
                    // The ray runs one unit past the target's pivot so that the target's own
                    // collider is reached.
                    RaycastHit[] hits = Physics.RaycastAll(ray, delta.magnitude + 1, layerMask.value);
                    var list = new List<RaycastHit>(hits);
                    // RaycastAll returns hits in no set order, so they are sorted nearest first
                    // before walking them.
                    list.Sort((r1, r2) => r1.distance.CompareTo(r2.distance));
                    foreach (var raycast in list)
                    {
                        // Terrain in front of the target blocks this eye, but other non-terrain
                        // colliders are passed over without blocking.
                        if (raycast.collider.gameObject.layer == terrainLayer)
                        {
                            break;
                        }
                        else if (Entity.GetEntity(raycast.collider.gameObject) == target)
                        {
                            return true;
                        }
                    }

                }
            }
            return false;
        }
        public bool ContainsEntity(IEntity target)
        {
            return targets.Contains(target);
        }
        /// <summary>
        /// Clears every null or destroyed entry from both lists (a destroyed collider gets no OnTriggerExit).
        /// </summary>
        void RemoveNulls()
        {
            targets.RemoveAll(utility.ObjectUtility.IsNullOrDestroyed);
            touchedTargets.RemoveAll(utility.ObjectUtility.IsNullOrDestroyed);
        }

        /// <summary>
        /// Collects edible targets whose food index exceeds a hunger-dependent threshold and
        /// returns them in ascending order of that index.
        /// </summary>
        private IEntity[] TargetsSortedByDesireToEat()
        {
            var dictionary = new SortedDictionary<float, IEntity>();
            foreach (var target in targets)
            {
                // Herbivores consider only Food and Breakable targets.
                if (controller.Creature.DietType == Creature.CreatureDietType.Herbivore)
                {
                    if (target.EntityType != EntityType.Food && target.EntityType != EntityType.Breakable)
                    {
                        continue;
                    }
                }
                if (target.EntityType == EntityType.Food ||
                    target.EntityType == EntityType.Creature ||
                    target.EntityType == EntityType.Weapon ||
                    target.EntityType == EntityType.Breakable ||
                    target.EntityType == EntityType.Egg)
                {
                    // Breakables count only for non-carnivores, only when they are food, and only
                    // while their fruit is available.
                    if (target.EntityType == EntityType.Breakable)
                    {
                        if (controller.Creature.DietType == Creature.CreatureDietType.Carnivore)
                        {
                            continue;
                        }
                        var breakable = (BreakableEntityController)target;
                        if (breakable.isFood)
                        {
                            var interaction = breakable.GetComponentInChildren<FruitInteraction>();
                            if (!interaction.FruitAvailable)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    var normalizedEnergy = controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Energy);
                    // The bar moves from LowFoodIndex at zero energy to HighFoodIndex at full
                    // energy; at half energy it sits midway between them.
                    var foodThreshold = Mathf.Lerp(EmpathicIntelligence.LowFoodIndex, EmpathicIntelligence.HighFoodIndex, normalizedEnergy);
                    var foodIndex = controller.empathicIntelligence.FoodIndex(target);
                    if (foodIndex > foodThreshold)
                    {
                        // Equal indices are nudged upward so that both targets keep an entry in
                        // the sorted dictionary.
                        while (dictionary.ContainsKey(foodIndex))
                        {
                            foodIndex += 0.0000001f;
                        }
                        dictionary.Add(foodIndex, target);
                    }
                }
            }
            return dictionary.Values.ToArray();
        }
        /// <summary>
        /// Returns the first target in TargetsSortedByDesireToEat order that still exists and is
        /// perceivable, or null when none qualifies.
        /// </summary>
        public IEntity FindFood()
        {
            RemoveNulls();
            if (targets.Count == 0)
            {
                return null;
            }
            var sortedTargets = TargetsSortedByDesireToEat();
            foreach (IEntity target in sortedTargets)
            {
                if (!ObjectUtility.IsNullOrDestroyed(target) && TargetValid(target))
                {
                    return target;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps targets whose threat index exceeds PositiveThreatIndex, ordered by descending
        /// index, and uses the same tie-nudging as the food ranking.
        /// </summary>
        private IEntity[] TargetsSortedByThreatLevel()
        {
            var dictionary = new SortedDictionary<float, IEntity>();
            foreach (var target in targets)
            {
                var threatIndex = controller.empathicIntelligence.ThreatIndex(target);
                if (threatIndex > EmpathicIntelligence.PositiveThreatIndex)
                {
                    while (dictionary.ContainsKey(threatIndex))
                    {
                        threatIndex += 0.0000001f;
                    }
                    dictionary.Add(threatIndex, target);
                }
            }
            return dictionary.Values.Reverse().ToArray();
        }

        /// <summary>
        /// Walks the threat ranking and returns the first existing, perceivable target, skipping
        /// creatures whose diet is herbivore.
        /// </summary>
        public IEntity LargestThreat()
        {
            RemoveNulls();
            if (targets.Count == 0)
            {
                return null;
            }
            var sortedTargets = TargetsSortedByThreatLevel();
            foreach (IEntity target in sortedTargets)
            {
                if (!ObjectUtility.IsNullOrDestroyed(target))
                {
                    if(target.EntityType == EntityType.Creature)
                    {
                        var c = (CreatureController)target;
                        if (c.Creature.DietType == Creature.CreatureDietType.Herbivore)
                        {
                            continue;
                        }
                    }
                    if (TargetValid(target))
                    {
                        return target;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts targets by distance and returns the closest existing, perceivable Ball, or null.
        /// </summary>
        public IEntity NearestBall()
        {
            RemoveNulls();
            if (targets.Count == 0)
            {
                return null;
            }
            SortTargetsByDistance();
            for (int i = 0; i < targets.Count; i++)
            {
                IEntity target = targets[i];
                if (!ObjectUtility.IsNullOrDestroyed(target) && target.EntityType == EntityType.Ball)
                {
                    if (TargetValid(target))
                    {
                        return target;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the closest perceivable target of any type.
        /// </summary>
        public IEntity NearestEntity()
        {
            RemoveNulls();
            if (targets.Count == 0)
            {
                return null;
            }
            SortTargetsByDistance();
            for (int i = 0; i < targets.Count; i++)
            {
                IEntity target = targets[i];
                if (TargetValid(target))
                {
                    return target;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns every target whose friend index exceeds AcceptedFriendIndex, nearest first;
        /// perception is not checked here.
        /// </summary>
        public List<IEntity> NearestFriends() {
            RemoveNulls();
            var friends = new List<IEntity>();
            if (targets.Count > 0)
            {
                SortTargetsByDistance();
                for (int i = 0; i < targets.Count; i++)
                {
                    IEntity target = targets[i];
                    if (controller.empathicIntelligence.FriendIndex(target) > EmpathicIntelligence.AcceptedFriendIndex)
                    {
                        friends.Add(target);
                    }
                }
            }
            return friends;
        }
        /// <summary>
        /// Returns perceivable targets, nearest first, whose empathic hash differs from this
        /// creature's; the friend index is not consulted.
        /// </summary>
        public List<IEntity> NearestNonfriends()
        {
            RemoveNulls();
            var nonFriends = new List<IEntity>();
            if (targets.Count > 0)
            {
                SortTargetsByDistance();
                for (int i = 0; i < targets.Count; i++)
                {
                    IEntity target = targets[i];
                    if (target.EmpathicHash.Equals(controller.EmpathicHash))
                    {
                        continue;
                    }
                    else if(!TargetValid(target))
                    {
                        continue;
                    }
                    nonFriends.Add(target);
                }
            }
            return nonFriends;
        }

        void OnDrawGizmos()
        {
        }

    }

}
