// Stand-in for Unity's UnityEngine.UI layout and scrolling components: ScrollRect, LayoutGroup,
// GridLayoutGroup and ContentSizeFitter. They hold their values and lay nothing out (enabled only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	public class ContentSizeFitter : UIBehaviour
	{
	}
}
