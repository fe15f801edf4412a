/*
 * Picks a random look position around the creature and, when someone is near, a look transform
 * that overrides it. A friend entity is preferred over the nearest sensed entity, and eye blocks
 * are preferred over body transforms. Any chosen transform more than ten units away is dropped so
 * the random look position applies. The task always succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.ai
{
    [TaskDescription("Set Look Position")]
    [TaskCategory("CHKN/Movement")]
    public class SetLookPosition : Action
    {
        public SharedCreatureController sharedController;
        private CreatureController controller;

        // If its a specific kind of behavior, you might want it to look a certain way
        public bool LookDown;
        // If it is a wandering type behavior, look forward or around
        public bool LookForward = true;

        public override void OnStart()
        {
            base.OnStart();
            controller = sharedController.Value;
        }

        public override TaskStatus OnUpdate()
        {
            // Ensure we compare lookPosition to transform. Using the eye object position will change rapidly and cause lots of looking
            // changes
            var vector = Random.insideUnitSphere * 5;
            controller.Command.lookPos = controller.transform.position + vector;
            if (LookForward) {
                // Forward mode puts the point 20 units ahead, jittered within a radius of 5.
                // Otherwise the point falls in a random box of ±20 horizontally and ±5 vertically
                // around the creature.
                controller.Command.lookPos = controller.transform.position + Random.insideUnitSphere * 5 + controller.transform.forward * 20;
            } else {
                controller.Command.lookPos = controller.transform.position + new Vector3(Random.Range(-20f, 20f), Random.Range(-5f, 5f), Random.Range(-20f, 20f));
            }

            if (LookDown) {
                // Lowers the point by up to 20 units.
                controller.Command.lookPos += Vector3.up * Random.Range(0f, -20);
            }

            controller.lookTransform = null;
            // Always favor the friendly entity
            if (!controller.ai.FriendEntity.IsNullOrDestroyed() && !controller.PlayerControlled) {
                if (!LookAtEyes(controller.ai.FriendEntity)) {
                    controller.lookTransform = controller.ai.FriendEntity.transform;
                }
            }
            else {
                var entity = controller.sensing.NearestEntity();
                // Return if an entity was found
                if (!entity.IsNullOrDestroyed() && !LookAtEyes(entity)) {
                    controller.lookTransform = entity.transform;
                }
            }

            // Ignore look transform if it is extremely far away
            if (controller.lookTransform != null) {
                // The distance is measured to the chosen transform, which is the eye block when
                // one was used.
                float dist = Vector3.Distance(controller.transform.position, controller.lookTransform.position);
                if (dist > 10) {
                    controller.lookTransform = null;
                }
            }

            return TaskStatus.Success;
        }

        // Look transform tries to use eyes first
        private bool LookAtEyes(IEntity e) {
            // The cast assumes every Creature-typed entity is a CreatureController. Only the first
            // eye block is used. A true result means lookTransform has already been set here.
            if (e.EntityType == EntityType.Creature) {
                var eAsCreature = (CreatureController)e;
                if (eAsCreature.Creature.eyeBlocks.Count > 0) {
                    controller.lookTransform = eAsCreature.Creature.eyeBlocks[0].bodyTransform;
                    return true;
                }
            }
            return false;
        }
    }
}
