/*
 * Copies the position stored in the controller AI's CommandPosition into a shared vector each tick
 * and succeeds, so movement tasks such as MoveTowards can head for a player's command position.
 */
using jalbevik.creatures.entity;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN"), TaskDescription("Set command position")]
    public class SetCommandPosition : Action
    {
        public SharedCreatureController sharedController;
        protected CreatureController controller;
        public SharedVector3 commandPos;

        public override void OnStart()
        {
            base.OnStart();
            controller = sharedController.Value;
        }

        public override TaskStatus OnUpdate()
        {
            commandPos.Value = controller.ai.CommandPosition;
            return TaskStatus.Success;
        }
    }
}
