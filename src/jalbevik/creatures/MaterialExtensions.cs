/*
 * Switches a Standard shader material to alpha blending (the Fade mode) and returns it, so a
 * colour can be set on it in the same statement.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace jalbevik.creatures
{
	public static class MaterialExtensions
	{
		public static Material SetTransparent(this Material material)
		{
			material.SetFloat("_Mode", 2);
			material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
			material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
			material.SetInt("_ZWrite", 0);
			material.DisableKeyword("_ALPHATEST_ON");
			material.EnableKeyword("_ALPHABLEND_ON");
			material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			material.renderQueue = 3000;
			return material;
		}
	}
}
