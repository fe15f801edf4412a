/*
 * Spins its transform by rotationSpeed degrees per second around the chosen space's axes.
 */
using UnityEngine;

namespace ParticleFX01
{
	public class Rotating : MonoBehaviour 
	{

		public Vector3 rotationSpeed = Vector3.zero;
		public Space relativeTo = Space.Self;

		// Update is called once per frame
		void Update () {
			this.transform.Rotate( rotationSpeed * Time.deltaTime, relativeTo );
		}
	
		/// <summary>
		/// Applies the rotation for the given seconds at once, outside Update.
		/// </summary>
		public void ForcedRotation(float time)
		{
			this.transform.Rotate( rotationSpeed*time, relativeTo );
		}
	}
}
