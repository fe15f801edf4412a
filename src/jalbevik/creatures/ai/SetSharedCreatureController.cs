/*
 * Resolves the entity on targetValue's GameObject, or on this task's own GameObject when
 * targetValue is null. It stores that entity as a CreatureController in the shared variable, which
 * other tasks read in OnStart.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.ai
{
    [TaskDescription("Sets the SharedGameObject variable to the specified object. Returns Success.")]
    [TaskCategory("CHKN/SharedVariable")]
    public class SetSharedCreatureController : Action
    {
        [Tooltip("The value to set the SharedGameObject to. If null the variable will be set to the current GameObject")]
        public SharedGameObject targetValue;
        [RequiredField]
        public SharedCreatureController controller;

        public override TaskStatus OnUpdate()
        {
            var obj = targetValue.Value != null ? targetValue.Value : gameObject;
            // A null entity stores null; an entity of any other class makes the cast throw
            // InvalidCastException.
            controller.Value = (CreatureController)Entity.GetEntity(obj);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetValue = null;
            controller = null;
        }
    }
}
