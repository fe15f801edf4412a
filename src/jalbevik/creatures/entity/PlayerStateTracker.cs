/*
 * Turns the player's actions into time spent per activity, and sends two analytics reports each
 * time the day/night phase flips. Other code calls the static AddActivity to add to per-category
 * counts. A coroutine started by Init calls CalculateState every timeChunkSize seconds; it picks
 * the leading activity of that chunk, adds the chunk's elapsed time to one PlayerState bucket and
 * rolls the counts into a running total. Update watches the time of day and calls SendData on each
 * transition, which reports and zeroes the buckets and totals. All tallies are static, so every
 * instance shares them and Init must run before AddActivity.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace jalbevik.creatures.entity
{
    public class PlayerStateTracker : MonoBehaviour
    {
        /// <summary>
        /// Counts are indexed by ActionCategories value; Init sizes the array from the number of
        /// enum members.
        /// </summary>
        public class PlayerActionCounter
        {
            public int[] counts;
            public float distanceMoved;
        }

        /// <summary>
        /// Values double as array indices and their names become report keys, so they must stay
        /// contiguous from 0.
        /// </summary>
        public enum ActionCategories
        {
            LifeblocksCollected = 0,
            FoodCollected = 1,
            MaterialsCollected = 2,
            CreaturesKilled = 3,
            CreaturesInteracted = 4,
            LifeblocksPlaced = 5,
            StructuresPlaced = 6,
        }
        /// <summary>
        /// Also used as indices into timeBuckets, which Init sizes from the member count, so values
        /// must stay contiguous from 0.
        /// </summary>
        public enum PlayerState
        {
            Exploring = 0,
            CreatureBuilding = 1,
            StructureBuilding = 2,
            GatheringFood = 3,
            GatheringMaterials = 4,
            GatheringEggs = 5,
            HuntingCreatures = 6,
            CreatureInteraction = 7,
            Waiting = 8,
        }

        /// <summary>
        /// Tallies for the current chunk, which CalculateState zeroes; totalCounter accumulates
        /// them until SendData reports and clears its counts.
        /// </summary>
        public static PlayerActionCounter counter;
        public static PlayerActionCounter totalCounter;
        public static float lastCalculation;
        /// <summary>
        /// Seconds spent in each PlayerState since the last report, indexed by PlayerState value.
        /// </summary>
        public static float[] timeBuckets;
        public static float timeChunkSize;
        public static bool nightSkipped;
        /// <summary>
        /// Handle of the running CheckState loop, replaced on every iteration so that Init can stop
        /// whichever run is current.
        /// </summary>
        public static Coroutine CheckStateFunction;
        bool started;
        /// <summary>
        /// Phase seen on the last Update. It starts true in Init, so the first report fires when
        /// night begins.
        /// </summary>
        bool isDay;
        /// <summary>
        /// Adds to the current chunk only, and throws a NullReferenceException if Init has not yet
        /// created counter.
        /// </summary>
        public static void AddActivity(ActionCategories category, int count = 1)
        {
            counter.counts[(int)category] += count;
        }

        /// <summary>
        /// Charges the time since the previous call to the one state that best explains this
        /// chunk's counts. Example: Food 5, Materials 2, no kills; Food leads with 5, which reaches
        /// 4, so GatheringFood gets the time. If CreaturesKilled leads, no branch matches and the
        /// time goes into no bucket.
        /// </summary>
        public static void CalculateState()
        {
            float elapsed = (Time.time - lastCalculation);
            lastCalculation = Time.time;

            int highestCount = 0;
            int highestCategory = 0;
            // Strict greater-than means a tie keeps the lower index; Food 3 and Materials 3 count
            // as Food.
            for (int i = 0; i < totalCounter.counts.Length; i++)
            {
                totalCounter.counts[i] += counter.counts[i];
                if (counter.counts[i] > highestCount)
                {
                    highestCount = counter.counts[i];
                    highestCategory = i;
                }
            }
            totalCounter.distanceMoved += counter.distanceMoved;

            // With no actions at all, more than 10 units moved counts as exploring, otherwise as
            // waiting.
            if (highestCount == 0)
            {
                if (counter.distanceMoved > 10f)
                {
                    timeBuckets[(int)PlayerState.Exploring] += elapsed;
                }
                else
                {
                    timeBuckets[(int)PlayerState.Waiting] += elapsed;
                }
            }
            else if (highestCategory == (int)ActionCategories.LifeblocksCollected)
            {
                if (counter.counts[(int)ActionCategories.CreaturesKilled] > 0)
                {
                    timeBuckets[(int)PlayerState.HuntingCreatures] += elapsed;
                }
                else
                {
                    timeBuckets[(int)PlayerState.GatheringEggs] += elapsed;
                }
            }
            else if (highestCategory == (int)ActionCategories.LifeblocksPlaced)
            {
                timeBuckets[(int)PlayerState.CreatureBuilding] += elapsed;
            }
            else if (highestCategory == (int)ActionCategories.StructuresPlaced)
            {
                timeBuckets[(int)PlayerState.StructureBuilding] += elapsed;
            }
            else if (highestCategory == (int)ActionCategories.FoodCollected 
                       || highestCategory == (int)ActionCategories.MaterialsCollected)
            {
                // Fewer than 4 pickups is treated like an idle chunk and falls back to the
                // distance test.
                if (highestCount < 4)
                {
                    if (counter.distanceMoved > 10f)
                    {
                        timeBuckets[(int)PlayerState.Exploring] += elapsed;
                    }
                    else
                    {
                        timeBuckets[(int)PlayerState.Waiting] += elapsed;
                    }
                }
                else if (highestCategory == (int)ActionCategories.FoodCollected)
                {
                    timeBuckets[(int)PlayerState.GatheringFood] += elapsed;
                }
                else
                {
                    timeBuckets[(int)PlayerState.GatheringMaterials] += elapsed;
                }
            }
            else if (highestCategory == (int)ActionCategories.CreaturesInteracted)
            {
                // One interaction is not enough; CreatureInteraction needs two or more.
                if (highestCount < 2)
                {
                    if (counter.distanceMoved > 10f)
                    {
                        timeBuckets[(int)PlayerState.Exploring] += elapsed;
                    }
                    else
                    {
                        timeBuckets[(int)PlayerState.Waiting] += elapsed;
                    }
                }
                else
                {
                    timeBuckets[(int)PlayerState.CreatureInteraction] += elapsed;
                }
            }

            elapsed = 0;

            // Only the per-chunk counts are cleared; the totals keep what was just rolled in.
            for (int i = 0; i < counter.counts.Length; i++)
            {
                counter.counts[i] = 0;
            }
            counter.distanceMoved = 0;
        }

        /// <summary>
        /// Sends one report per phase change, judged against the last phase seen; nothing happens
        /// before Init.
        /// </summary>
        void Update()
        {
            if (!started)
            {
                return;
            }

            if (isDay && App.TimeOfDay.IsNight)
            {
                isDay = false;
                // True means the phase that ended was day, so SendData reports isNight as false.
                SendData(true);
            }
            else if (!isDay && App.TimeOfDay.IsDay)
            {
                isDay = true;
                SendData(false);
            }
        }

        public void Init()
        {
            lastCalculation = Time.time;
            nightSkipped = false;
            timeBuckets = new float[Enum.GetNames(typeof(PlayerState)).Length];
            timeChunkSize = 30;
            counter = new PlayerActionCounter();
            totalCounter = new PlayerActionCounter();
            counter.counts = new int[Enum.GetNames(typeof(ActionCategories)).Length];
            totalCounter.counts = new int[counter.counts.Length];
            // Stops any earlier loop so that repeated Init calls don't run two chunk timers.
            if (CheckStateFunction != null)
            {
                StopCoroutine(CheckStateFunction);
            }
            CheckStateFunction = StartCoroutine(CheckState());
            started = true;
            isDay = true;
        }

        public IEnumerator CheckState()
        {
            yield return new WaitForSeconds(timeChunkSize);
            CalculateState();
            // Each run starts the next, giving one calculation every timeChunkSize seconds (30
            // after Init).
            CheckStateFunction = StartCoroutine(CheckState());
        }

        /// <summary>
        /// First closes the partial chunk so its time is included. Then it sends bucket times and
        /// total counts as two separate events that share the same header fields. The parameter
        /// shadows the field and describes the phase that just ended.
        /// </summary>
        public static void SendData(bool isDay)
        {
            CalculateState();
            string reportName = "dayCompleted";
            string reportNameCounts = "dayCompletedCounts";
            Dictionary<string, System.Object> reportInfo = new Dictionary<string, System.Object>();
            reportInfo.Add("nightSkipped", nightSkipped);
            reportInfo.Add("isNight", !isDay);
            reportInfo.Add("gameMode", App.GameplayTypeInt);
            reportInfo.Add("steamID", Analytics.steamID);
            for (int i = 0; i < timeBuckets.Length; i++)
            {
                // Keys look like playerStateExploring; seconds are rounded to whole numbers, and
                // each bucket is zeroed as it is read.
                reportInfo.Add("playerState" + Enum.GetName(typeof(PlayerState), i), Mathf.RoundToInt(timeBuckets[i]));
                timeBuckets[i] = 0;
            }
            Analytics.Track(reportName, reportInfo);
            reportInfo.Clear();
            reportInfo.Add("nightSkipped", nightSkipped);
            reportInfo.Add("isNight", !isDay);
            reportInfo.Add("gameMode", App.GameplayTypeInt);
            reportInfo.Add("steamID", Analytics.steamID);
            for (int i = 0; i < totalCounter.counts.Length; i++)
            {
                // Keys look like playerCountFoodCollected; each total is zeroed once it has been
                // added.
                reportInfo.Add("playerCount" + Enum.GetName(typeof(ActionCategories), i), totalCounter.counts[i]);
                totalCounter.counts[i] = 0;
            }
            reportInfo.Add("playerDistanceTravelled", Mathf.RoundToInt(totalCounter.distanceMoved));
            totalCounter.distanceMoved = 0;
            Analytics.Track(reportNameCounts, reportInfo);
            nightSkipped = false;
        }
    }
}
