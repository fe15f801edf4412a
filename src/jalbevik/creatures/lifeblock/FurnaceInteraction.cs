/*
 * Furnace life block that plays a 3D "Fire" sound following its transform once attached to a
 * creature. Interacting opens the inventory in crafting mode with Stove recipes. A coroutine then
 * closes the inventory when the player walks more than 3 units away.
 */
using UnityEngine;
using System.Collections;

using jalbevik.creatures.entity;
using jalbevik.creatures.client.ui;

using DarkTonic.MasterAudio;

namespace jalbevik.creatures.lifeblock
{

public class FurnaceInteraction : LifeBlockHelper, IInteraction
{
	private Creature creature;

	public override void OnCreatureAttachment(Creature creature)
	{
		this.creature = creature;

		MasterAudio.PlaySound3DFollowTransform("Fire", transform, 0.25f);
	}

	#region IInteraction
	public bool ValidInteraction()
	{
		// No interaction is possible until OnCreatureAttachment has set creature.
		return creature != null && gameObject.activeInHierarchy;
	}

	public bool AutoInteraction { get { return false; } }
	public string InteractionText { get { return "Press E to use furnace"; } }

	public void Interact(IInteractionController sender)
	{
		if (ValidInteraction())
		{
			App.UI.Crafting.ActiveMode = jalbevik.creatures.items.ItemRecipeDefinition.RequiredCraftingStructure.Stove;
			App.UI.Inventory.SecondaryText = "Furnace";
			App.UI.Inventory.ToggleInventory(PlayerInventory.InventorySecondary.Crafting);

			// Started on App.GameLoop rather than this component, so the check does not depend on
			// this object's coroutines.
			App.GameLoop.StartCoroutine(CheckFurnaceDistance(sender));

			App.Onboarding.SetFurnaceInventory();
		}
	}

	IEnumerator CheckFurnaceDistance(IInteractionController sender)
	{
		while (true)
		{
			// Stops once the player is gone, the furnace is detached or the inventory is closed. A
			// Dismiss therefore ends the loop on the next frame.
			if (ObjectUtility.IsNullOrDestroyed(sender) || creature == null || !App.UI.Inventory.Visible)
			{
				yield break;
			}

			// Checked every frame; 3 units is the furthest the player may stand from the furnace.
			if (Vector3.Distance(transform.position, sender.NetworkedObject.transform.position) > 3)
			{
				App.UI.Inventory.Dismiss(false);
			}

			yield return null;
		}
	}
	#endregion IInteraction

	Transform IInteraction.transform
	{
		get { return transform; }
	}
}

}
