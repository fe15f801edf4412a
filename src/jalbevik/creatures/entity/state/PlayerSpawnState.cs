/*
 * Brings the player back into play and hands straight over to Default within the same OnEnter. The
 * owner gets health and energy reset and energy drain turned on outside Creative. On every spawn
 * after the first, the owner is also moved to the chunk manager's spawn position and snapped to
 * the ground below. Every copy is marked grounded, loses its fire components and has its idle pose
 * replayed a few physics steps later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerSpawnState : PlayerController.PlayerState
	{
    /// <summary>
    /// The first spawn keeps the current position; later spawns move to the spawn point.
    /// </summary>
    private bool firstSpawned = true;

		public PlayerSpawnState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			controller.SetControllerActive(true);
			controller.animator.Play(PlayerController.groundedIdleState);
      if (controller.IsOwner)
      {
        controller.attributeSystem.Reset(AttributeSystem.AttributeType.Health);
        controller.attributeSystem.Reset(AttributeSystem.AttributeType.Energy);
        controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, App.GameplayMode != App.GameplayType.Creative);

        if (!firstSpawned)
        {
          controller.transform.position = App.ChunkManager.spawnPosition;
        }
        firstSpawned = false;

        // set the player on the ground
        Ray stickToFloorRay = new Ray(controller.transform.position, Vector3.down);
        RaycastHit stickToFloorHitInfo;
        if (Physics.Raycast(stickToFloorRay, out stickToFloorHitInfo))
        {
          // Placed 0.01 above the hit point so the body sits just over the surface; if the ray
          // hits nothing, the position stays unchanged.
          controller.transform.position = stickToFloorHitInfo.point + Vector3.up * 0.01f; 
        }
			}

      controller.OnGround = true;
      Land(0);

			// Removes any fire components so burning does not carry over into the new life.
			FireSpread g = controller.GetComponent<FireSpread>();
			FireDamage d = controller.GetComponent<FireDamage>();
			if (g)
				Object.Destroy(g);
			if (d)
				Object.Destroy(d);
			
			// Requested before the coroutine starts, so this state is left at once and its empty
			// updates never matter.
			controller.SetActiveState(PlayerController.ControllerState.Default);
			
			controller.StartCoroutine(MakeSureStanding());
		}

		/// <summary>
		/// Waits five physics steps and then plays the grounded idle pose again, overriding
		/// whatever the base layer moved to in the meantime.
		/// </summary>
		public IEnumerator MakeSureStanding()
		{
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			controller.animator.Play(PlayerController.groundedIdleState);
		}

		public override void OnExit()
		{
		}

		public override void OwnerUpdate()
		{
		}

		public override void LateUpdate()
		{
		}

		public override void Airbourne()
		{
		}

		public override void Flinch()
		{
		}
	}
}
