/*
 * Copies the controller AI's CommandInteractionEntity into the shared target each tick and
 * succeeds. If that entity is null, tasks such as Pursue or MoveIntoView fail at their first
 * check.
 */
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN"), TaskDescription("Set target variable to AI entity")]
    public class SetCommandTarget : Action
    {
        public SharedEntity targetEntity;
        public SharedCreatureController sharedController;
        private CreatureController controller;

        public override void OnStart()
        {
            controller = sharedController.Value;
        }

        public override TaskStatus OnUpdate()
        {
            targetEntity.Value = controller.ai.CommandInteractionEntity;
            return TaskStatus.Success;
        }
    }
}
