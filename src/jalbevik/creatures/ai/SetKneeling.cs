/*
 * Applies the configured kneeling state through the controller every tick and succeeds. The
 * controller is resolved in OnStart, so it uses the shared variable's value from when the task
 * began.
 */
using jalbevik.creatures.entity;
using BehaviorDesigner.Runtime.Tasks;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN"), TaskDescription("Set creature to kneeling or not")]
    public class SetKneeling : Action
    {
        public SharedCreatureController sharedController;
        private CreatureController controller;
        public bool kneeling;

        public override void OnStart()
        {
            base.OnStart();
            controller = sharedController.Value;
        }

        public override TaskStatus OnUpdate()
        {
            controller.SetKneeling(kneeling);
            return TaskStatus.Success;
        }
    }
}
