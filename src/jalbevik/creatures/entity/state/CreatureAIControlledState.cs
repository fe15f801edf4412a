/*
 * Behaves like the base creature state, with its death check and health regeneration rules, and
 * also ticks the AI every tenth frame.
 */
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
    public class CreatureAIControlledState : CreatureState
    {
        public CreatureAIControlledState(CreatureController controller) : base(controller) {}

        public override void OnEnter() {}
        public override void OnExit() {}
        public override void OwnerUpdate()
        {
            base.OwnerUpdate();
            // Example: the AI ticks on frames 10, 20 and 30, not on frames in between.
            if(Time.frameCount % 10 == 0) {
                controller.ai.Tick();
            }
        }
    }
}
