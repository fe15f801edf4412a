/*
 * Writes the configured value into the controller AI's observeEnvironment flag every tick and
 * succeeds at once, so a tree can turn threat checking on or off.
 */
using jalbevik.creatures.entity;
using BehaviorDesigner.Runtime.Tasks;

namespace jalbevik.creatures.ai
{
    [TaskCategory("CHKN")]
    [TaskIconAttribute("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
    [TaskDescriptionAttribute("Check for threats")]
    public class ObserveEnvironment : Action
    {
        public SharedCreatureController sharedController;
        private CreatureController controller;
        public bool value = true;

        public override void OnStart()
        {
            controller = sharedController.Value;
        }


        public override TaskStatus OnUpdate()
        {
            controller.ai.observeEnvironment = value;
            return TaskStatus.Success;
        }
    }
}
