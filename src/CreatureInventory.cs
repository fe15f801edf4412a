/*
 * Defines a component whose Unity callbacks do nothing.
 */
using UnityEngine;

public class CreatureInventory : MonoBehaviour {

	void Start () {
	
	}
	
	private void Update () {
	
	}
}
