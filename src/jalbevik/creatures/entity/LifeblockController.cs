/*
 * Binary helpers write and read positions and rotations, and a lifeblock controller turns one
 * block of a structure into a damageable networked entity. AttachToCreature must run before Health
 * or TakeDamage is used, because it sets up the attribute system and the network object. Damage
 * counts only on the owning peer. When health hits zero, removal is sent over GlobalRPC. WriteData
 * saves chest blocks through the same BinaryWriter as the helpers.
 */
using System;
using BeardedManStudios.Network;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using jalbevik.creatures.client;
using jalbevik.creatures.lifeblock;

public static class Serialization
{
    /// <summary>
    /// Writes three 4-byte floats in x, y, z order, 12 bytes in all, and ReadVector3 must read them
    /// back in that same order.
    /// </summary>
    public static void WriteVector3(Vector3 vector, System.IO.BinaryWriter writer)
    {
        writer.Write(vector.x);
        writer.Write(vector.y);
        writer.Write(vector.z);
    }

    public static Vector3 ReadVector3(System.IO.BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Writes the raw x, y, z, w components as four floats (16 bytes) with no normalising, so
    /// ReadQuaternion rebuilds exactly the stored values.
    /// </summary>
    public static void WriteQuaternion(Quaternion quat, System.IO.BinaryWriter writer)
    {
        writer.Write(quat.x);
        writer.Write(quat.y);
        writer.Write(quat.z);
        writer.Write(quat.w);
    }

    public static Quaternion ReadQuaternion(System.IO.BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        float w = reader.ReadSingle();

        return new Quaternion(x, y, z, w);
    }

    /// <summary>
    /// Writes the world position and then the world rotation, 28 bytes per transform, and
    /// ReadTransform reads them in the same order, so the two must change together.
    /// </summary>
    public static void WriteTransform(Transform t, System.IO.BinaryWriter writer)
    {
        WriteVector3(t.position, writer);
        WriteQuaternion(t.rotation, writer);
    }

    public static void ReadTransform(System.IO.BinaryReader reader, out Vector3 position, out Quaternion rotation)
    {
        position = ReadVector3(reader);
        rotation = ReadQuaternion(reader);
    }
}

namespace jalbevik.creatures.entity
{
    public class LifeblockController : MonoBehaviour, IEntity
    {
        /// <summary>
        /// Cached in Awake from GetComponent, while the explicit IEntity transform property returns
        /// base.transform instead.
        /// </summary>
        [NonSerialized]
        public Transform transform;
        [NonSerialized]
        public AttributeSystem attributeSystem;
        [NonSerialized]
        public Creature creature;
        [NonSerialized]
        public LifeBlock lifeblock;

        /// <summary>
        /// Taken from the owning creature's entity in AttachToCreature and null until then, which
        /// makes TakeDamage do nothing before attachment.
        /// </summary>
        NetworkedMonoBehavior networkedObject = null;

        protected void Awake()
        {
            this.transform = this.GetComponent<Transform>();
        }

        public void AttachToCreature(Creature creature, LifeBlock lifeblock)
        {
            this.creature = creature;
            this.lifeblock = lifeblock;
            this.networkedObject = creature.controller.Entity.NetworkedObject;

            attributeSystem = gameObject.GetComponent<AttributeSystem>();
            if (attributeSystem == null)
            {
                Debug.Log("Adding Attribute System to: " + gameObject.name);
                attributeSystem = gameObject.AddComponent<AttributeSystem>();
            }
            // Initialize comes first, and the system is registered only after max health (from the
            // block's HitPoints), the reset and health recharge are all set.
            attributeSystem.Initialize();
            attributeSystem.SetMaxValue(AttributeSystem.AttributeType.Health, lifeblock.Model.Data.HitPoints);
            attributeSystem.SetDiminish(AttributeSystem.AttributeType.Energy, false);
            attributeSystem.Reset(AttributeSystem.AttributeType.Health);
            attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, true);
            attributeSystem.RegisterSystem();

            // Only chest blocks are listed on the controller, and the cast takes the creature's
            // controller to be a ChunkController in that case.
            if (this.lifeblock.helper is ChestInteraction)
                ((ChunkController)this.creature.controller).LifeblockControllers.Add(this);
        }

        public float Health
        {
            get { return attributeSystem.GetValue(AttributeSystem.AttributeType.Health); }
        }

        public void TakeDamage(IEntity aggressor, float damage, bool fall = false)
        {
            // Only the owning peer applies damage, so health and removal are decided in one place
            // and other peers ignore the call.
            if (NetworkedObject != null && NetworkedObject.IsOwner)
            {
                attributeSystem.Decrease(AttributeSystem.AttributeType.Health, damage);
                this.creature.TutorialHelperHasBrokenLifeblocks = true;
                // The last argument is the remaining health as a fraction, e.g. 30 left of a 120
                // maximum gives 0.25.
                this.lifeblock.TakeDamage(aggressor, damage, fall, this.Health / this.attributeSystem.GetMaxValue(AttributeSystem.AttributeType.Health));

                // At exactly zero, recharge is switched off so the block can't regrow while its
                // removal is broadcast, and a treeIndex of -1 picks the removal RPC for blocks
                // outside a tree.
                if (Health == 0f)
                {
                    App.Onboarding.TreeDone();
                    attributeSystem.SetRecharge(AttributeSystem.AttributeType.Health, false);
                    if (this.creature.treeIndex != -1)
                    {
                        App.GlobalRPC.CreatureRemoveTreeLifeBlock(this.networkedObject.NetworkedId,
                            this.lifeblock.Model.index, this.creature.treeIndex);
                    }
                    else
                    {
                        App.GlobalRPC.CreatureRemoveLifeBlock(this.networkedObject.NetworkedId,
                            this.lifeblock.Model.index);
                    }
                }
            }
        }

        #region IEntity

        Transform IEntity.transform{get{return base.transform;}}
		GameObject IEntity.gameObject{get{return base.gameObject;}}

        public string EmpathicHash { get { return "StructureLifeblock";} }

        public string BroadEmpathicHash { get { return "StructureLifeblock";} }

        public EntityType EntityType { get { return EntityType.Structure; } }

        public int AttackRating { get { return 0; } }

        public float CuriosityRating { get { return 1.0f; } }

        public Vector3 Velocity { get { return Vector3.zero; } }

        public BeardedManStudios.Network.NetworkedMonoBehavior NetworkedObject { get { return this.networkedObject; } }
        
        public string Name{get{return this.gameObject.name;}}
        #endregion

        public void WriteData(System.IO.BinaryWriter writer)
        {
            // An exact type match, unlike the is test in AttachToCreature, so subclasses are not
            // saved here. Other blocks write nothing, and chest blocks write their index before
            // the helper's data.
            if (this.lifeblock.helper.GetType() == typeof(ChestInteraction))
            {
                writer.Write(this.lifeblock.Model.index);
                this.lifeblock.helper.SaveData(writer);
            }
        }
    }
}
