/*
 * Reads and sets a RectTransform's size in pixels. SetSize changes sizeDelta by the difference, so
 * the anchors stay and the rect grows or shrinks around its pivot.
 */
using UnityEngine;

namespace jalbevik.creatures
{
	public static class RectTransformExtensions
	{
		public static Vector2 GetSize(this RectTransform rectTransform)
		{
			return rectTransform.rect.size;
		}

		public static void SetSize(this RectTransform rectTransform, Vector2 size)
		{
			rectTransform.sizeDelta += size - rectTransform.rect.size;
		}
	}
}
