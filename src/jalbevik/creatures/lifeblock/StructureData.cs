/*
 * Holds a structure part's size and whether it is a floor, wall or fence, read from a record by
 * ParseRecord.
 */
using WyrmTale;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.lifeblock
{
    public class StructureData
    {
        private float width;
        private float height;
        private float depth;

        /// <summary>
        /// These flags are public fields and can be changed after parsing, while the size has only
        /// getters. Nothing stops more than one flag being true.
        /// </summary>
        public bool isFloor;
        public bool isWall;
        public bool isFence;

        public float Width { get { return width; } }
        public float Height { get { return height; } }
        public float Depth { get { return depth; } }
        public bool IsFloor { get { return isFloor; } }
        public bool IsWall { get { return isWall; } }
        public bool IsFence { get { return isFence; } }

        public static StructureData ParseRecord(JSON j)
        {
            StructureData strucData = new StructureData();
            strucData.width = j.ToFloat("width");
            strucData.height = j.ToFloat("height");
            strucData.depth = j.ToFloat("depth");
            strucData.isFloor = j.ToBoolean("isFloor");
            strucData.isWall = j.ToBoolean("isWall");
            strucData.isFence = j.ToBoolean("isFence");
            return strucData;
        }
    }
}
