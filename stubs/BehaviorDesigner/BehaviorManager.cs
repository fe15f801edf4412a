// Stand-in for Behavior Designer's BehaviorManager (BehaviorDesigner.Runtime): the one object that ticks the enabled
// trees, every frame, every UpdateIntervalSeconds, or only when Tick is called (Manual). Created on first use
// unless the scene holds one; a later one takes over the trees of the earlier.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public enum UpdateIntervalType { EveryFrame, SpecifySeconds, Manual }

	public class BehaviorManager : MonoBehaviour
	{
		internal static BehaviorManager current;

		public static BehaviorManager instance
		{
			get
			{
				if (current == null) new GameObject("BehaviorManager").AddComponent<BehaviorManager>().onDemand = true;
				return current;
			}
		}

		public UpdateIntervalType updateInterval = UpdateIntervalType.EveryFrame;
		public float updateIntervalSeconds;
		public UpdateIntervalType UpdateInterval { get { return updateInterval; } set { updateInterval = value; } }
		public float UpdateIntervalSeconds { get { return updateIntervalSeconds; } set { updateIntervalSeconds = value; } }

		readonly List<BehaviorTree> behaviorTrees = new List<BehaviorTree>();
		float lastTickTime;
		bool onDemand;

		void Awake()
		{
			if (current != null && current != this)
			{
				behaviorTrees.AddRange(current.behaviorTrees);
				current.behaviorTrees.Clear();
				if (current.onDemand) Destroy(current.gameObject); else Destroy(current);
			}
			current = this;
		}

		void OnDestroy()
		{
			if (current == this) current = null;
		}

		internal void Add(BehaviorTree tree) { behaviorTrees.Add(tree); }
		internal void Remove(BehaviorTree tree) { behaviorTrees.Remove(tree); }

		public bool IsBehaviorEnabled(BehaviorTree behavior)
		{
			return behaviorTrees.Contains(behavior);
		}

		public void Tick()
		{
			foreach (BehaviorTree tree in behaviorTrees.ToArray())
				if (behaviorTrees.Contains(tree)) tree.Tick();
		}

		public void Tick(BehaviorTree behavior)
		{
			if (behaviorTrees.Contains(behavior)) behavior.Tick();
		}

		void Update()
		{
			if (updateInterval == UpdateIntervalType.EveryFrame) Tick();
			else if (updateInterval == UpdateIntervalType.SpecifySeconds && Time.time - lastTickTime >= updateIntervalSeconds)
			{
				lastTickTime = Time.time;
				Tick();
			}
		}
	}
}
