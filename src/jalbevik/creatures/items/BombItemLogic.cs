/*
 * Throwable item launched at power 15 that uses the exploding item entity prefab, labelled Throw
 * and Drop on its buttons.
 */
using UnityEngine;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
	public class BombItemLogic : ThrowableItemLogic
	{
		public BombItemLogic(EquippedItemController controller)
			: base(controller)
		{
			throwPower = 15f;
			itemPrefab = App.EntityFactory.ExplodingItemEntity;
			InstructionalTextInteract1 = "Throw";
			InstructionalTextInteract2 = "Drop ";
		}
	}
}
