/*
 * Flickers the Light on its object while that light is on: each frame the intensity moves toward
 * a random fraction of the prefab's intensity. TurnOn and TurnOff switch the light itself.
 */
using UnityEngine;

namespace jalbevik.creatures.client {
public class LightFlicker : MonoBehaviour {
	public float minFactor = 0.7f;
	public float maxFactor = 1.1f;
	public float speed = 12f;

	private Light flickerLight;
	private float baseIntensity;

	void Awake () {
		flickerLight = GetComponent<Light>();
		baseIntensity = flickerLight.intensity;
	}

	void Update () {
		if (flickerLight.enabled) {
			float target = baseIntensity * Random.Range(minFactor, maxFactor);
			flickerLight.intensity = Mathf.Lerp(flickerLight.intensity, target, speed * Time.deltaTime);
		}
	}

	public void TurnOn () {
		flickerLight.enabled = true;
	}

	public void TurnOff () {
		flickerLight.enabled = false;
	}
}
}
