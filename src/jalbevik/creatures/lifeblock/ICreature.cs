/*
 * Contract for something that owns a Creature and its entity. It loads creature data received over
 * the network, with a flag to build it instantly, and is told when a creature has lost all its
 * blocks.
 */
namespace jalbevik.creatures.lifeblock
{
    using jalbevik.creatures.entity;
    using UnityEngine;

    public interface ICreature
    {
        Creature Creature { get; }
        bool AllowEdit { get; } // determines whether block editor can edit much.

        void LoadCreatureData(CreatureNetworkData data, bool buildInstantly);
        IEntity Entity { get; }
        Transform transform { get; }
        void AllBlocksRemoved(Creature creature);
    }
}
