/*
 * Marks the camera that renders the gene beam preview. The last one to wake is kept in instance,
 * so ComboCam can match its field of view to the main camera's.
 */
using UnityEngine;

namespace jalbevik.creatures.client.cameras
{
	public class GeneBeamPreviewCamera : MonoBehaviour
	{
		public static GeneBeamPreviewCamera instance;

		void Awake()
		{
			instance = this;
		}
	}
}
