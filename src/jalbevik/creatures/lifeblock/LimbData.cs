/*
 * Holds one limb's part ids and spring settings, read once from a record by ParseRecord and
 * exposed through getters.
 */
using WyrmTale;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.lifeblock
{
    public class LimbData
    {
        /// <summary>
        /// Unlike the other fields this one is public, so code can change it after parsing.
        /// IsArachnid returns the same value.
        /// </summary>
        public bool isArachnid;

        private int shoulderLifeBlockId;
        private int footLifeBlockId;
        private int thighLifeBlockId;
        private int calfLifeBlockId;
        private bool forceLookRotationUp;
        private float nodeLength;
        private float footLength;
        private float maxSpringDistance;
        private float springDistance;
        private float springDamping;
        private float springCompressionForce;

        public int ShoulderLifeBlockId { get { return shoulderLifeBlockId; } }
        public int FootLifeBlockId { get { return footLifeBlockId; } }
        public int ThighLifeBlockId { get { return thighLifeBlockId; } }
        public int CalfLifeBlockId { get { return calfLifeBlockId; } }
        public bool ForceLookRotationUp { get { return forceLookRotationUp; } }

        public float NodeLength { get { return nodeLength; } }
        public float FootLength { get { return footLength; } }
        public float MaxSpringDistance { get { return maxSpringDistance; } }
        public float SpringDistance { get { return springDistance; } }
        public float SpringDamping { get { return springDamping; } }
        public float SpringCompressionForce { get { return springCompressionForce; } }
        public bool IsArachnid { get { return isArachnid; } }

        /// <summary>
        /// The keys drop the LifeBlock part of the names, so "shoulderId" fills
        /// ShoulderLifeBlockId. Each value is stored as given, with no check that springDistance
        /// stays within maxSpringDistance.
        /// </summary>
        public static LimbData ParseRecord(JSON j)
        {
            LimbData limbData = new LimbData();
            limbData.shoulderLifeBlockId = j.ToInt("shoulderId");
            limbData.footLifeBlockId = j.ToInt("footId");
            limbData.thighLifeBlockId = j.ToInt("thighId");
            limbData.calfLifeBlockId = j.ToInt("calfId");
            limbData.isArachnid = j.ToBoolean("isArachnid");
            limbData.forceLookRotationUp = j.ToBoolean("forceLookRotationUp");
            limbData.nodeLength = j.ToFloat("nodeLength");
            limbData.footLength = j.ToFloat("footLength");
            limbData.maxSpringDistance = j.ToFloat("maxSpringDistance");
            limbData.springDistance = j.ToFloat("springDistance");
            limbData.springDamping = j.ToFloat("springDamping");
            limbData.springCompressionForce = j.ToFloat("springCompressionForce");
            return limbData;
        }
    }
}
