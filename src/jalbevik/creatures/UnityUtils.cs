/*
 * Coroutines that run an action later: once the local player exists (App.LocalPlayer is set when
 * its networked instance arrives), or after a number of frames.
 */
using System;
using System.Collections;
using UnityEngine;

namespace jalbevik.creatures
{
	public static class UnityUtils
	{
		public static IEnumerator WaitForLocalPlayerToInstantiate(Action action)
		{
			while (App.LocalPlayer == null)
			{
				yield return null;
			}
			action();
		}

		public static IEnumerator InFrames(int frames, Action action)
		{
			for (int i = 0; i < frames; i++)
			{
				yield return null;
			}
			action();
		}
	}
}
