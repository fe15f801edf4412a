/*
 * Egg thrown at power 15 or dropped, using the entity factory's creature-item spawner as its
 * prefab.
 */
using jalbevik.creatures.entity;

namespace jalbevik.creatures.items
{
    public class EggItemLogic : ThrowableItemLogic
    {
        public EggItemLogic(EquippedItemController controller) : base(controller)
        {
            throwPower = 15f;
            itemPrefab = App.EntityFactory.SpawnCreatureItemEntity;
            InstructionalTextInteract1 = "Throw egg";
            InstructionalTextInteract2 = "Drop egg";
        }
    }
}
