// Stand-in for Unity Standard Assets' Blur image effect (UnityStandardAssets.ImageEffects): holds its settings, draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public int iterations = 3;
	}
}
