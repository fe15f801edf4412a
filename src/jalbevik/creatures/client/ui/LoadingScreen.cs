/*
 * Declares a UIMenu with nothing beyond an empty constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace jalbevik.creatures.client.ui
{
	public class LoadingScreen : UIMenu
	{
		public LoadingScreen()
		{
		}
	}
}
