/*
 * Trigger collider that offers the nearest parent IInteraction to any IInteractionController
 * entering it and withdraws it on exit. Entry is refused when the interaction is not valid, the
 * collider is on the ignore layer or the trigger is disabled. Exit skips the layer and disabled
 * checks, so an offer made before disabling is still withdrawn.
 */
using jalbevik.creatures.lifeblock;
using UnityEngine;

namespace jalbevik.creatures.entity
{
	public class InteractionTrigger : MonoBehaviour
	{
		private IInteraction interactionEntity;
		private LayerMask ignoreLayer;
		public bool disabled;

		private void Awake()
		{
			ignoreLayer = LayerMask.NameToLayer(App.Layers.IgnoreRaycast);
			interactionEntity = this.gameObject.GetComponentInParent<IInteraction>();
		}

		void OnEnable()
		{
			// Looked up again on every enable, so the cached parent follows hierarchy changes made
			// while the object was disabled.
			interactionEntity = this.gameObject.GetComponentInParent<IInteraction>();
		}

		private void OnTriggerEnter(Collider other)
		{
			if(interactionEntity == null || !interactionEntity.ValidInteraction() || 
				other.gameObject.layer == ignoreLayer || disabled)
				return;

			IInteractionController pc = other.gameObject.GetComponentInParent<IInteractionController>();
			if(!ObjectUtility.IsNullOrDestroyed(pc))
				pc.AddInteraction(interactionEntity);
				
		}

		private void OnTriggerExit(Collider other)
		{
			if(interactionEntity == null)
				return;

			IInteractionController pc = other.gameObject.GetComponentInParent<IInteractionController>();
			if(!ObjectUtility.IsNullOrDestroyed(pc))
				pc.RemoveInteraction(interactionEntity);
		}
	}
}
