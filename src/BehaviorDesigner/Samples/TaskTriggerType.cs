/*
 * Actions a sample behaviour task can trigger: idle, jump, sphere collision or sound.
 */
namespace BehaviorDesigner.Samples
{
    public enum TaskTriggerType
    {
        Idle,
        Jump,
        SphereCollision,
        PlaySound
    }
}
