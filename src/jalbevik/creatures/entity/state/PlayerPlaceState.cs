/*
 * Plays the place clip on arms layer 1 and returns to Default after it has played and the layer
 * transitions away; the equipped item's logic is finished on exit. The animation event only
 * records an itemPlaced analytics event for the owner and calls no item interaction.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;

namespace jalbevik.creatures.entity.state
{
	public class PlayerPlaceState : PlayerController.PlayerState
	{
		public static int placeState = Animator.StringToHash("Arms.Place");
		bool animationPlayed = false;

		public PlayerPlaceState(PlayerController controller) : base(controller)
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			animationPlayed = false;
			controller.animator.CrossFade(placeState, 0.1f, 1);
		}

		public override void OnExit()
		{
			base.OnExit();
			controller.inventory.EquippedItem.ItemLogic.Finish();
		}

		public override void AnimationInteractionEvent()
		{
			// Read for every copy but used only in the owner's event.
			string itemName = controller.inventory.EquippedItem.currentItem.itemName;
			if (controller.IsOwner)
			{
				// Incremented first, so the first placement reports an actionCount of 1.
				controller.playerAnalytics.itemPlacedCount++;
				Analytics.Track("itemPlaced", new Dictionary<string, object>()
				{
					{"itemName", itemName}
					, {"gameTime",  Mathf.RoundToInt(Time.time - App.GameStartedTime)}
					, {"actionCount",  controller.playerAnalytics.itemPlacedCount}
					, {"itemType", controller.inventory.EquippedItem.currentItem.logicType.ToString()}
					, {"worldPosition", controller.transform.position.x + ":" + controller.transform.position.y + ":" + controller.transform.position.z}
					, {"gameMode", App.GameplayTypeInt}
					, {"steamID", Analytics.steamID}
				});
			}
		}

		public override void OwnerUpdate()
		{
			base.OwnerUpdate();
			var stateInfo = controller.animator.GetCurrentAnimatorStateInfo(1);
			animationPlayed |= placeState == stateInfo.fullPathHash;

			if (CheckIfAnimationFinished())
			{
				controller.SetActiveState(PlayerController.ControllerState.Default);
			}
		}
		
		bool CheckIfAnimationFinished()
		{
			// Finished means the clip was reached and layer 1 is now blending to a different
			// state.
			if (animationPlayed && controller.animator.GetNextAnimatorStateInfo(1).fullPathHash != placeState && controller.animator.IsInTransition(1))
				return true;

			return false;
		}
	}
}
