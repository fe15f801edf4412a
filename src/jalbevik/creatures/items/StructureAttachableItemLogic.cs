/*
 * Places an attachable block onto terrain or structures with button 1, and swings with button 2
 * through the inherited strike logic. The crosshair lookup walks a distance-sorted ray through
 * everything within EditDistance. It turns a terrain or structure hit into the chunk controller
 * for the scene at that point, so placement and preview target that chunk. The preview runs every
 * owner frame, not only in edit mode, and placement consumes an item instance when the beam
 * accepts the block.
 */
using UnityEngine;
using jalbevik.creatures.entity;
using App = jalbevik.creatures.App;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.utility;
using System.Collections.Generic;
using System;

namespace jalbevik.creatures.items
{
	public class StructureAttachableItemLogic : StrikeItemLogic
	{
		private LifeBlockData lifeblockData;
		private int terrainLayer;

		public StructureAttachableItemLogic (EquippedItemController controller) : base(controller)
		{
			// Structure items show a highlight and a cursor, and reach a little farther in melee
			// than the default of 3.
			beam.highlightPreview = true;
			noCursor = false;
			interactDistance = 3.2f;
			// This value is replaced by the item's damageDone when the base ItemEquipped runs.
			damage = 10f;

			// Layer index, compared with each hit's GameObject layer.
			terrainLayer = LayerMask.NameToLayer(App.Layers.Terrain);

			InstructionalTextInteract1 = "Place";
			InstructionalTextInteract2 = "Swing";
		}

		public override void ItemEquipped ()
		{
			base.ItemEquipped ();
			
			lifeblockData = App.GameData.LifeBlockFactory.GetLifeBlockDataAssociatedWithItem(
				itemController.currentItem.id
				);
			beam.SetLifeBlockData(lifeblockData);
		}

		public override void OwnerUpdate ()
		{
			base.OwnerUpdate();

			// The base OwnerUpdate already previews in edit mode; this call makes the preview run
			// outside edit mode too.
			PreviewPlacement();
		}

		public override void Update ()
		{
			base.Update();

			beam.Update();
		}

		protected override void PreviewPlacement ()
		{
			if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)) {
				beam.PreviewLifeBlockCastStructure(targetCreatureController.Creature);
				itemController.characterGameObject.SetActive(false);
			} else {
				beam.ClearCursor();
				beam.HighlightLifeBlock(null);
				itemController.characterGameObject.SetActive(true);
			}

		}

		public override void Interact1 ()
		{
			if (playerController) {
				PlaceState();
			}
			
		}

		/// <summary>
		/// Same 0.25 s busy window as life-block placement, and it applies whether or not edit mode
		/// is on.
		/// </summary>
		private void PlaceState ()
		{
			playerController.SetActiveState(PlayerController.ControllerState.Place);
			itemController.itemInUse = true;
			AddToCreature();
			playerController.StartCoroutine(ResetItemInUse());
		}

		private System.Collections.IEnumerator ResetItemInUse () {
			yield return new WaitForSeconds(0.25f);
			itemController.itemInUse = false;
		}

		/// <summary>
		/// Left empty, so button 1 never runs the strike's face-direction step.
		/// </summary>
		public override void Interact1Action ()
		{
		}

		//Cast To Server
		private void AddToCreature ()
		{
			if (playerController.IsOwner) {
				FaceLookDirection();
				if (!ObjectUtility.IsNullOrDestroyed(targetCreatureController)
				    && beam.AddLifeBlockCastStructure(targetCreatureController.Creature)) {
					itemController.RemoveInstance();
				}		
			}
		}

		protected override ICreature GetCreatureUnderCrosshair() {

			var ray = new Ray(playerController.CameraPosition, playerController.CameraRotation * Vector3.forward);
			// Uses the full EditDistance, not the halved reach that the base lookup uses outside
			// edit mode.
			var hits = Physics.RaycastAll(ray, LifeBlockItemLogic.EditDistance, layerMask.value);

			List<RaycastHit> list = new List<RaycastHit>(hits);
			// RaycastAll does not return hits in distance order, so they are sorted nearest first.
			list.Sort(delegate(RaycastHit r1, RaycastHit r2) { return r1.distance.CompareTo(r2.distance); });

			foreach (RaycastHit h in list) {
				
				// If we hit a terrain chunk fake a creature and ret it
				if (h.collider.gameObject.layer == terrainLayer) {
					var scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(h.point);
					if (scene != null) {
						// The target returned is the chunk controller for the hit point, not the
						// object that was hit.
						return App.ChunkManager.ChunkControllerForChunk(scene);
					}
				}

				// if we hit a structure that is not ourself, ret that structure's creature to swing against.
				var creature = Entity.GetCreature(h.collider.gameObject);
				if (!ObjectUtility.IsNullOrDestroyed(creature) && creature.Entity.EntityType == EntityType.Structure) {
					var scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(h.point);
					if (scene != null) {
						return App.ChunkManager.ChunkControllerForChunk(scene);
					}
				}

				// The player's own colliders are skipped. The first other hit that did not resolve
				// to a chunk ends the search with null, so a blocked view gets no target.
				if (Entity.GetEntity(h.collider.gameObject) == playerController) {
					// if we hit ourself ignore and move on.
					continue;
				} else {
					// we hit something not us that was not a structure, so ret.
					return null;
				}

			}

			return null;
		}


	}
}
