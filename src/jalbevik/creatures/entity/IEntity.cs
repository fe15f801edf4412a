/*
 * Shared contracts for world objects. Entities take damage, write themselves to a BinaryWriter and
 * expose type, ratings, velocity, health, name and their networked object. Other contracts cover
 * objects that react to collisions, interactable objects and the controllers that collect them and
 * pick up items, and objects entering and leaving edit orbs.
 */
namespace jalbevik.creatures.entity
{
    using BeardedManStudios.Network;
    using System.IO;
    using UnityEngine;

    public enum EntityType
    {
        /// <summary>
        /// Unknown is -1, so Player is 0, Creature 1 and so on up to Weapon 11; inserting a
        /// member renumbers every member after it.
        /// </summary>
        Unknown = -1,
        Player,
        Creature,
        Item,
        Food,
        Ball,
        Bomb,
        Chest,
        EditField,
        Egg,
        Structure,
        Breakable,
        Weapon
    }

    public interface IEntity
    {
        void TakeDamage(IEntity aggressor, float damage, bool fall = false);
        void WriteData(BinaryWriter writer);
        string EmpathicHash { get; }
        string BroadEmpathicHash { get; }

        EntityType EntityType { get; }

        /// <summary>
        /// Lowercase names match the transform and gameObject properties every Unity component
        /// already has, so a MonoBehaviour satisfies these members without writing them.
        /// </summary>
        Transform transform { get; }
        GameObject gameObject { get; }

        int AttackRating { get; }
        float CuriosityRating { get; }

        Vector3 Velocity { get; }
        float Health { get; }
        NetworkedMonoBehavior NetworkedObject { get; }
        string Name { get; }
    }

    public interface ICollisionAction
    {
        void OnCollisionEnter(Collision collision);
        void OnCharacterControllerCollision(ControllerColliderHit hit);
    }

    /// <summary>
    /// Objects that can be interacted with
    /// </summary>
    public interface IInteraction
    {
        void Interact(IInteractionController sender);
        bool ValidInteraction();
        Transform transform { get; }
        bool AutoInteraction { get; }
        string InteractionText { get; }
    }

    /// <summary>
    /// Objects that can interact
    /// </summary>
    public interface IInteractionController
    {
        void AddInteraction(IInteraction interaction);
        void RemoveInteraction(IInteraction interaction);
        bool PickUpItem(int itemId, float durability);
        NetworkedMonoBehavior NetworkedObject { get; }
    }

    public interface IOrbEntity
    {
        void EnteredEditOrb(EditOrbTrigger orb);
        void ExitedEditOrb();
        Transform transform { get; }
        EntityType EntityType { get; }
        GameObject gameObject { get; }
    }
}
