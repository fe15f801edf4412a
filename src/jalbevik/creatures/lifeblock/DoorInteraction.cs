/*
 * Runs a door on a creature whose open state travels over the network. On clients it asks for the
 * current state once the local player exists. Interact requests the opposite of closed, and
 * SetClosed applies a state to the door model and its NavMeshObstacle.
 */
using jalbevik.creatures.entity;
using UnityEngine;
using jalbevik.creatures.lifeblock;

namespace jalbevik.creatures.lifeblock
{
	public class DoorInteraction : LifeBlockHelper, IInteraction
	{
		Creature creature;
		public GameObject door;
		public bool closed = true;
		
		public override void OnCreatureAttachment (Creature creature)
		{
			this.creature = creature;

			if(!BeardedManStudios.Network.Networking.PrimarySocket.IsServer)
				StartCoroutine(UnityUtils.WaitForLocalPlayerToInstantiate(() => {
					App.GlobalRPC.RequestDoorStatus((ChunkController)creature.controller,lifeblock.Model.index);
				}));
		}
		
		public bool ValidInteraction ()
		{
			return gameObject.activeInHierarchy;
		}
		
		public bool AutoInteraction {
			get {
				return false;
			}
		}
		
		public string InteractionText {
			get {
				return "Press E to use door";
			}
		}
		
		public void Interact (IInteractionController sender)
		{
			if(ValidInteraction())
			{
				// Nothing is changed locally here; closed changes only in SetClosed.
				App.GlobalRPC.SetDoorClosed((ChunkController)creature.controller,lifeblock.Model.index,!closed);
			}
		}

		public void SetClosed(bool closed)
		{
			this.closed = closed;
			
			if(closed)
				door.GetComponent<DoorHelper>().CloseDoor();
			else
				door.GetComponent<DoorHelper>().OpenDoor();

			//without these, creatures will treat this as a single navmesh object and go from door to door
			NavMeshObstacle nmo = GetComponent<NavMeshObstacle>();
			// The obstacle blocks navigation only while the door is closed.
			if(nmo)
				nmo.enabled = closed;
		}
	}
}
