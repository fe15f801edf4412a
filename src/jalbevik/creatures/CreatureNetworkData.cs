/*
 * Packs a creature design into bytes and reads it back. The layout is one byte holding the size
 * enum, followed by the block tree as LifeBlockModel writes and reads it, and Deserialize always
 * expects that layout.
 */
using Creature = jalbevik.creatures.lifeblock.Creature;
using System.IO;
using UnityEngine;

namespace jalbevik.creatures {
    public class CreatureNetworkData {

        public Creature.LifeBlockSize scale;
        public lifeblock.LifeBlockModel root;

        public CreatureNetworkData() {}

        public CreatureNetworkData(Creature.LifeBlockSize scale, lifeblock.LifeBlockModel root) {
            this.scale = scale;
            this.root = root;
        }

        private static void WriteData(CreatureNetworkData toWrite, BinaryWriter writer) {
            // The cast keeps only one byte, so the size enum's values must lie from 0 to 255 to
            // read back unchanged.
            writer.Write((byte)toWrite.scale);
            lifeblock.LifeBlockModel.WriteData(toWrite.root, writer);
        }

        private static CreatureNetworkData ReadData(BinaryReader reader) {
            var scale = (Creature.LifeBlockSize)reader.ReadByte();
            var root = lifeblock.LifeBlockModel.ReadData(reader, null);
            return new CreatureNetworkData(scale, root);
        }

        public static byte[] Serialize(CreatureNetworkData toSerialize, TextAsset modelData = null) 
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // When an asset is given, its bytes are copied in place of the tree, so Deserialize
            // can read the result only if those bytes follow the LifeBlockModel.WriteData layout.
            if (modelData != null)
            {
                writer.Write((byte)toSerialize.scale);
                writer.Write(modelData.bytes);
            } else
            {
                WriteData(toSerialize, writer);
            }
            return stream.ToArray();
        }

        public static CreatureNetworkData Deserialize(byte[] toDeserialize) {
            var stream = new MemoryStream(toDeserialize);
            var reader = new BinaryReader(stream);
            return ReadData(reader);
        }
    }
}
