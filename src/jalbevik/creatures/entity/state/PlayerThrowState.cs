/*
 * Plays the throw clip on arms layer 1. When its animation event fires, it records an itemThrown
 * event for the owner and runs the equipped item's first interaction for every copy, with a woosh
 * on the sound event. It returns to Default after the clip has played and the layer transitions
 * away, and finishes the item logic on exit.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerThrowState : PlayerController.PlayerState
	{
		public static int throwState = Animator.StringToHash("Arms.Throw");
		bool animationPlayed = false;

		public PlayerThrowState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(throwState, 0.1f, 1);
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
				controller.playerAnalytics.itemThrowCount++;
				Analytics.Track("itemThrown", new Dictionary<string, object>()
				{
					{"itemName", itemName}
					, {"gameTime",  Mathf.RoundToInt(Time.time - App.GameStartedTime)}
					, {"actionCount",  controller.playerAnalytics.itemThrowCount}
					, {"itemType", controller.inventory.EquippedItem.currentItem.logicType.ToString()}
					, {"gameMode", App.GameplayTypeInt}
					, {"steamID", Analytics.steamID}
					, {"worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z}
				});
			}

			controller.inventory.EquippedItem.ItemLogic.Interact1Action();
		}

		public override void AnimationSoundEvent()
		{
			MasterAudio.PlaySound3DAtTransformAndForget("Woosh", controller.transform);
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			// Latches once the clip is reached, so the entry cross-fade is not taken for the end.
			animationPlayed |= throwState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != throwState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
