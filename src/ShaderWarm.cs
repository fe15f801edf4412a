/*
 * Warms up all shaders once when the scene starts.
 */
using UnityEngine;

public class ShaderWarm : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Shader.WarmupAllShaders();
	}
	
}
