/*
 * Each frame, shows the player's scene position and that position minus the world mover's
 * accumulated shift.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPositionUI : MonoBehaviour {

	public Transform player;
	public WorldMover worldMover;
	public Text text;
	
	// Update is called once per frame
	public void Update () {
		text.text = "Player position: "+player.transform.position+"\nPlayer real position: "+(player.transform.position-worldMover.currentMove);
	}
}
