// Stand-in for Behavior Designer's task API (BehaviorDesigner.Runtime.Tasks): Task, Action, Conditional,
// parent tasks, TaskStatus and the task attributes. Tasks are built from a BehaviorTree's data and run by its ticks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Inactive, Failure, Success, Running }

	public abstract class Task
	{
		protected GameObject gameObject;
		protected Transform transform;
		public BehaviorTree Owner;
		public string FriendlyName;
		bool started;

		/// <summary>
		/// Tasks here can override only these hooks. Behavior Designer's Task also declares virtual
		/// OnFixedUpdate, OnLateUpdate, OnPause and collision and trigger callbacks, and this stub
		/// lacks them.
		/// </summary>
		public virtual void OnAwake() { }
		public virtual void OnStart() { }
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnEnd() { }
		public virtual void OnReset() { }
		public virtual void OnBehaviorComplete() { }
		public virtual void OnDrawGizmos() { }

		internal void Bind(BehaviorTree owner)
		{
			Owner = owner; gameObject = owner.gameObject; transform = owner.transform;
		}

		// one execution step: OnStart on entry, OnEnd when it stops running
		internal TaskStatus Run()
		{
			if (!started) { started = true; OnStart(); }
			TaskStatus s = OnUpdate();
			if (s != TaskStatus.Running) { started = false; OnEnd(); }
			return s;
		}

		internal virtual void Abort()
		{
			if (started) { started = false; OnEnd(); }
		}

		internal virtual void ForEach(System.Action<Task> a) { a(this); }
	}

	public abstract class Action : Task { }

	public abstract class Conditional : Task { }

	public abstract class ParentTask : Task
	{
		protected List<Task> children = new List<Task>();
		public List<Task> Children { get { return children; } }

		public virtual int MaxChildren() { return int.MaxValue; }
		public void AddChild(Task child) { children.Add(child); }

		internal override void Abort()
		{
			foreach (Task c in children) c.Abort();
			base.Abort();
		}

		internal override void ForEach(System.Action<Task> a)
		{
			a(this);
			foreach (Task c in children) c.ForEach(a);
		}
	}

	public abstract class Composite : ParentTask { }

	public abstract class Decorator : ParentTask
	{
		public override int MaxChildren() { return 1; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TaskCategoryAttribute : Attribute
	{
		public readonly string Category;
		public TaskCategoryAttribute(string category) { Category = category; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskDescriptionAttribute : Attribute
	{
		public readonly string Description;
		public TaskDescriptionAttribute(string description) { Description = description; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskIconAttribute : Attribute
	{
		public readonly string IconPath;
		public TaskIconAttribute(string iconPath) { IconPath = iconPath; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RequiredFieldAttribute : Attribute { }
}
