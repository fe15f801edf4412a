/*
 * Registers this object with a world mover at start, looking one up when unassigned.
 */
using UnityEngine;

public class ObjectToMove : MonoBehaviour {
	public WorldMover worldMover;
	// Use this for initialization
	void Start () {
		if (worldMover == null) {

			GameObject[] streamerHolders = GameObject.FindGameObjectsWithTag (Streamer.STREAMERTAG);

			foreach (GameObject sh in streamerHolders) {
				WorldMover wm = sh.GetComponent<Streamer>().worldMover;
				// If several streamers have one, the last found wins.
				if(wm!=null)
					worldMover = wm;
			}
		}
		worldMover.AddObjectToMove (this);
	}
	

}
