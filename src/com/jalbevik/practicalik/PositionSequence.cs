/*
 * Stores named sequences of leg target positions and steps through the selected one in a loop.
 * Each name keeps one speed multiplier plus a spring offset for every point. Build sequences with
 * Add, choose one with RewindSequence, then call GetNextPoint. GetNextPoint moves the index
 * forward before reading, so GetSpringOffset afterwards returns the offset of the point just
 * returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.jalbevik.practicalik {

	public class PositionSequence {
		public String Name= "idle";

		Dictionary<string, List<Vector3[]>> sequence;
		Dictionary<string, float> sequenceSpeeds;
		Dictionary<string, List<float>> sequenceSpringOffsets;
		public int index;

		public PositionSequence() {
			sequenceSpeeds= new Dictionary<string, float>();
			sequenceSpringOffsets= new Dictionary<string, List<float>>();
			sequence= new Dictionary<string, List<Vector3[]>>();
			
		}


		public void InvertHorizontal() {
			foreach(List<Vector3[]> posA in sequence.Values) {
				foreach(Vector3[] posB in posA) {
					for(int i= 0; i < posB.Length; i++) {
						// Mirrors the stored arrays in place, so arrays passed to Add are changed
						// too.
						posB[i].x= posB[i].x * -1;
					}
				}
		}
	}

		/// <param name="speedMultiplier">
		/// The speed multiplier for the leg to reach this point.
		/// </param>
		/// <param name="springOffset">
		/// Y offset. For calculation of ground clearance.
		/// </param>
		public void Add(string name, Vector3[] pos, float speedMultiplier, float springOffset = 0) {
			if (!sequence.ContainsKey(name)) {
			 					sequence.Add(name, new List<Vector3[]>());
			 					// The speed multiplier is kept only from the first Add for a name;
			 					// later values for that name are ignored.
			 					sequenceSpeeds.Add(name, speedMultiplier);
			 					sequenceSpringOffsets.Add(name, new List<float>());
			}
			sequence[name].Add(pos);
			sequenceSpringOffsets[name].Add(springOffset);
		}

		public void RewindSequence(String name, int startOffset) {
			Name= name;
			index= startOffset;
		}

		public Vector3[] GetNextPoint() {
			// Advances before reading: after RewindSequence(name, 0), the first call returns point
			// 1 when the sequence holds more than one point.
			index++;
			// Wraps around: with 3 points and index 2, the index becomes 3, which is not below
			// Count, so it resets to 0.
			if (index >= sequence[Name].Count) index= 0;
			return sequence[Name][index];
		}

		public float GetPointSpeedMultiplier() {
			return sequenceSpeeds[Name];
		}

		public float GetSpringOffset() {
			return sequenceSpringOffsets[Name][index];
		}

	}

}
