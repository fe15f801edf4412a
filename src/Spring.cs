/*
 * A component whose Start and Update have empty bodies, so it adds no behaviour.
 */
using UnityEngine;

public class Spring : MonoBehaviour {
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}
}
