/*
 * A rock that strikes with either button, because button 1 is routed to the inherited swing.
 */
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
	public class RockItemLogic : StrikeItemLogic
	{
		public RockItemLogic (EquippedItemController controller) : base(controller)
		{
			InstructionalTextInteract1 = "Strike";
			InstructionalTextInteract2 = "Strike";
		}
		
		public override void Interact1 ()
		{
			base.Interact2();
		}
	}
}
