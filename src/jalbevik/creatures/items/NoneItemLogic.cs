/*
 * Bare-hand behaviour: button 1 plays the inherited Swing used for slapping, and button 2 enters
 * the Scratch state used for petting. Interact1Action pets whatever is in melee range, while the
 * strike action is inherited from StrikeItemLogic.
 */
using UnityEngine;
using jalbevik.creatures.entity;
using jalbevik.creatures.utility;
using App = jalbevik.creatures.App;
using jalbevik.creatures.lifeblock;
using DarkTonic.MasterAudio;
using LayerMaskExtensions = jalbevik.creatures.layermask.LayerMaskExtensions;

namespace jalbevik.creatures.items
{
	public class NoneItemLogic : StrikeItemLogic
	{
		
		public NoneItemLogic (EquippedItemController controller) : base(controller)
		{
			InstructionalTextInteract1 = "Slap";
			InstructionalTextInteract2 = "Pet";
		}
		
		public override void Interact1 ()
		{
			// This calls the base class's Interact2, which enters Swing, and not this class's
			// Scratch override.
			base.Interact2();
		}
		
		public override void Interact2 ()
		{
			if (playerController) {
				if (!playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Scratch) {
					itemController.itemInUse = true;
					playerController.SetActiveState(PlayerController.ControllerState.Scratch);
				}
			}
		}
		
		public override void Interact1Action ()
		{
			bool pet = false;
			
			if (hit.collider != null) {
				pet = Pet(targetedEntity, hit.point);
			}
			
			if (!pet && playerController.ControlledCreature != null) {
				RaycastHit crosshairHit;
				
				// When the player is riding a creature and nothing in melee range was petted, the
				// crosshair entity is tried at unlimited range with no exclusions.
				var crosshairEntity = Entity.GetEntityAtPlayerForward(playerController, layerMask, out crosshairHit, Mathf.Infinity, new IEntity[0]);
				
				Pet(crosshairEntity, crosshairHit.point);
			}
		}
		
		private bool Pet (IEntity entity, Vector3 position)
		{
			// Only creature entities are petted; anything else returns false so the caller can try
			// its fallback.
			if (!ObjectUtility.IsNullOrDestroyed(entity) && entity.EntityType == EntityType.Creature) {
				var creature = (CreatureController)entity;
				
				App.GlobalRPC.PetCreature(
					creature,
					playerController
					);
				
				MasterAudio.PlaySound3DAtVector3("Pet", position);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Dropping does nothing for this item.
		/// </summary>
		public override void Drop ()
		{
			//Nothing
		}
	}
}
