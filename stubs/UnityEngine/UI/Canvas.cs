// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility (UI root, group fading, screen projection).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
	}

	public sealed class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}
	}
}
