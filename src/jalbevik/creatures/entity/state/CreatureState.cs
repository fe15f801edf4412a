/*
 * Base state for creatures, which other states override piece by piece. Owner updates switch to
 * the Dead state at zero health and let health recharge or drain according to energy. Physics
 * updates drive the creature body. It also supplies shared reactions to damage, flinching, landing
 * with dust and falling damage, animation speed and petting.
 */
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.client;
using UnityEngine;
using jalbevik.creatures.entity.empathicintelligence;

namespace jalbevik.creatures.entity.state
{
	public class CreatureState : State
	{
		protected CreatureController controller;
		private float flinchTime;
		/// <summary>
		/// Minimum number of seconds between flinches.
		/// </summary>
		private float flinchRate = 2f;

		public CreatureState(CreatureController controller) : base(controller) {
			this.controller = controller;
		}
		public override void OnEnter() {}
		public override void OnExit() {}
		public override void OwnerUpdate() {
            base.OwnerUpdate();
            // The rest of this update still runs on the frame the state change is requested.
            if (controller.Health == 0)
            {
                controller.SetActiveState(CreatureController.ControllerState.Dead);
            }
            var normalizedEnergy = controller.attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Energy);

            // Health recharges above 85% energy and drains below 1%; at 50% energy it does
            // neither.
            controller.attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, normalizedEnergy > 0.85f);
            controller.attributeSystem.SetDiminish(AttributeSystem.AttributeType.Health, (normalizedEnergy < 0.01f));
		}
		public override void FixedUpdate()  {
            base.FixedUpdate();
			UpdateCreature();
		}
		public override void LateUpdate() {
            base.LateUpdate();
        }

		protected virtual void UpdateCreature() {
			controller.Creature.SelfUpdate(controller.LookPosition, controller.AnimationFreq, controller.Kneeling, Creature.LimbAnimationState.normal);
		}
        public virtual void TookDamage(float damage, IEntity aggressor)
        {
            controller.ai.ReactToDamage(aggressor, damage);
        }

		/// <summary>
		/// Example: a flinch at t=10 blocks further flinches until t=12. A pain grunt plays from a
		/// random mouth, and Chew with no sound type is called only when that sound plays.
		/// </summary>
		public virtual void Flinch() {
			if (flinchTime + flinchRate <= Time.time)
			{
				flinchTime = Time.time;
				controller.Creature.Flinch();
                controller.FlashEmotion(Creature.CreatureAnimationState.FEARFUL);
                var m = controller.Creature.GetRandomMouth();
                if (m != null && m.PlaySound(LifeBlock.CreatureSoundType.PainGrunt, true, true))
                {
                    m.Chew(LifeBlock.CreatureSoundType.None);
                }
            }
		}

        /// <summary>
        /// Dust plays only on terrain landings by creatures of SMALL size or larger, while falling
        /// damage is checked on every landing.
        /// </summary>
        public void Land(float speed)
        {
            if (controller.motor.ActivePlatform != null && controller.motor.ActivePlatform.gameObject.layer == LayerMask.NameToLayer(App.Layers.Terrain) && controller.Creature.Size >= Creature.LifeBlockSize.SMALL)
            {
                LandedEffect();
            }
            TakeFallingDamage(speed);
        }
        /// <summary>
        /// HUGE creatures raise the large dust cloud and other sizes from SMALL up raise the
        /// small one.
        /// </summary>
        void LandedEffect()
        {
            if (controller.Creature.Size == Creature.LifeBlockSize.HUGE)
            {
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.Dust, controller.transform.position, Vector3.up);
            }
            else if (controller.Creature.Size >= Creature.LifeBlockSize.SMALL)
            {
                App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.SmallDust, controller.transform.position, Vector3.up);
            }
        }
        /// <summary>
        /// Speeds above -12 do no damage. Example: -31 gives a ratio of 19/38 = 0.5 and 50 damage,
        /// while -50 gives a ratio of 1 and 100 damage. The damage is applied with no aggressor.
        /// </summary>
        void TakeFallingDamage(float velocity)
        {
            if(velocity > -12f)
            {
                return;
            }
            float range = 50f;
            float velocityRatio = -(velocity + 12f) / (range - 12f);
            float damage = 100f * velocityRatio;
            controller.TakeDamage(null, damage, true);
        }
        public virtual void SetAnimationParameters() {
			// A normalized vector has magnitude 1 when moving and 0 when still, so the frequency
			// is either animationMagnitude or zero.
			controller.AnimationFreq = controller.motor.InputMoveVelocity.normalized.magnitude * controller.animationMagnitude;
		}
		public virtual void Pet(PlayerController player) {
			// Only the owner lets the AI react to being pet.
			if(controller.IsOwner) {
				controller.ai.ReactToBeingPet(player, EmpathicIntelligence.PetWeight);
			}
		}
	}
}
