/*
 * Shows the crosshair only when both the caller and the ShowCrosshair setting allow it. Its size
 * animates between 16 and 24 units, driven by a single coroutine that is replaced on each new
 * target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class Crosshair : MonoBehaviour
	{
		public Image crosshair;

		private IEnumerator activeCoroutine;
		private float lastSize = -1;

		public void SetVisible(bool visible)
		{
			crosshair.gameObject.SetActive(visible && App.Settings.ShowCrosshair);
		}

		public bool Visible
		{
			get { return crosshair.gameObject.activeInHierarchy; }
		}

		public Vector3 Position
		{
			get
			{
				return crosshair.rectTransform.position;
			}
		}

		public void ExpandSize()
		{
			ChangeCrosshairSize(24);
		}

		public void NormalSize()
		{
			ChangeCrosshairSize(16);
		}

		private void ChangeCrosshairSize(float size)
		{
			// lastSize starts at -1, so the first request always runs, and repeats of the current
			// target are skipped.
			if (size == lastSize)
			{
				return;
			}
			if (activeCoroutine != null)
			{
				StopCoroutine(activeCoroutine);
			}
			lastSize = size;
			activeCoroutine = ChangeCrosshairSize_CR(size);
			StartCoroutine(activeCoroutine);
		}

		private IEnumerator ChangeCrosshairSize_CR(float newSize)
		{
			float size = crosshair.rectTransform.GetSize().x;
			while (Mathf.Abs(size - newSize) > 0.01f)
			{
				crosshair.rectTransform.SetSize(new Vector2(size, size));
				// Moves at 120 units per second. At 60 fps, going from 16 to 24 sets 16, 18, 20
				// and 22, then the loop ends and 24 is applied.
				size = Mathf.MoveTowards(size, newSize, Time.deltaTime * 120f);
				yield return null;
			}
			crosshair.rectTransform.SetSize(new Vector2(size, size));
		}
	}
}
