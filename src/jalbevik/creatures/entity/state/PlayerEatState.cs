/*
 * Plays the eat clip on arms layer 1. When its animation event fires, it records an itemUsed event
 * for the owner and runs the equipped item's second interaction for every copy. A chewing sound is
 * tied to the sound event. The state returns to Default after the clip has played and the layer
 * transitions away, and finishes the item logic on exit.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerEatState : PlayerController.PlayerState
	{
		public static int eatState = Animator.StringToHash("Arms.Eat");
		bool animationPlayed = false;

		public PlayerEatState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(eatState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			string itemName = controller.inventory.EquippedItem.currentItem.itemName;
			if (controller.IsOwner)
			{
			  // Incremented before tracking, so the first use reports an actionCount of 1.
			  controller.playerAnalytics.itemUsedCount++;
				Analytics.Track("itemUsed", new Dictionary<string, object>()
				{
					{"itemName", itemName}
					, {"gameTime",  Mathf.RoundToInt(Time.time - App.GameStartedTime)}
					, {"actionCount",  controller.playerAnalytics.itemUsedCount}
					, {"itemType", controller.inventory.EquippedItem.currentItem.logicType.ToString()}
					, {"gameMode", App.GameplayTypeInt}
					, {"steamID", Analytics.steamID}
					, {"worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z}
				});
			}
			// Outside the owner check, so the item's effect runs on every copy of the player.
			controller.inventory.EquippedItem.ItemLogic.Interact2Action();
		}

		public override void AnimationSoundEvent()
		{
				// A fire-and-forget 3D sound placed at the player's transform.
				MasterAudio.PlaySound3DAtTransformAndForget("MessyChew", controller.transform);
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once the clip is reached, so the cross-fade in is not mistaken for the end.
			animationPlayed |= eatState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != eatState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
