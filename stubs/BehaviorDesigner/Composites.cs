// Stand-in for Behavior Designer's built-in composites, decorators and the Wait action
// (BehaviorDesigner.Runtime.Tasks): what the game's trees are built from besides the game's own tasks.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	// runs children in order until one fails
	public class Sequence : Composite
	{
		int index;
		public override void OnStart() { index = 0; }
		public override TaskStatus OnUpdate()
		{
			for (; index < children.Count; index++)
			{
				TaskStatus s = children[index].Run();
				if (s != TaskStatus.Success) return s;
			}
			return TaskStatus.Success;
		}
	}

	// runs children in order until one succeeds
	public class Selector : Composite
	{
		int index;
		public override void OnStart() { index = 0; }
		public override TaskStatus OnUpdate()
		{
			for (; index < children.Count; index++)
			{
				TaskStatus s = children[index].Run();
				if (s != TaskStatus.Failure) return s;
			}
			return TaskStatus.Failure;
		}
	}

	// picks the children in a random order until one succeeds
	public class RandomSelector : Composite
	{
		int[] order;
		int index;
		public override void OnStart()
		{
			index = 0;
			order = new int[children.Count];
			for (int i = 0; i < order.Length; i++) order[i] = i;
			for (int i = order.Length - 1; i > 0; i--) { int j = Random.Range(0, i + 1); int t = order[i]; order[i] = order[j]; order[j] = t; }
		}
		public override TaskStatus OnUpdate()
		{
			for (; index < order.Length; index++)
			{
				TaskStatus s = children[order[index]].Run();
				if (s != TaskStatus.Failure) return s;
			}
			return TaskStatus.Failure;
		}
	}

	// runs all children each tick: fails as soon as one fails, succeeds when all have succeeded
	public class Parallel : Composite
	{
		TaskStatus[] status;
		public override void OnStart() { status = new TaskStatus[children.Count]; }
		public override TaskStatus OnUpdate()
		{
			bool running = false;
			for (int i = 0; i < children.Count; i++)
			{
				if (status[i] == TaskStatus.Success) continue;
				status[i] = children[i].Run();
				if (status[i] == TaskStatus.Failure)
				{
					foreach (Task c in children) c.Abort();
					return TaskStatus.Failure;
				}
				if (status[i] == TaskStatus.Running) running = true;
			}
			return running ? TaskStatus.Running : TaskStatus.Success;
		}
	}

	// runs its child count times (or forever), one run per tick at most; ends with the child's last status
	public class Repeater : Decorator
	{
		public int count = 1;
		public bool repeatForever;
		public bool endOnFailure;
		int runs;
		public override void OnStart() { runs = 0; }
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Success;
			TaskStatus s = children[0].Run();
			if (s == TaskStatus.Running) return s;
			runs++;
			if (endOnFailure && s == TaskStatus.Failure) return s;
			return repeatForever || runs < count ? TaskStatus.Running : s;
		}
	}

	// reruns its child (once per tick) until it fails, then succeeds
	public class UntilFailure : Decorator
	{
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Success;
			return children[0].Run() == TaskStatus.Failure ? TaskStatus.Success : TaskStatus.Running;
		}
	}

	// reruns its child (once per tick) until it succeeds
	public class UntilSuccess : Decorator
	{
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Success;
			return children[0].Run() == TaskStatus.Success ? TaskStatus.Success : TaskStatus.Running;
		}
	}

	public class Inverter : Decorator
	{
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Failure;
			TaskStatus s = children[0].Run();
			return s == TaskStatus.Success ? TaskStatus.Failure : s == TaskStatus.Failure ? TaskStatus.Success : s;
		}
	}

	public class ReturnSuccess : Decorator
	{
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Success;
			TaskStatus s = children[0].Run();
			return s == TaskStatus.Running ? s : TaskStatus.Success;
		}
	}

	public class ReturnFailure : Decorator
	{
		public override TaskStatus OnUpdate()
		{
			if (children.Count == 0) return TaskStatus.Failure;
			TaskStatus s = children[0].Run();
			return s == TaskStatus.Running ? s : TaskStatus.Failure;
		}
	}

	// running for waitTime seconds (game time), then success
	public class Wait : Action
	{
		public SharedFloat waitTime = 1f;
		float endTime;
		public override void OnStart() { endTime = Time.time + waitTime.Value; }
		public override TaskStatus OnUpdate() { return Time.time < endTime ? TaskStatus.Running : TaskStatus.Success; }
		public override void OnReset() { waitTime = 1f; }
	}
}
