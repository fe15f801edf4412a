/*
 * Handles a creature's death. The owner records the kill in both creatures' empathic memories and
 * the creature is disabled and broken apart with health recharge stopped. On the server the kill
 * is counted, and when a killer exists an analytics event is sent. Overriding FixedUpdate and
 * LateUpdate to do nothing stops the base state from updating the dead body each physics step.
 */
using BeardedManStudios.Network;
using jalbevik.creatures.entity.empathicintelligence;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
    public class CreatureDeadState : CreatureState
    {
        public CreatureDeadState(CreatureController controller) : base(controller) {}

        public override void OnEnter()
        {
            base.OnEnter();

            // Only the owning side writes to empathic memory: this creature remembers its killer,
            // and a creature killer records the kill on its own side.
            if(controller.IsOwner)
            {
                controller.empathicIntelligence.AddInteraction(controller.HostileEntity, InteractionType.KilledByEntity, EmpathicIntelligence.KilledWeight);
                // The null check comes before the cast, since HostileEntity can be null, for
                // example after falling damage, which has no aggressor.
                if (controller.HostileEntity != null && controller.HostileEntity.EntityType == EntityType.Creature)
                {
                    var c = (CreatureController)controller.HostileEntity;
                    c.empathicIntelligence.AddInteraction(controller, InteractionType.KilledOtherEntity, EmpathicIntelligence.KilledWeight);
                }
            }
            
            // The controller is deactivated before the body falls apart.
            controller.SetControllerActive(false);
            controller.Creature.FallApart();
			controller.attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, false);

            if (controller.IsOwner)
            {
                // A dead creature leaves edit mode if it has an edit orb.
                if (controller.editOrb != null)
                {
                    controller.editOrb.SetEditModeActive(false);
                }
            }
            if(Networking.PrimarySocket.IsServer)
            {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.CreaturesKilled, 1);
                if (!ObjectUtility.IsNullOrDestroyed(controller.HostileEntity))
                {
                    string message = "creatureDied";
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    // Game time is sent as whole seconds since the game started, rounded to the
                    // nearest second.
                    properties.Add("gameTime", (int)Mathf.Round(Time.time - App.GameStartedTime));
                    properties.Add("killerID", controller.HostileEntity.EntityType.ToString());
                    // The post-increment sends the current count and then advances it, so the
                    // first death reports zero.
                    properties.Add("actionCount", Analytics.creaturesDied++);
                    properties.Add("gameMode", App.GameplayTypeInt);
                    properties.Add("steamID", Analytics.steamID);
                    // Position is sent as a single "x:y:z" string.
                    properties.Add("worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z + "");
                    Analytics.Track(message, properties);
                }
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            //DO NOTHING
        }
        public override void LateUpdate()
        {
            //DO NOTHING
        }
    }
}
