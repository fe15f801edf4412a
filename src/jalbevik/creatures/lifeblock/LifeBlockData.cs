/*
 * Reads one body part's definition from a JSON record into an object that exposes it only through
 * getters. ParseRecord is the only code that sets the fields. It reads names and ids, movement
 * values, placement multipliers, part flags, combat stats, diet, traits and spawn odds. It then
 * parses the nested limb and structure records and splits each creature sound list on semicolons.
 * Last it fills the footstep and landing sounds, using a default name when a value is empty.
 * Nothing in this class changes the values afterwards.
 */
using WyrmTale;
using jalbevik.creatures.entity;

namespace jalbevik.creatures.lifeblock
{
    /// <summary>
    /// One instance describes one part type. The sound-list getters hand out the stored arrays
    /// themselves, so changing an element changes it for every reader of this instance.
    /// </summary>
    public class LifeBlockData
    {
        private string source;
        private string name;

        /// <summary>
        /// ParseRecord assigns all three ids from the record, so the initial value of 1 only lasts
        /// until then.
        /// </summary>
        private int kingdomHash = 1;
        private int blockId;
        private int hashId = 1;

        /// <summary>
        /// As with the other initializers here, these values of 1 are replaced when ParseRecord
        /// reads the record.
        /// </summary>
        private float placementForwardMultiplier = 1;
        private float placementStructureWidthMultiplier = 1;
        private float voxelMultiplier = 1;

        /// <summary>
        /// Part-type flags read straight from the record. They are independent of each other, so
        /// nothing stops a part being marked both wing and foot.
        /// </summary>
        private bool allowAttachment;
        private bool useParentUp;
        private bool reorientToParent;
        private bool isVoxelable;
        private bool isWing;
        private bool isFoot;
        private bool isFootSticky;
        private bool canSee;
        private bool isMouth;

        private float mass;
        private float rigidity;

        /// <summary>
        /// These are read like the flags above. The limb and structure sub-records are parsed
        /// whatever their value.
        /// </summary>
        private bool isLimb;
        private bool isStructure;

        /// <summary>
        /// Movement values are stored as read, with no range check or unit conversion.
        /// </summary>
        private float movementSlopeLimit;
        private float airSpeed;
        private float groundSpeed;
        private float jumpHeight;

        /// <summary>
        /// Item and combat values, stored as the integers ToInt returns.
        /// </summary>
        private int itemId;
        private int hitPoints;
        private int endurancePoints;
        private int energyCost;
        private int attackPoints;
        private int defensePoints;

        /// <summary>
        /// The "none" initializer is overwritten by whatever the record holds under dietType.
        /// </summary>
        private string dietType = "none";

        private float solitareOrHerdTrait;
        private float skittishAggressiveTrait;

        /// <summary>
        /// Spawn settings. chanceToSpawn is a float taken as is, and maxToSpawn's initial 1 is
        /// overwritten on parse.
        /// </summary>
        private float chanceToSpawn;
        private int maxToSpawn = 1;

        /// <summary>
        /// Each creature sound is a list of alternative names. The record holds them in one string
        /// separated by ';', so "a;b" gives two entries and a value with no ';' gives one.
        /// </summary>
        private string[] idleSound;
        private string[] sadIdleSound;
        private string[] angryIdleSound;
        private string[] scaredIdleSound;
        private string[] happyIdleSound;
        private string[] signalAttackSound;
        private string[] signalDangerSound;
        private string[] painGruntSound;
        private string[] affectionGroanSound;
        private string[] hostilitySound;
        private string[] sleepingSound;
        private string[] eatingSound;
        private string[] sniffingSound;
        private string[] whineSound;
        private string[] breathSound;

        /// <summary>
        /// Footstep sounds, one name per surface. ParseRecord replaces an empty value with a
        /// default such as "FootstepGrass".
        /// </summary>
        private string footstepGrassSound;
        private string footstepDirtSound;
        private string footstepSandSound;
        private string footstepStoneSound;
        private string footstepLeavesSound;
        private string footstepLifeblockSound;
        private string footstepWaterSound;

        /// <summary>
        /// Light landing sounds per surface, with the same empty-value fallback as footsteps.
        /// </summary>
        private string lightLandingGrassSound;
        private string lightLandingDirtSound;
        private string lightLandingSandSound;
        private string lightLandingStoneSound;
        private string lightLandingLeavesSound;
        private string lightLandingLifeblockSound;
        private string lightLandingWaterSound;

        /// <summary>
        /// Heavy landing sounds per surface, again with the same fallback.
        /// </summary>
        private string heavyLandingGrassSound;
        private string heavyLandingDirtSound;
        private string heavyLandingSandSound;
        private string heavyLandingStoneSound;
        private string heavyLandingLeavesSound;
        private string heavyLandingLifeblockSound;
        private string heavyLandingWaterSound;

        /// <summary>
        /// Filled from the nested "limb" and "structure" records for every part, even parts not
        /// flagged as limb or structure.
        /// </summary>
        private LimbData limbData;
        private StructureData structureData;

        /// <summary>
        /// Every property below only returns its field, so the values can change only by parsing a
        /// new record.
        /// </summary>
        public string Source { get { return source; } }
        public string Name { get { return name; } }

        public int KingdomHash { get { return kingdomHash; } }
        public int BlockId { get { return blockId; } }
        public int HashId { get { return hashId; } }

        public float PlacementForwardMultiplier { get { return placementForwardMultiplier; } }
        public float PlacementStructureWidthMultiplier { get { return placementStructureWidthMultiplier; } }
        public float VoxelMultiplier { get { return voxelMultiplier; } }

        public bool AllowAttachment { get { return allowAttachment; } }
        public bool UseParentUp { get { return useParentUp; } }
        public bool ReorientToParent { get { return reorientToParent; } }
        public bool IsVoxelable { get { return isVoxelable; } }
        public bool IsStructure { get { return isStructure; } }
        public bool IsWing { get { return isWing; } }
        public bool IsFoot { get { return isFoot; } }
        public bool IsFootSticky { get { return isFootSticky; } }
        public bool CanSee { get { return canSee; } }
        public bool IsMouth { get { return isMouth; } }
        public bool IsLimb { get { return isLimb; } }

        /// <summary>
        /// Mass and rigidity are kept as raw floats. Nothing in this class combines them with other
        /// values.
        /// </summary>
        public float Mass { get { return mass; } }
        public float Rigidity { get { return rigidity; } }

        public float MovementSlopeLimit { get { return movementSlopeLimit; } }
        public float AirSpeed { get { return airSpeed; } }
        public float GroundSpeed { get { return groundSpeed; } }
        public float JumpHeight { get { return jumpHeight; } }

        public int ItemId { get { return itemId; } }
        public int HitPoints { get { return hitPoints; } }
        public int EndurancePoints { get { return endurancePoints; } }
        public int EnergyCost { get { return energyCost; } }
        public int AttackPoints { get { return attackPoints; } }
        public int DefensePoints { get { return defensePoints; } }

        /// <summary>
        /// Diet type for lifeblocks
        /// </summary>
        public string DietType { get { return dietType; } }

        /// <summary>
        /// Solitary or herd trait 0 solitary -> 1 herd
        /// </summary>
        public float SolitareOrHerdTrait { get { return solitareOrHerdTrait; } }

        /// <summary>
        /// Skittishness to agression trait 0 skittish -> 1 aggressive
        /// </summary>
        public float SkittishAggressiveTrait { get { return skittishAggressiveTrait; } }

        public float ChanceToSpawn { get { return chanceToSpawn; } }
        public int MaxToSpawn { get { return maxToSpawn; } }

        public string[] IdleSound { get { return idleSound; } }
        public string[] SadIdleSound { get { return sadIdleSound; } }
        public string[] AngryIdleSound { get { return angryIdleSound; } }
        public string[] ScaredIdleSound { get { return scaredIdleSound; } }
        public string[] HappyIdleSound { get { return happyIdleSound; } }

        public string[] SignalAttackSound { get { return signalAttackSound; } }
        public string[] SignalDangerSound { get { return signalDangerSound; } }
        public string[] PainGruntSound { get { return painGruntSound; } }
        public string[] AffectionGroanSound { get { return affectionGroanSound; } }
        public string[] HostilitySound { get { return hostilitySound; } }

        public string[] SleepingSound { get { return sleepingSound; } }
        public string[] EatingSound { get { return eatingSound; } }
        public string[] SniffingSound { get { return sniffingSound; } }
        public string[] WhineSound { get { return whineSound; } }
        public string[] BreathSound { get { return breathSound; } }

        public string FootstepGrassSound { get { return footstepGrassSound; } }
        public string FootstepDirtSound { get { return footstepDirtSound; } }
        public string FootstepSandSound { get { return footstepSandSound; } }
        public string FootstepStoneSound { get { return footstepStoneSound; } }
        public string FootstepLeavesSound { get { return footstepLeavesSound; } }
        public string FootstepLifeblockSound { get { return footstepLifeblockSound; } }
        public string FootstepWaterSound { get { return footstepWaterSound; } }

        public string LightLandingGrassSound { get { return lightLandingGrassSound; } }
        public string LightLandingDirtSound { get { return lightLandingDirtSound; } }
        public string LightLandingSandSound { get { return lightLandingSandSound; } }
        public string LightLandingStoneSound { get { return lightLandingStoneSound; } }
        public string LightLandingLeavesSound { get { return lightLandingLeavesSound; } }
        public string LightLandingLifeblockSound { get { return lightLandingLifeblockSound; } }
        public string LightLandingWaterSound { get { return lightLandingWaterSound; } }

        public string HeavyLandingGrassSound { get { return heavyLandingGrassSound; } }
        public string HeavyLandingDirtSound { get { return heavyLandingDirtSound; } }
        public string HeavyLandingSandSound { get { return heavyLandingSandSound; } }
        public string HeavyLandingStoneSound { get { return heavyLandingStoneSound; } }
        public string HeavyLandingLeavesSound { get { return heavyLandingLeavesSound; } }
        public string HeavyLandingLifeblockSound { get { return heavyLandingLifeblockSound; } }
        public string HeavyLandingWaterSound { get { return heavyLandingWaterSound; } }

        public LimbData LimbData { get { return limbData; } }
        public StructureData StructureData { get { return structureData; } }

        /// <summary>
        /// Builds a new LifeBlockData from one record by reading each field by its key. The fields
        /// can be set nowhere else, so the returned object holds the only copy of the parsed
        /// values.
        /// </summary>
        public static LifeBlockData ParseRecord(JSON j)
        {
            LifeBlockData lb = new LifeBlockData();
            lb.source = j.ToString("source");
            lb.name = j.ToString("name");
            lb.hashId = j.ToInt("hashId");
            lb.blockId = j.ToInt("blockId");
            // The kingdom value is read from the key "kingdomId", not "kingdomHash".
            lb.kingdomHash = j.ToInt("kingdomId");

            lb.movementSlopeLimit = j.ToFloat("movementSlopeLimit");
            lb.airSpeed = j.ToFloat("airSpeed");
            lb.groundSpeed = j.ToFloat("groundSpeed");
            lb.jumpHeight = j.ToFloat("jumpHeight");

            // The multipliers are copied as read, so a record value of 0 gives 0 rather than the
            // initial 1.
            lb.placementForwardMultiplier = j.ToFloat("placementForwardMultiplier");
            lb.placementStructureWidthMultiplier = j.ToFloat("placementStructureWidthMultiplier");
            lb.voxelMultiplier = j.ToFloat("voxelMultiplier");

            // Each flag is read with ToBoolean and written to its own field, so the order of these
            // reads has no effect.
            lb.allowAttachment = j.ToBoolean("allowAttachment");
            lb.useParentUp = j.ToBoolean("useParentUp");
            lb.reorientToParent = j.ToBoolean("reorientToParent");
            lb.isVoxelable = j.ToBoolean("isVoxelable");
            lb.isStructure = j.ToBoolean("isStructure");
            lb.isWing = j.ToBoolean("isWing");
            lb.isFoot = j.ToBoolean("isFoot");
            lb.isFootSticky = j.ToBoolean("isFootSticky");
            lb.canSee = j.ToBoolean("canSee");
            lb.isMouth = j.ToBoolean("isMouth");

            lb.itemId = j.ToInt("itemId");
            lb.hitPoints = j.ToInt("hitPoints");
            lb.endurancePoints = j.ToInt("endurancePoints");
            lb.energyCost = j.ToInt("energyCost");
            lb.defensePoints = j.ToInt("defensePoints");
            lb.attackPoints = j.ToInt("attackPoints");

            lb.dietType = j.ToString("dietType");

            // The traits are stored as read. The 0 to 1 range given in their summaries is not
            // enforced here.
            lb.skittishAggressiveTrait = j.ToFloat("skittishAggressiveTrait");
            lb.solitareOrHerdTrait = j.ToFloat("solitareOrHerdTrait");
            lb.chanceToSpawn = j.ToFloat("chanceToSpawn");
            lb.maxToSpawn = j.ToInt("maxToSpawn");

            lb.mass = j.ToFloat("mass");
            lb.rigidity = j.ToFloat("rigidity");

            lb.isLimb = j.ToBoolean("isLimb");

            // The nested objects under "limb" and "structure" are parsed by those types' own
            // ParseRecord methods.
            lb.limbData = LimbData.ParseRecord(j.ToJSON("limb"));
            lb.structureData = StructureData.ParseRecord(j.ToJSON("structure"));

            // Splitting an empty value gives a one-element array holding an empty string, not an
            // empty array.
            lb.idleSound = j.ToString("idleSound").Split(';');
            lb.sadIdleSound = j.ToString("sadIdleSound").Split(';');
            lb.angryIdleSound = j.ToString("angryIdleSound").Split(';');
            lb.scaredIdleSound = j.ToString("scaredIdleSound").Split(';');
            lb.happyIdleSound = j.ToString("happyIdleSound").Split(';');

            // Each of these lists is split on its own, so one list can hold more names than
            // another.
            lb.signalAttackSound = j.ToString("signalAttackSound").Split(';');
            lb.signalDangerSound = j.ToString("signalDangerSound").Split(';');
            lb.painGruntSound = j.ToString("painGruntSound").Split(';');
            lb.affectionGroanSound = j.ToString("affectionGroanSound").Split(';');
            lb.hostilitySound = j.ToString("hostilitySound").Split(';');

            lb.sleepingSound = j.ToString("sleepingSound").Split(';');
            lb.eatingSound = j.ToString("eatingSound").Split(';');
            lb.sniffingSound = j.ToString("sniffingSound").Split(';');
            lb.whineSound = j.ToString("whineSound").Split(';');
            lb.breathSound = j.ToString("breathSound").Split(';');

            // Each key is read twice, once to test for an empty string and again to keep the
            // value. Only an exact empty string brings in the default name.
            lb.footstepGrassSound = j.ToString("footstepGrassSound") != string.Empty ? j.ToString("footstepGrassSound") : "FootstepGrass";
            lb.footstepDirtSound = j.ToString("footstepDirtSound") != string.Empty ? j.ToString("footstepDirtSound") : "FootstepDirt";
            lb.footstepSandSound = j.ToString("footstepSandSound") != string.Empty ? j.ToString("footstepSandSound") : "FootstepSand";
            lb.footstepStoneSound = j.ToString("footstepStoneSound") != string.Empty ? j.ToString("footstepStoneSound") : "FootstepStone";
            lb.footstepLeavesSound = j.ToString("footstepLeavesSound") != string.Empty ? j.ToString("footstepLeavesSound") : "FootstepLeaves";
            lb.footstepLifeblockSound = j.ToString("footstepLifeblockSound") != string.Empty ? j.ToString("footstepLifeblockSound") : "FootstepLifeblock";
            lb.footstepWaterSound = j.ToString("footstepWaterSound") != string.Empty ? j.ToString("footstepWaterSound") : "FootstepWater";

            // Light landing fallbacks join the sound kind and the surface, so an empty
            // "lightLandingSandSound" becomes "LightLandingSand".
            lb.lightLandingGrassSound = j.ToString("lightLandingGrassSound") != string.Empty ? j.ToString("lightLandingGrassSound") : "LightLandingGrass";
            lb.lightLandingDirtSound = j.ToString("lightLandingDirtSound") != string.Empty ? j.ToString("lightLandingDirtSound") : "LightLandingDirt";
            lb.lightLandingSandSound = j.ToString("lightLandingSandSound") != string.Empty ? j.ToString("lightLandingSandSound") : "LightLandingSand";
            lb.lightLandingStoneSound = j.ToString("lightLandingStoneSound") != string.Empty ? j.ToString("lightLandingStoneSound") : "LightLandingStone";
            lb.lightLandingLeavesSound = j.ToString("lightLandingLeavesSound") != string.Empty ? j.ToString("lightLandingLeavesSound") : "LightLandingLeaves";
            lb.lightLandingLifeblockSound = j.ToString("lightLandingLifeblockSound") != string.Empty ? j.ToString("lightLandingLifeblockSound") : "LightLandingLifeblock";
            lb.lightLandingWaterSound = j.ToString("lightLandingWaterSound") != string.Empty ? j.ToString("lightLandingWaterSound") : "LightLandingWater";

            // Heavy landing uses the same check, so an empty "heavyLandingWaterSound" becomes
            // "HeavyLandingWater".
            lb.heavyLandingGrassSound = j.ToString("heavyLandingGrassSound") != string.Empty ? j.ToString("heavyLandingGrassSound") : "HeavyLandingGrass";
            lb.heavyLandingDirtSound = j.ToString("heavyLandingDirtSound") != string.Empty ? j.ToString("heavyLandingDirtSound") : "HeavyLandingDirt";
            lb.heavyLandingSandSound = j.ToString("heavyLandingSandSound") != string.Empty ? j.ToString("heavyLandingSandSound") : "HeavyLandingSand";
            lb.heavyLandingStoneSound = j.ToString("heavyLandingStoneSound") != string.Empty ? j.ToString("heavyLandingStoneSound") : "HeavyLandingStone";
            lb.heavyLandingLeavesSound = j.ToString("heavyLandingLeavesSound") != string.Empty ? j.ToString("heavyLandingLeavesSound") : "HeavyLandingLeaves";
            lb.heavyLandingLifeblockSound = j.ToString("heavyLandingLifeblockSound") != string.Empty ? j.ToString("heavyLandingLifeblockSound") : "HeavyLandingLifeblock";
            lb.heavyLandingWaterSound = j.ToString("heavyLandingWaterSound") != string.Empty ? j.ToString("heavyLandingWaterSound") : "HeavyLandingWater";

            return lb;
        }
    }
}
