/*
 * Turns the local player's keyboard and mouse into its ControllerCommand every frame; it starts
 * disabled and EntityFactory enables it for the local player only. W, A, S and D move (relative to
 * the player in first person, to the camera otherwise), the mouse looks (in first person with the
 * look options), Space jumps or rises, Left Shift sprints or sinks, E interacts, I toggles the
 * inventory, Q drops, the mouse buttons use the equipped item and the number keys or scroll wheel
 * pick the hotbar slot. Game keys count only while the in-game HUD is the active window, and item
 * buttons only while the cursor is locked.
 * Presses are only set here: the controller clears them once its physics step has read them.
 */
using UnityEngine;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.items;

namespace jalbevik.creatures.entity
{
	public class InputController : MonoBehaviour
	{
		const int HotbarSize = Inventory.SlotHotbarEndIndex - Inventory.SlotHotbarStartIndex + 1;

		PlayerController controller;

		void Awake()
		{
			controller = GetComponent<PlayerController>();
			enabled = false;
		}

		void Update()
		{
			ControllerCommand command = controller.Command;
			bool playing = App.UI.ActiveWindow == GameUI.Window.InGameHUD;
			bool locked = playing && App.Cursor.lockCursor;
			Transform cam = App.Cam.CameraTransform;

			command.FPSMode = App.Settings.FirstPersonModeActive;
			command.autoItemPickup = App.Settings.AutoPickup;

			Vector3 move = playing ? new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical")) : Vector3.zero;
			if (command.FPSMode)
			{
				command.moveInput = Vector3.ClampMagnitude(move, 1f);
				if (locked)
				{
					// The look options on the scale FreeLookCam gives them: half the sensitivity, pitch flipped when inverted.
					App.Cam.mouseLook.XSensitivity = App.Settings.LookSensitivity / 2f;
					App.Cam.mouseLook.YSensitivity = App.Settings.LookSensitivity / 2f * (App.Settings.LookInverted ? -1f : 1f);
					command.rotation = App.Cam.MouseLook();
				}
			}
			else
			{
				Vector3 forward = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
				Vector3 right = Vector3.ProjectOnPlane(cam.right, Vector3.up).normalized;
				command.moveInput = Vector3.ClampMagnitude(forward * move.z + right * move.x, 1f);
				// Standing still keeps the current facing; moving turns toward the move direction.
				command.rotation = command.moveInput.sqrMagnitude > 0.01f ? Quaternion.LookRotation(command.moveInput) : transform.localRotation;
			}
			// Far enough along the view that its normalized value is the look direction too.
			command.lookPos = cam.position + cam.forward * 100000f;

			command.jump = playing && Input.GetKey(KeyCode.Space);
			command.sprint = playing && Input.GetKey(KeyCode.LeftShift);
			command.toggleInventory = playing && Input.GetKeyDown(KeyCode.I);
			command.itemInteract1Held = locked && Input.GetMouseButton(0);
			command.itemInteract2Held = locked && Input.GetMouseButton(1);

			if (playing && Input.GetKeyDown(KeyCode.E))
			{
				command.interact = true;
			}
			if (locked && Input.GetKeyDown(KeyCode.Q))
			{
				command.drop = true;
			}
			if (locked && Input.GetMouseButtonDown(0))
			{
				command.itemInteract1 = true;
			}
			if (locked && Input.GetMouseButtonDown(1))
			{
				command.itemInteract2 = true;
			}

			if (playing)
			{
				for (int i = 1; i <= HotbarSize; i++)
				{
					if (Input.GetKeyDown(KeyCode.Alpha0 + i))
					{
						command.hotbarSelectedIndex = i;
					}
				}
				// Scrolling down moves to the next slot and up to the previous one, wrapping around.
				float scroll = Input.GetAxis("Mouse ScrollWheel");
				if (scroll != 0f)
				{
					command.hotbarSelectedIndex = (command.hotbarSelectedIndex - 1 + (scroll < 0f ? 1 : HotbarSize - 1)) % HotbarSize + 1;
				}
			}
		}
	}
}
