/*
 * Keeps the system cursor either locked and hidden or confined and visible, depending on
 * lockCursor, and re-applies this every frame through the shared game loop tick.
 */
using UnityEngine;

using jalbevik.creatures.entity;
using jalbevik.creatures.client.ui;

namespace jalbevik.creatures
{
	public class Cursor
	{
		public bool lockCursor;
		/// <summary>
		/// Set to true whenever the lock mode changes; nothing in this class clears it.
		/// </summary>
		public bool modeJustChanged;

		public Cursor()
		{
			App.GameLoop.Tick += Update;
		}

		void Update()
		{
			if (this.lockCursor)
			{
				SetCursorState(CursorLockMode.Locked);
			}
			else if (!this.lockCursor)
			{
				SetCursorState(CursorLockMode.Confined);
			}
		}

		void SetCursorState (CursorLockMode newMode)
		{
			// Set cursor lock state
			if (UnityEngine.Cursor.lockState != newMode)
			{
				UnityEngine.Cursor.lockState = newMode;
				
				// Hide cursor when locking
				UnityEngine.Cursor.visible = (CursorLockMode.Locked == newMode) ? false : true;

				// Reset the mode flag
				modeJustChanged = true;
			}
		}

		public void SetCursorImage(Texture2D texture)
		{
			if(texture == null)
			{
				UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
			else
			{
				// A custom image is drawn in software with its hotspot at the texture centre, e.g.
				// a 32x32 texture gets (16, 16). Passing null restores the system cursor.
				UnityEngine.Cursor.SetCursor(texture, new Vector2(texture.width/2, texture.height/2), CursorMode.ForceSoftware);
			}
		}
	}
}
