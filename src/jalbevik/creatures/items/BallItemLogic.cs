/*
 * Throwable item launched at power 15, labelled Throw on the primary button and Drop on the
 * secondary.
 */
using UnityEngine;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
	public class BallItemLogic : ThrowableItemLogic
	{
		public BallItemLogic(EquippedItemController controller)
			: base(controller)
		{
			throwPower = 15f;
			InstructionalTextInteract1 = "Throw";
			InstructionalTextInteract2 = "Drop ";
		}
	}
}
