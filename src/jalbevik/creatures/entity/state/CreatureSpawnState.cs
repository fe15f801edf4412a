/*
 * Prepares a creature when it spawns: the controller is enabled, the owner restores full health
 * and sets energy to half, and the face is set to neutral. Its empty updates skip the base death
 * check and creature update while this state is active.
 */
using jalbevik.creatures.ai;
using jalbevik.creatures.lifeblock;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
    public class CreatureSpawnState : CreatureState
    {
        public CreatureSpawnState(CreatureController controller) : base(controller) {}

        public override void OnEnter()
        {
            controller.SetControllerActive(true);
            if(controller.IsOwner)
            {
                // Health and energy are reset on the owner only.
                controller.attributeSystem.Reset(AttributeSystem.AttributeType.Health);
                controller.attributeSystem.Reset(AttributeSystem.AttributeType.Energy);
                var energyMax = controller.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Energy);
                // Example: an energy maximum of 200 leaves the creature spawning with 100.
                controller.attributeSystem.SetValue(AttributeSystem.AttributeType.Energy, energyMax * 0.5f);
            }
            controller.SetCreatureEmotion(Creature.CreatureAnimationState.NEUTRAL);
        }
        public override void OnExit()
        {
        }

        public override void OwnerUpdate() { }
        public override void FixedUpdate() { }
        public override void LateUpdate() { }
    }
}
