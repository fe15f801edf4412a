/*
 * Builds layer masks from layer names or from layer numbers, e.g. Create(16) selects Terrain.
 */
using UnityEngine;

namespace jalbevik.creatures.layermask
{
	public static class LayerMaskExtensions
	{
		public static LayerMask Create(params string[] layerNames)
		{
			return LayerMask.GetMask(layerNames);
		}

		public static LayerMask Create(params int[] layerNumbers)
		{
			int mask = 0;
			for (int i = 0; i < layerNumbers.Length; i++)
			{
				mask |= 1 << layerNumbers[i];
			}
			return mask;
		}
	}
}
