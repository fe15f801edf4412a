/*
 * Reads input through the axes and buttons of UnityEngine.Input, so camera and beam code ask one
 * place for their input.
 */
using UnityEngine;

namespace jalbevik.input
{
	public static class CrossPlatformInputManager
	{
		public static float GetAxis(string name)
		{
			return Input.GetAxis(name);
		}

		public static bool GetButton(string name)
		{
			return Input.GetButton(name);
		}

		public static bool GetButtonDown(string name)
		{
			return Input.GetButtonDown(name);
		}
	}
}
