/*
 * Holds a creature in place in a hovering pose, with inputs cleared, the body frozen and Rest and
 * Energy drain paused. An indicator prefab is kept level just in front of the creature. Each owner
 * frame it presses jump while terrain lies close below and otherwise zeroes the motor. Damage
 * reactions, petting and animation updates are disabled while frozen, and OnExit or OnDestroy
 * removes the indicator.
 */
using BeardedManStudios.Network;
using jalbevik.creatures.client;
using jalbevik.creatures.lifeblock;

using System;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
    public class CreatureFrozenState : CreatureState
    {
        private GameObject forwardIndicator;
        private bool diminishOn;
        private LayerMask layer;

        public CreatureFrozenState(CreatureController controller) : base(controller)
        {
            // Builds a bitmask from the terrain layer index, so the ground probe hits only
            // terrain.
            layer = (1 << LayerMask.NameToLayer(App.Layers.Terrain));
        }

        public override void OnEnter()
        {
            base.OnEnter();

            controller.motor.inputJump = false;
            controller.Command.moveInput = Vector3.zero;
            controller.lookTransform = null;
            if(controller.IsOwner)
            {
                // Animation frequency is zeroed only on the owner.
                controller.AnimationFreq = 0;
            }
            // Hover-on-jump lets the jump presses in OwnerUpdate keep the creature hovering.
            controller.motor.SetHoverWhenJump(true);
            controller.motor.hoverMode = true;
            controller.Creature.Freeze();
            forwardIndicator = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ForwardIndicator"));
            // Only Rest's drain flag is saved, and OnExit restores both Rest and Energy from it.
            diminishOn = controller.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Rest).DiminishOn;
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, false);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, false);
        }
        public override void OnExit()
        {
            base.OnExit();
            controller.motor.SetHoverWhenJump(false);
            controller.Creature.UnFreeze();
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, diminishOn);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, diminishOn);
            UnityEngine.Object.Destroy(forwardIndicator);
        }
        /// <summary>
        /// Destroys the indicator when the state is torn down without passing through OnExit.
        /// </summary>
        public override void OnDestroy()
        {
            UnityEngine.Object.Destroy(forwardIndicator);
        }
        /// <summary>
        /// The base OwnerUpdate is not called, so health recharge and drain are not recomputed
        /// while frozen.
        /// </summary>
        public override void OwnerUpdate()
        {
            // Death still ends the freeze, although the rest of this frame's update still runs.
            if(controller.Health == 0)
            {
                controller.SetActiveState(CreatureController.ControllerState.Dead);
            }
            controller.Command.jump = false;

            RaycastHit hit;
            // Probes straight down for up to 1000 units from one unit above the creature's
            // position.
            if(Physics.Raycast(controller.transform.position + Vector3.up, Vector3.down, out hit, 1000f, (int)layer))
            {
                // Example: terrain 4 units below the probe start makes the creature press jump; at
                // 8 units its motor is reset to zero velocity instead.
                if(hit.distance < 6)
                {
                    controller.Command.jump = true;
                }
                else
                {
                    controller.motor.Reset(Vector3.zero);
                }
            }
            // A look point far ahead along the current forward keeps the creature from turning.
            controller.Command.lookPos = controller.transform.position + controller.transform.forward * 10000f;
        }

        public override void FixedUpdate()
        {
            UpdateCreature();
            // Places the indicator 3 units ahead and keeps only the yaw, so it stays level even
            // when the creature tilts.
            forwardIndicator.transform.position = controller.transform.position + controller.transform.forward * 3;
            Quaternion rotation = Quaternion.LookRotation(controller.transform.forward);
            rotation.eulerAngles = new Vector3(0, rotation.eulerAngles.y, 0);
            forwardIndicator.transform.rotation = rotation;
        }
        public override void LateUpdate()
        {
        }
        public override void TookDamage(float damage, IEntity aggressor) { }
        public override void SetAnimationParameters() { }
        public override void Pet(PlayerController player) { }
    }
}
