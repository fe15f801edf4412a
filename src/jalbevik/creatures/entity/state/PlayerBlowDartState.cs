/*
 * Runs the blow-dart action on arms layer 1. Entering cross-fades to the BlowDart clip. An
 * animation event fires the equipped item's first interaction and, for the owning player, an
 * itemThrown analytics event. Once the clip has played and the layer starts blending elsewhere,
 * the controller returns to Default. Leaving always tells the item's logic to finish.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace jalbevik.creatures.entity.state
{
	public class PlayerBlowDartState : PlayerController.PlayerState
	{
		public static int blowState = Animator.StringToHash("Arms.BlowDart");
		bool animationPlayed = false;

		public PlayerBlowDartState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(blowState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			// Read before the owner check, while the interaction below runs on every copy of the
			// player, not only the owner.
			string itemName = controller.inventory.EquippedItem.currentItem.itemName;
			if (controller.IsOwner)
			{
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
			// Latches true once layer 1 has actually reached the clip, so the finish test cannot
			// fire during the entry cross-fade.
			animationPlayed |= blowState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			// Finished means the clip was reached and layer 1 is now transitioning to some other
			// state.
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != blowState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
