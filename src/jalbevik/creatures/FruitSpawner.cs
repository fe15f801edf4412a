/*
 * Spreads respawn checks over frames by checking a run of fruits.Count times the frame time in
 * each Update, so the whole list is visited about once per second. Each frame resumes where the
 * last one stopped and wraps to the front after the end. Null or destroyed entries are removed as
 * they are met.
 */
using jalbevik.creatures.lifeblock;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures {
    public class FruitSpawner : MonoBehaviour {

        public List<FruitInteraction> fruits;

        public int groupSize;
        public int firstIndex;
        public int lastIndex;

        private void Awake() {
            App.FruitSpawner = this;

            firstIndex = 0;
            fruits = new List<FruitInteraction>();
            fruits.Capacity = 10000;
        }

        public void AddFruit(FruitInteraction fruit) {
            fruits.Add(fruit);
        }

        public void RemoveFruit(FruitInteraction fruit) {
            fruits.Remove(fruit);
        }

        private void Update() {
            CalculateGroupSize();
            UpdateCurGroup();
            firstIndex = lastIndex;
        }

        private void CalculateGroupSize() {
            // Example: 600 fruits at 0.016 seconds per frame give floor(9.6) = 9 checks per frame.
            groupSize = Mathf.FloorToInt(fruits.Count * Time.deltaTime);
            if (groupSize < 1 && fruits.Count > 0) {
                groupSize = 1;
            }
            if (groupSize > fruits.Count) {
                groupSize = fruits.Count;
            }
        }

        private void UpdateCurGroup() {
            // Wrap example: with 10 fruits, firstIndex 8 and groupSize 4, fruits 8 and 9 are
            // checked. If none are removed, lastIndex becomes 2 and firstIndex becomes 0, so
            // fruits 0 and 1 follow.
            lastIndex = firstIndex + groupSize;
            if (lastIndex > fruits.Count) {
                for (int i = firstIndex; i < fruits.Count; i++) {
                    if (!ObjectUtility.IsNullOrDestroyed(fruits[i])) {
                        fruits[i].CheckForRespawn();
                    } else {
                        fruits.RemoveAt(i);
                        i--;
                    }
                }
                lastIndex = lastIndex - fruits.Count;
                firstIndex = 0;
            }
            if (lastIndex > fruits.Count)
                lastIndex = fruits.Count;
            for (int i = firstIndex; i < lastIndex; i++) {
                if (fruits[i] != null) {
                    fruits[i].CheckForRespawn();
                } else {
                    fruits.RemoveAt(i);
                    // The removal shifts later fruit down one place, so both the end of the run
                    // and the loop index step back.
                    lastIndex--;
                    i--;
                }
                if (lastIndex > fruits.Count)
                    lastIndex = fruits.Count;
            }

            // Reaching the end resets to 0, so the next frame starts at the front.
            if (lastIndex == fruits.Count)
                lastIndex = 0;
        }
    }
}
