/*
 * Parks a creature: the body is marked inactive, Rest and Energy stop draining and the controller
 * is switched off. Exiting reverses all three, using the Rest drain flag saved on entry for both
 * attributes. While inactive, every update, damage reaction, animation update and petting does
 * nothing.
 */
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
    public class CreatureInactiveState : CreatureState
    {
        private bool diminishOn;

        public CreatureInactiveState(CreatureController controller) : base(controller) {}

        public override void OnEnter()
        {
            base.OnEnter();

            controller.Creature.SetInactive(true);
            diminishOn = controller.attributeSystem.GetAttribute(AttributeSystem.AttributeType.Rest).DiminishOn;
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, false);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, false);
            // Exit turns the controller back on no matter whether it was active before entry.
            controller.SetControllerActive(false);
        }
        public override void OnExit()
        {
            base.OnExit();
            controller.Creature.SetInactive(false);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Rest, diminishOn);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, diminishOn);
            controller.SetControllerActive(true);
        }

        public override void OwnerUpdate() { }
        public override void FixedUpdate() { }
        public override void LateUpdate() { }
        public override void TookDamage(float damage, IEntity aggressor) { }
        public override void SetAnimationParameters() { }
        public override void Pet(PlayerController player) { }
    }
}
