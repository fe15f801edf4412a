/*
 * Writes the fixed newCommandType into a shared integer and succeeds, so a tree can select a
 * command branch.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN"), TaskDescription("Set command branch")]
    public class SetCommandType : Action
    {
        public SharedInt commandType;
        public int newCommandType;

        public override TaskStatus OnUpdate()
        {
            commandType.Value = newCommandType;
            return TaskStatus.Success;
        }
    }
}
