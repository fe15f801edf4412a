/*
 * Each physics step, rocks the foot about its local X axis and advances the phase by a tenth of
 * the creature's GlobalSpeed.
 */
using UnityEngine;
using jalbevik.creatures.lifeblock;

public class ChickenFoot : MonoBehaviour
{
	
	public float PhaseOffset;
	public Creature Creature;
	public float Phase;

	// Use this for initialization
	void Start ()
	{
	}

	void FixedUpdate () {
		var speed = Creature.GetComponent<com.jalbevik.practicalik.AttachableManager>().GlobalSpeed * 0.1f;
		// The sine term spans ±10, so the tilt stays between 170 and 190 degrees.
		transform.localEulerAngles = new Vector3(180f - Mathf.Sin(Phase+PhaseOffset)*10, 0, 0);
		Phase+=speed;
	}

}
