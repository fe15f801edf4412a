/*
 * Melee base for strike items, shared by the bare hand, the rock and structure attachables.
 * FixedUpdate finds the entity in melee range and keeps its RaycastHit, and OwnerUpdate tracks the
 * creature or structure under the crosshair for editing and preview. Button 2 enters Swing, and
 * Interact2Action then either removes a block from the target or damages the melee target. When
 * the player is riding, it falls back to the crosshair entity. The crosshair size follows
 * whichever target applies to the current mode.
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
	public class StrikeItemLogic : ItemLogic
	{

		/// <summary>
		/// Melee target and its hit are refreshed every FixedUpdate and read later by the action
		/// callbacks.
		/// </summary>
		protected IEntity targetedEntity;
		protected float interactDistance = 3f;
		/// <summary>
		/// This value is replaced on equip by the item's damageDone.
		/// </summary>
		protected float damage = 10f;
		protected RaycastHit hit;
		protected string damageSoundFlesh = "Slapthud";
		protected string damageSoundEnvironment = "Slapthud";
		protected GeneBeam beam;
		protected LayerMask layerMask;
		protected ICreature targetCreatureController;
		/// <summary>
		/// Subclasses can turn off the first removal branch of Interact2Action.
		/// </summary>
		protected bool allowRemoveSaddle = true;
		/// <summary>
		/// Passed to the beam preview; structure attachables switch it off so a cursor is shown.
		/// </summary>
		protected bool noCursor = true;

		private Vector3 direction;





		/// <summary>
		/// Used both as the radius of the second melee query and as the forward offset for strike
		/// sounds.
		/// </summary>
		private float radius = 0.75f;

		public StrikeItemLogic (EquippedItemController controller) : base(controller)
		{
			layerMask = LayerMaskExtensions.Create(
				App.Layers.Terrain,
				App.Layers.BlockMove,
				App.Layers.NonblockMove,
				App.Layers.BlockMoveNoPlacement,
				App.Layers.TilledGround
			);
			beam = new GeneBeam();
		}

		public override void ItemEquipped ()
		{
			base.ItemEquipped ();
			damage = itemController.currentItem.damageDone;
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
				
				// The crosshair target is refreshed every owner frame, but the preview only runs
				// in edit mode.
				targetCreatureController = GetCreatureUnderCrosshair();

				if (playerController.editMode) {
					PreviewPlacement();
				}

			}


		}

		public override void FixedUpdate ()
		{
			if (playerController) {
				// Runs on every copy that has a player controller, not only the owner's.
				targetedEntity = GetEntityInMeleeRange(out hit);	
			}
		}

		public override void Update ()
		{
			if (playerController && playerController.IsOwner) {
				if (playerController.editMode) {
					if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
						App.UI.Crosshair.ExpandSize();
					} else {
						App.UI.Crosshair.NormalSize();
					}
				} else {
					if (!ObjectUtility.IsNullOrDestroyed(targetedEntity)) {
						App.UI.Crosshair.ExpandSize();
					} else {
						App.UI.Crosshair.NormalSize();
					}
				}
			}
		}
		
		/// <summary>
		/// Empty here, so subclasses choose what button 1 does.
		/// </summary>
		public override void Interact1 ()
		{

		}


		public override void Interact1Action ()
		{
			FaceLookDirection();
		}
		
		public override void Interact2 ()
		{

			if (playerController) {
				if (!playerController.animator.IsInTransition(1) && playerController.ActiveState != PlayerController.ControllerState.Swing) {
					itemController.itemInUse = true;
					playerController.SetActiveState(PlayerController.ControllerState.Swing);
				}
			}
		}
		
		public override void Interact2Action ()
		{
			FaceLookDirection();

			if (allowRemoveSaddle && 
			    !ObjectUtility.IsNullOrDestroyed(targetCreatureController) && 
			    targetCreatureController.Entity.EntityType == EntityType.Creature) {
				var creature = (CreatureController)targetCreatureController;
				if (creature.ActiveState != CreatureController.ControllerState.PlayerControlled) {
					var result = beam.CastToCreature(creature.Creature);
					// When the struck block's KingdomHash is 4, that block is removed instead of
					// dealing damage, even outside edit mode. Ridden creatures are skipped.
					if (result.hitCreature && result.hitLifeBlock.Model.Data.KingdomHash == 4) {
						RemoveFromCreature();
						return;
					}
				}
			}

			// In edit mode, striking an editable target removes a block and deals no damage.
			if (playerController.editMode && !ObjectUtility.IsNullOrDestroyed(targetCreatureController) && targetCreatureController.AllowEdit) {
				RemoveFromCreature();
				return;
			}

			bool hurt = false;

			if (hit.collider != null) {
				// The sound plays 1 unit above the player and 0.75 units along the camera's
				// forward direction.
				hurt = Hurt(targetedEntity, playerController.transform.position + Vector3.up + playerController.CameraRotation * Vector3.forward * radius);
				itemController.controllerInventory.inventoryItems[itemController.currentInventorySlot].Durability -= 1.5f; //1.5f extra durability
			}
			
			// When the melee hit missed while the player is riding a creature, the crosshair
			// entity is struck instead.
			if (!hurt && playerController.ControlledCreature != null) {
				RaycastHit crosshairHit;
				
				var crosshairEntity = Entity.GetEntityAtPlayerForward(playerController, layerMask, out crosshairHit);
				
				Hurt(crosshairEntity, playerController.transform.position + Vector3.up + playerController.CameraRotation * Vector3.forward * radius);
			}
		}

		protected virtual bool Hurt (IEntity entity, Vector3 position)
		{
			if (!ObjectUtility.IsNullOrDestroyed(entity)) {	
				entity.TakeDamage(
					playerController,
					damage
					);
				
				string sfx;
				// Structures use the environment sound and everything else the flesh sound; both
				// default to the same sound name.
				if (entity.EntityType == EntityType.Structure) {
					sfx = damageSoundEnvironment;
				} else  {
					sfx = damageSoundFlesh;
				}
				
				MasterAudio.PlaySound3DAtVector3(sfx, position);
				
				return true;
				
			}
			return false;
		}

		/// <summary>
		/// Reach is halved outside edit mode, so 16 becomes 8.
		/// </summary>
		private float EditDistance() {
			var distance = LifeBlockItemLogic.EditDistance;
			if (!playerController.editMode) {
				return distance /=2;
			}
			return distance;
		}
			
		protected void FaceLookDirection() {
			direction = playerController.Command.lookPos.normalized;
			var angle = Vector3.Angle(playerController.transform.forward, direction);
			// In third-person mode the player turns only when the aim is more than 70 degrees away
			// from their facing.
			if (!playerController.Command.FPSMode && angle > 70f) {
				playerController.FaceDirection(direction);
			}
		}

		private void RemoveFromCreature ()
		{
			if (playerController.IsOwner) {
				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
					beam.RemoveCast(targetCreatureController.Creature);
				}
			}
		}

		protected virtual void PreviewPlacement ()
		{
			if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
				beam.PreviewLifeBlockCast(targetCreatureController.Creature, noCursor);

				if (itemController.characterGameObject) {
					itemController.characterGameObject.SetActive(false);
				}
			} else {
				beam.ClearCursor();
				beam.HighlightLifeBlock(null);
				if (itemController.characterGameObject) {
					itemController.characterGameObject.SetActive(true);
				}
			}
		
		}

		/// <summary>
		/// Looks in melee range for lifeblocks to attack so you're not just stabbing at the air
		/// </summary>
		/// <returns>The entity in melee range.</returns>
		private IEntity GetEntityInMeleeRange (out RaycastHit hit)
		{
			// A plain query up to interactDistance runs first; if that misses, a second query that
			// also takes the radius runs. Both ignore the creature the player rides.
			var entity = Entity.GetEntityAtPlayerForward(
				playerController, 
				layerMask, 
				out hit, 
				this.interactDistance, 
				new IEntity[] {playerController.ControlledCreature}
			);
			if (!ObjectUtility.IsNullOrDestroyed(entity)) {
				return entity;
			}

			entity = Entity.GetEntityAtPlayerForward(
				playerController, 
				layerMask, 
				out hit, 
				radius,
				this.interactDistance, 
				new IEntity[] {playerController.ControlledCreature}
			);
			if (!ObjectUtility.IsNullOrDestroyed(entity)) {
				return entity;
			}

			return null;
		}
		
		protected virtual ICreature GetCreatureUnderCrosshair() {
			
			var creature = Entity.GetCreatureAtCameraForward(playerController, layerMask, EditDistance(), 
			                                                 itemController.controllerInventory.thisEntity);
			if (!ObjectUtility.IsNullOrDestroyed(creature)) {
				// Creatures and structures are both accepted, but a creature in the
				// PlayerControlled state is rejected.
				if (creature.Entity.EntityType == EntityType.Creature || creature.Entity.EntityType == EntityType.Structure) {
					if (creature.Entity.EntityType == EntityType.Creature && 
					    ((CreatureController)creature).ActiveState == CreatureController.ControllerState.PlayerControlled) {
						return null;
					}
					return creature;
				}
			}
			
			return null;
		}
	}
}
