/// <summary>
/// To use this script, attach it to a GameObject with a 
/// collider and rigidbody (at least one of the two objects must have a rigidbody).
/// Pass the ICollisionAction that should receive the collision events
/// to the Setup function. The OnCollisionEnter method will then delegate
/// collision events to that receiver. e.g.
/// 
/// collisionAction.Setup(this);
/// 
///////////////////////////////////////////////////////////////////////////////////////////////////
///
/// Example using both the ICollisionAction interface and Setup function:
/// 
/// ////////////////////////
/// //  Script on the GameObject with the CollisionAction script
/// ////////////////////////
/// Rigidbody _myRigidbody;
/// void Start() {
/// 	CollisionAction collisionAction = GetComponent<CollisionAction>();
/// 	if (collisionAction != null) {
/// 		collisionAction.Setup(this);
/// 	} else {
/// 		Debug.LogError("Failed to create CollisionAction Setup");
/// 	}
/// }
/// void OnCollisionEnter(Collision collision) {
/// 	//normal script specific behaviour
/// }
/// ////////////////////////
/// 
/// ////////////////////////
/// //  Script on the GameObject with the CollisionAction script that implements the interface
/// ////////////////////////
/// public void OnCollisionEnter(Collision collision) {
/// 	Debug.Log("I implement the ICollisionAction interface and am receiving an OnCollisionEnter event");
/// }
/// ////////////////////////
/// 
/// Dependencies: CollisionAction.cs, ICollisionAction.cs
/// 
/// </summary>

using UnityEngine;

namespace jalbevik.creatures.entity {
	/// <summary>
	/// Collision action. Receives the OnCollisionEnter event from the Monobehaviour-derived class attached to the gameObject.
	/// </summary>
	public class CollisionAction : MonoBehaviour {
		/// <summary>
		/// The receiver of the OnCollisionEnter event. Setting is optional.
		/// </summary>
		private ICollisionAction receiver;

		/// <summary>
		/// Setup the specified receiver.
		/// </summary>
		/// <param name="receiver">Receiver.</param>
		public void Setup(ICollisionAction receiver) {
			// Only one receiver is held; a later call replaces the earlier one, and passing null
			// stops the forwarding.
			this.receiver = receiver;
		}

		/// <summary>
		/// Unity sends this when a collision starts on this object; with no receiver set, or one
		/// that is destroyed, the event is dropped.
		/// </summary>
		void OnCollisionEnter (Collision collision) {
			if (!receiver.IsNullOrDestroyed())
				receiver.OnCollisionEnter(collision);
		}

		/// <summary>
		/// Unity does not send this message by itself; other code must call it with the character
		/// controller's hit, and it is forwarded under the same receiver check.
		/// </summary>
		public void CharacterControllerCollision (ControllerColliderHit hit) {
			if (!receiver.IsNullOrDestroyed())
				receiver.OnCharacterControllerCollision(hit);
		}


	}
}
