/*
 * Lets the player grow or shrink a creature by adding and removing body blocks, and opens an edit
 * orb when not in edit mode. Each owner frame finds the creature under the crosshair. It keeps
 * that creature as the edit target only in edit mode, only while it is within EditDistance and
 * only if it allows edits, and drives the GeneBeam preview from that target. The Interact calls
 * only switch the player's animation state; the matching Interact*Action callbacks do the work of
 * removing a block or asking App.GlobalRPC to create an orb, while placement runs straight from
 * the Place state. The beam's Update and FixedUpdate run for the owner only, and EditMode(false)
 * or unequipping clears the target and the cursor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using jalbevik.creatures.entity;
using App = jalbevik.creatures.App;
using jalbevik.creatures.lifeblock;
using ObjectUtility = jalbevik.creatures.utility.ObjectUtility;
using DarkTonic.MasterAudio;
using LayerMaskExtensions = jalbevik.creatures.layermask.LayerMaskExtensions;
using jalbevik.creatures.entity.state;

namespace jalbevik.creatures.items
{
	public class LifeBlockItemLogic : ItemLogic
	{
		/// <summary>
		/// Current edit target. It is set only while edit mode is on, and placement, removal and
		/// the preview all read it.
		/// </summary>
		public ICreature targetCreatureController;
		/// <summary>
		/// Shared reach in world units; the strike and structure items read it too, and the edit
		/// orb falls back to half of it when nothing is targeted.
		/// </summary>
		public static float EditDistance = 16f;

		/// <summary>
		/// Creature and structure layers plus the heart layer; both the crosshair lookup and the
		/// overlap search use this mask.
		/// </summary>
		private LayerMask layerMask;

		//throw
		private ItemEntity throwableEntity;
		private GeneBeam beam;
		protected Vector3 throwDirection;
		private LifeBlockData lifeblockData;

		public LifeBlockItemLogic (EquippedItemController controller) : base(controller)
		{
			layerMask = LayerMaskExtensions.Create(
				App.Layers.BlockMove,
				App.Layers.NonblockMove,
				App.Layers.Heart,
				App.Layers.BlockMoveNoPlacement,
				App.Layers.StructurePlane
			);
				
			// Preview highlighting is turned on so the block about to be placed is shown on the
			// target.
			beam = new GeneBeam();
			beam.highlightPreview = true;

			InstructionalTextInteract1 = "Create";
			InstructionalTextInteract2 = "Create";
			InstructionalTextInteract3 = string.Empty;
		}
			
		public override void ItemEquipped ()
		{
			base.ItemEquipped ();

			// The block kind is looked up from the equipped item's id on every equip, so the beam
			// always matches the item currently held.
			lifeblockData = App.GameData.LifeBlockFactory.GetLifeBlockDataAssociatedWithItem(
				itemController.currentItem.id
			);
			beam.SetLifeBlockData(lifeblockData);
		}
			
		public override void ItemUnequipped ()
		{
			if (playerController) {
				beam.ClearCursor();
				beam.HighlightLifeBlock(null);
				
				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
					targetCreatureController = null;
				}
				App.UI.Crosshair.NormalSize();
			}
		}

		public override void EditMode (bool active)
		{
			if (!active) {
				beam.ClearCursor();
				beam.HighlightLifeBlock(null);
				
				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
					targetCreatureController = null;
				}
			}
		}
			
		public override void OwnerUpdate ()
		{
			if (playerController) {
				
				// Outside edit mode the target is left untouched, because EditMode(false) has
				// already cleared it.
				if (playerController.editMode) {
					var target = GetCreatureUnderCrosshair();
					// Distance is measured from the inventory's owning entity rather than the
					// camera, so the 16-unit limit is about how close the player stands to the
					// target.
					if (!ObjectUtility.IsNullOrDestroyed(target) && 
						Vector3.Distance(target.transform.position, itemController.controllerInventory.thisEntity.transform.position) < LifeBlockItemLogic.EditDistance &&
						target.AllowEdit
					) {
						targetCreatureController = target;
					} else {
						targetCreatureController = null;
					}
				}

				PreviewPlacement();
			}
		}

		private void PreviewPlacement ()
		{
			if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
				beam.PreviewLifeBlockCast(targetCreatureController.Creature, false);
				// The held item model is hidden while a block preview is showing and shown again
				// when there is no target.
				itemController.characterGameObject.SetActive(false);
			} else {
				beam.ClearCursor();
				beam.HighlightLifeBlock(null);
				itemController.characterGameObject.SetActive(true);
			}
			
		}
			
		private ICreature GetCreatureUnderCrosshair() {
			
			var entity = Entity.GetEntityAtCameraForward(playerController, layerMask, LifeBlockItemLogic.EditDistance, 
				itemController.controllerInventory.thisEntity);
			
			//If there's nothing in front of the camera, return null
			if (!ObjectUtility.IsNullOrDestroyed(entity) && entity.EntityType == EntityType.Creature) {
				
				// A creature in the PlayerControlled state is never returned, so a ridden creature
				// cannot be chosen through the crosshair.
				if (entity.EntityType == EntityType.Creature && 
				    ((CreatureController)entity).ActiveState == CreatureController.ControllerState.PlayerControlled) {
					return null;
				}
				return (ICreature)entity;
			}
			return null;
		}


		public override void Interact1 ()
		{
			
			// Outside edit mode both buttons cast toward an orb; inside it, button 1 places a
			// block and button 2 swings to remove one.
			if (playerController) {
				
				if (!playerController.editMode) {
					CastState();
				} else {
					PlaceState();
				}
			}
			
		}
		
		public override void Interact2 ()
		{
			
			if (playerController) {
				if (!playerController.editMode) {
					CastState();
				} else {
					SwingState();
				}
			}
			
		}
		
		private void CastState ()
		{
			// While animator layer 1 is blending, the cast is ignored so a new state does not
			// start mid-transition.
			if (!playerController.animator.IsInTransition(1)) {
				itemController.itemInUse = true;
				if (playerController.ActiveState != PlayerController.ControllerState.Cast) {
					playerController.SetActiveState(PlayerController.ControllerState.Cast);
				}
			}
		}
		
		private void PlaceState ()
		{
			// Placement runs at once rather than in an action callback; the coroutine then holds
			// itemInUse for 0.25 s so the item stays marked busy for a short window.
			playerController.SetActiveState(PlayerController.ControllerState.Place);
			itemController.itemInUse = true;
			AddToCreature();
			playerController.StartCoroutine(ResetItemInUse());
		}
		
		private IEnumerator ResetItemInUse () {
			yield return new WaitForSeconds(0.25f);
			itemController.itemInUse = false;
		}
		
		private bool SwingState ()
		{
			if (!playerController.animator.IsInTransition(1)) {
				if (playerController.ActiveState != PlayerController.ControllerState.Swing) {
					itemController.itemInUse = true;
					playerController.SetActiveState(PlayerController.ControllerState.Swing);
					return true;
				}
			}
			return false;
		}


		public override void Interact1Action ()
		{
			if (!playerController.editMode) {
				CreateEditSphere();
			}
			
		}
		
		public override void Interact2Action ()
		{
			if (!playerController.editMode) {
				CreateEditSphere();
			} else {
				RemoveFromCreature();
			}
			
		}
		
		private ICreature FindClosestCreature (Vector3 center, float radius)
		{	
			var hitColliders = Physics.OverlapSphere(center, radius, (int)layerMask);
			IEntity closestCreature = null;
			float closestDistance = Mathf.Infinity;
			
			var checkedList = new List<IEntity>();
			
			for (var i = 0; i < hitColliders.Length; i++) {
			
				var entity = Entity.GetEntity(hitColliders[i].gameObject);

				if (!ObjectUtility.IsNullOrDestroyed(entity) && entity.EntityType == EntityType.Creature) {
					
					if (entity.EntityType == EntityType.Creature && 
					    ((CreatureController)entity).ActiveState == CreatureController.ControllerState.PlayerControlled) {
						continue;
					}
					
					// One creature can own several colliders in the overlap, so checkedList makes
					// sure each entity gets only one distance test.
					if (!checkedList.Contains(entity))
					{
						checkedList.Add(entity);
						Vector3 relativePos = entity.transform.position - playerController.transform.position;
						Vector3 toOther = relativePos.normalized;
						
						// A dot product of 0.75 allows about 41 degrees off the camera's forward;
						// creatures farther to the side or behind are skipped.
						if ( Vector3.Dot( Camera.main.transform.forward, toOther ) < 0.75f )
						{
							continue;
						}
						
						
						
						// Squared distance is enough here because it is only compared, never used
						// as a length.
						var distance = (entity.transform.position - playerController.transform.position).sqrMagnitude;
						
						if (distance < closestDistance) {
							closestDistance = distance;
							closestCreature = entity;
						}
					}
				}
			}
			
			if (!ObjectUtility.IsNullOrDestroyed(closestCreature)) {
				return (ICreature)closestCreature;
			}
			return null;
		}
		
		private void CreateEditSphere ()
		{
			if (playerController.IsOwner) {
				// Fallback spot is EditDistance / 2 = 8 units in front of the player, used when no
				// creature qualifies.
				var targetPosition = playerController.transform.position + playerController.transform.forward * LifeBlockItemLogic.EditDistance / 2;
				var target = GetCreatureUnderCrosshair();
				
				// When the crosshair finds nothing, the nearest creature in front of the camera
				// within 16 units is tried instead.
				if (ObjectUtility.IsNullOrDestroyed(target)) {
					target = FindClosestCreature(playerController.transform.position, LifeBlockItemLogic.EditDistance);
				}
				
				if (!ObjectUtility.IsNullOrDestroyed(target) && 
				    Vector3.Distance(playerController.transform.position, target.transform.position) < LifeBlockItemLogic.EditDistance) {
					targetPosition = target.transform.position;
				} else {
					target = null;
				}
				
				// ulong.MaxValue is sent as the target id when no creature qualifies.
				var targetId = ulong.MaxValue;
				if (target != null) {
					targetId = target.Entity.NetworkedObject.NetworkedId;
				}
				
				// The orb is requested 6 units above the chosen position.
				App.GlobalRPC.CreateEditOrb(
					targetPosition + Vector3.up * 6f,
					playerController.NetworkedObject.NetworkedId,
					targetId
				);
			}
		}


		//Cast To Server
		private void AddToCreature ()
		{
			if (playerController.IsOwner) {

				throwDirection = playerController.Command.lookPos.normalized;
				var angle = Vector3.Angle(playerController.transform.forward, throwDirection);
				// In third-person mode the player turns toward the look direction only when it is
				// more than 70 degrees away from their facing.
				if (!playerController.Command.FPSMode && angle > 70f) {
					playerController.FaceDirection(throwDirection);
				}

				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)
					&& beam.AddLifeBlockCast(targetCreatureController.Creature)) {
					
					// An item instance is consumed only when the beam reports that the block was
					// added.
					itemController.RemoveInstance();
				}
				
			}
		}


		private void RemoveFromCreature ()
		{
			if (playerController.IsOwner) {

				throwDirection = playerController.Command.lookPos.normalized;
				var angle = Vector3.Angle(playerController.transform.forward, throwDirection);
				if (!playerController.Command.FPSMode && angle > 70f) {
					playerController.FaceDirection(throwDirection);
				}

				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
					beam.RemoveCast(targetCreatureController.Creature);
				}
			}
		}

		public override void FixedUpdate ()
		{

			// Beam physics steps run only on the owning client.
			if (playerController && playerController.IsOwner) {
				beam.FixedUpdate();
			}


		}
		
		public override void Update ()
		{

			if (playerController && playerController.IsOwner) {
				
				// Crosshair feedback does its own lookup every frame, whatever the edit mode, so
				// it can expand even when no edit target is set.
				var target = GetCreatureUnderCrosshair();
				if (!ObjectUtility.IsNullOrDestroyed(target) && Vector3.Distance(playerController.transform.position, target.transform.position) < LifeBlockItemLogic.EditDistance) {
					App.UI.Crosshair.ExpandSize();
				} else {
					App.UI.Crosshair.NormalSize();
				}

				beam.Update();
			}
		}
	}
}
