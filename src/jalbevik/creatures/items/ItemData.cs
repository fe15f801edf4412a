/*
 * Item categories: bit flags for inventory filtering and a plain enum naming the logic an item
 * uses.
 */
namespace jalbevik.creatures.items
{
    using System;

    /// <summary>
    /// Each member is its own bit, so filters combine with bitwise OR; for example Food | Tool is
    /// 16 + 64 = 80.
    /// </summary>
    [Flags]
    public enum InventoryFilterType
    {
        Lifeblock = 1 << 0,
        Item = 1 << 1,
        Structure = 1 << 2,
        Misc = 1 << 3,
        Food = 1 << 4,
        StructureItem = 1 << 5,
        Tool = 1 << 6,
        Weapon = 1 << 7,
        Resource = 1 << 8,
        NotShown = 1 << 9,
        CreatureWearable = 1 << 10,
    }

    public enum ItemLogicType
    {
        None,
        LifeBlock, // lifeblock,
        Food, // food
        Bomb, // combat
        Ball, // creature catching device
        Leash, // leash
        Egg, // egg
        CreatureAttachable, // entity (block/structure, runestone)
        EntityPlacement,
        Axe, // axe
        StructureAttachable, // structure item
        Torch, // torch
        Lantern,
        SlingShot,
        BlowPipe,
        Bucket,
        BucketFull,
        Rock,
        Whistle,
    }
}
