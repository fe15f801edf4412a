/*
 * Axe that strikes through StrikeItemLogic with a 4-unit reach and 45 damage, and that first tries
 * to till flat ground in front of the character before striking.
 */
using jalbevik.creatures.entity;
using UnityEngine;
using System.Collections.Generic;

namespace jalbevik.creatures.items
{
	public class AxeItemLogic : StrikeItemLogic
	{
		public AxeItemLogic(EquippedItemController controller)
			: base(controller)
		{
			interactDistance = 4.0f;
			damage = 45f;
			damageSoundFlesh = "AxeFleshHit";
			damageSoundEnvironment = "AxeWoodHit";
			allowRemoveSaddle = false;
			InstructionalTextInteract1 = "Strike";
			InstructionalTextInteract2 = "Strike";
		}

		public override void ItemUnequipped()
		{
			base.ItemUnequipped();
		}

		public override void Interact1()
		{
			// The primary button runs the base class's Interact2, so both buttons give the same
			// strike.
			base.Interact2();
		}

		public override void Interact2Action()
		{
			FaceLookDirection();

			// try till first
			if (TillGround())
			{
				return; // prevent hitting a plant I had not realized was there
			}

			base.Interact2Action();
		}

		protected override bool Hurt(IEntity entity, Vector3 position)
		{
			App.Onboarding.ToolDone ();
			return base.Hurt(entity, position);
		}

		private bool TillGround()
		{
			Ray ray = new Ray(playerController.transform.position + Vector3.up, playerController.CameraRotation * Vector3.forward);

			// Hits are sorted by distance and only the nearest one decides, because the loop
			// returns on its first pass.
			RaycastHit[] hits = Physics.RaycastAll(ray, interactDistance, layerMask.value);
			List<RaycastHit> hitList = new List<RaycastHit>(hits);
			hitList.Sort((RaycastHit r1, RaycastHit r2) =>
				{
					return r1.distance.CompareTo(r2.distance);
				});

			foreach (RaycastHit hit in hitList)
			{
				int layer = hit.collider.gameObject.layer;

				// Tilling happens only when the nearest hit is on layer 16; anything else falls
				// through to the strike.
				if (layer != 16)
				{
					return false;
				}

				Vector3 point = hit.point;

				// A dot product of 0.8 allows surfaces tilted up to about 37 degrees from
				// horizontal.
				if (Vector3.Dot(hit.normal, Vector3.up) < 0.8f)
				{
					return false;
				}

				Quaternion rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
				SceneSplit					split = App.ChunkManager.ModelStreamer.GetSceneAtPosition(hit.point);
				ChunkController cc = App.ChunkManager.ChunkControllerForChunk(split);

				// The breakable is created in the chunk that owns the hit point, aligned to the
				// surface normal.
				cc.CreateBreakable(point, rotation, 9);
				return true;
			}

			return false;
		}
	}
}
