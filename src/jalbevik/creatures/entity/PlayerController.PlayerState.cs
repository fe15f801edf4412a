/*
 * The player's Default state and the base of every other player state. Each owner step it moves
 * the player, or steers the ridden creature and dismounts on interact, passes jump to the motor
 * (hover falls with sprint), and turns the command's item presses into the equipped item's
 * interactions and drop. At zero health it hands over to Dying, a flinch goes to Hit, and landing
 * raises dust and deals fall damage. Subclasses override these reactions piece by piece.
 */
using UnityEngine;
using jalbevik.creatures.client;
using jalbevik.creatures.client.ui;
using jalbevik.creatures.entity.state;
using jalbevik.creatures.items;

namespace jalbevik.creatures.entity
{
	public partial class PlayerController
	{
		public class PlayerState : State
		{
			protected PlayerController controller;
			/// <summary>
			/// Time of the last landing; jump stays off the ground for jumpRepeatDelayTime after it.
			/// </summary>
			private float landTime;

			public PlayerState(PlayerController controller) : base(controller)
			{
				this.controller = controller;
			}

			public override void OnEnter()
			{
			}

			public override void OnExit()
			{
			}

			public override void OwnerUpdate()
			{
				ControllerCommand command = controller.Command;
				if (controller.Health == 0)
				{
					Die();
					return;
				}

				if (controller.ControlledCreature != null)
				{
					Ride();
				}
				else
				{
					controller.Movement();
					// The slingshot sets walk on each step of its pull, so a set walk lasts one step.
					command.walk = false;
					CharacterMotor motor = controller.motor;
					motor.inputJump = command.jump && (motor.hoverMode || Time.time > landTime + controller.settings.jumpRepeatDelayTime);
					if (motor.hoverMode && command.sprint)
					{
						motor.InputMoveVelocity += Vector3.down * motor.maxHoverSpeed;
					}
				}

				EquippedItemController item = controller.inventory.EquippedItem;
				item.Interact1Held = command.itemInteract1Held;
				item.Interact2Held = command.itemInteract2Held;
				if (command.itemInteract1)
				{
					item.Interact1();
				}
				if (command.itemInteract2)
				{
					item.Interact2();
				}
				if (command.drop)
				{
					item.Drop();
				}
			}

			/// <summary>
			/// The creature is steered in world terms: in first person the look turns the rider on
			/// the saddle and the input follows the rider's facing. The creature turns toward where
			/// it is asked to move.
			/// </summary>
			void Ride()
			{
				ControllerCommand command = controller.Command;
				ControllerCommand creatureCommand = controller.ControlledCreature.Command;
				if (command.interact)
				{
					creatureCommand.moveInput = Vector3.zero;
					controller.DismountCreature();
					return;
				}
				if (command.FPSMode)
				{
					controller.transform.localRotation = command.rotation;
				}
				creatureCommand.moveInput = command.FPSMode ? Vector3.ProjectOnPlane(controller.transform.TransformDirection(command.moveInput), Vector3.up) : command.moveInput;
				if (creatureCommand.moveInput.sqrMagnitude > 0.01f)
				{
					creatureCommand.rotation = Quaternion.LookRotation(creatureCommand.moveInput);
				}
				creatureCommand.FPSMode = false;
				creatureCommand.sprint = command.sprint;
				creatureCommand.jump = command.jump;
				creatureCommand.lookPos = command.lookPos;
			}

			public virtual void Airbourne()
			{
				controller.animator.SetBool(PlayerController.onGroundBool, false);
			}

			/// <summary>
			/// Falls faster than 12 units per second hurt: 31 gives 50 damage and 50 gives 100.
			/// </summary>
			public virtual void Land(float verticalSpeed)
			{
				landTime = Time.time;
				controller.animator.SetBool(PlayerController.onGroundBool, true);
				LandedEffect();
				if (verticalSpeed < -12f)
				{
					controller.TakeDamage(null, -(verticalSpeed + 12f) / 38f * 100f, true);
				}
			}

			protected void LandedEffect()
			{
				App.ParticleSpawner.SpawnParticle(ParticleSpawner.ParticleType.SmallDust, controller.transform.position, Vector3.up);
			}

			public virtual void Flinch()
			{
				controller.SetActiveState(ControllerState.Hit);
			}

			protected virtual void Die()
			{
				controller.SetActiveState(ControllerState.Dying);
			}

			/// <summary>
			/// Opens or closes the inventory with the plain crafting panel, needing no station.
			/// </summary>
			public virtual void ToggleInventory()
			{
				App.UI.Crafting.ActiveMode = ItemRecipeDefinition.RequiredCraftingStructure.None;
				App.UI.Inventory.ToggleInventory(PlayerInventory.InventorySecondary.Crafting);
			}

			public virtual void AnimationInteractionEvent()
			{
			}

			public virtual void AnimationSoundEvent()
			{
			}
		}
	}
}
