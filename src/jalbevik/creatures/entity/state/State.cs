/*
 * Abstract base for the states of a state machine. Each state keeps the Controller it acts on and
 * must implement entering and exiting. Its per-frame, physics, late-update and teardown hooks do
 * nothing unless a subclass overrides them.
 */
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public abstract class State
	{
		protected Controller controller;

		//Called when entering the state
		public abstract void OnEnter();
		//Called every update when the state is active
		public virtual void OwnerUpdate() { }
		//Called every physics update when the state is active
		public virtual void FixedUpdate() { }
		//Called every late update when the state is active
		public virtual void LateUpdate() { }
		//Called when exiting the state
		public abstract void OnExit();
		//Called when the state machine is being destroyed
		public virtual void OnDestroy() { }
		
		public State(Controller controller)
		{
			this.controller = controller;
		}
	}
}
