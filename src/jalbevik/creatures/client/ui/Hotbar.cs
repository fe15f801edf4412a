/*
 * Mirrors the inventory's hotbar range as a row of slots that share the inventory's own item
 * objects, enlarges the selected one and briefly shows its name. Selection changes arrive through
 * the inventory's event. Each one swaps the highlight, makes the name fully visible and restarts a
 * fade that waits one second, then runs about two.
 */
using System.Collections.Generic;
using jalbevik.creatures.items;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class Hotbar : InventoryGrid
	{
		public Transform hotbarTransform;
		
		// item name
		public Text hotbarText;
		public CanvasGroup HotbarTextCanvasGroup;
		
		private System.Collections.IEnumerator animationRoutine;
		
		private int selectedHotbarIndex = Inventory.SlotHotbarStartIndex;
		private int highlightedHotbarIndex = Inventory.SlotHotbarStartIndex;
		
		protected void Awake()
		{
			base.Awake();
			
			HotbarTextCanvasGroup = hotbarText.GetComponent<CanvasGroup>();

			// Slot keys are the inventory's hotbar indices, so Attach and selection events address
			// slots by inventory slot number.
			for (var i = Inventory.SlotHotbarStartIndex; i <= Inventory.SlotHotbarEndIndex; i++)
			{
				AddInventorySlot(hotbarTransform, i).Unhighlight();
			}
		}

		public override void Attach(Inventory inventory)
		{
			base.Attach(inventory);

			inventory.OnHotbarSelectionChanged += SetActiveHotbarIndex;

			for (var i = Inventory.SlotHotbarStartIndex; i <= Inventory.SlotHotbarEndIndex; i++)
			{
				var item = inventory.inventoryItems[i];
				AssignInventoryItemToSlot(i, item);
			}
		}

		public override void OnShow()
		{
			StartCoroutine(DisableGridLayout() );
		}
		
		/// <summary>
		/// Waits until the grid layout has placed the slots, then freezes it, so Highlight can
		/// resize a slot and move it to last sibling without the others shifting.
		/// </summary>
		private System.Collections.IEnumerator DisableGridLayout()
		{
			yield return new WaitForEndOfFrame();
			
			hotbarTransform.GetComponent<GridLayoutGroup>().enabled = false;
			SetActiveHotbarIndex(selectedHotbarIndex);
		}
		
		private void SetActiveHotbarIndex(int hotbarIndex)
		{
			// The index is stored even while hidden, so the highlight appears when OnShow calls
			// back here.
			if (this.Visible)
			{
				GetInventorySlot(highlightedHotbarIndex).Unhighlight();
				GetInventorySlot(hotbarIndex).Highlight();
				highlightedHotbarIndex = hotbarIndex;
			}
			
			selectedHotbarIndex = hotbarIndex;
			
			SetHotbarText(GetInventorySlot(hotbarIndex).Item.ItemDefinition().itemName);
			DismissHotbarText(1.0f);
		}

		public void SetHotbarText(string text)
		{
			hotbarText.text = text;

			// reset color
			var c = hotbarText.color;
			c.a = 1.0f;
			HotbarTextCanvasGroup.alpha = 1.0f;
			hotbarText.color = c;
		}

		public void DismissHotbarText(float delay = 2.0f)
		{
			if (animationRoutine != null)
			{
				StopCoroutine(animationRoutine);
			}

			animationRoutine = FadeOutText(delay);

			// Unity cannot start a coroutine on an inactive object, so then the routine is only
			// kept, to be stopped by the next call.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(animationRoutine);
			}
		}

		private System.Collections.IEnumerator FadeOutText(float delay)
		{
			var c = hotbarText.color;

			yield return new WaitForSeconds(delay);

			const float length = 2.0f;
			float t = 0;
			
			while (t < length)
			{
				HotbarTextCanvasGroup.alpha = Mathf.Lerp(HotbarTextCanvasGroup.alpha, 0, (t / length) );
				
				t += Time.deltaTime;

				yield return null;
			}

			c.a = 0.0f;
			HotbarTextCanvasGroup.alpha = 0.0f;
		}
	}
}
