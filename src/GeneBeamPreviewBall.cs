/*
 * A behaviour whose Start and Update hooks are empty, so it adds no logic of its own.
 */
using UnityEngine;
using jalbevik.creatures.lifeblock;

public class GeneBeamPreviewBall : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

	}
}
