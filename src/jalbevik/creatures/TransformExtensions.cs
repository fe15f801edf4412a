/*
 * Finds a descendant by name at any depth, searching each child's subtree before the next child.
 * Returns null when no descendant has the name.
 */
using UnityEngine;

namespace jalbevik.creatures
{
	public static class TransformExtensions
	{
		public static Transform FindDeepChild(this Transform parent, string name)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child.name == name)
				{
					return child;
				}
				Transform found = child.FindDeepChild(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
