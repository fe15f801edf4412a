/*
 * Carries one frame of player input: look target, movement vector, rotation, hotbar slot and
 * action flags, with separate pressed and held flags for both item interactions.
 */
using UnityEngine;

namespace jalbevik.creatures.entity {
    public class ControllerCommand {

        public Vector3 lookPos;
        public	Vector3  moveInput;
        public bool sprint;
        public bool walk;
        public bool jump;
        public bool FPSMode;
		public bool interact;
        public bool itemInteract1;
        public bool itemInteract2;
        public bool itemInteract1Held;
        public bool itemInteract2Held;
        public Quaternion rotation;
        public int hotbarSelectedIndex;
        public bool autoItemPickup;
        public bool toggleInventory;
        public bool drop;
    }
}
