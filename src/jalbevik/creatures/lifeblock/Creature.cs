/*
 * Builds and maintains a creature made of lifeblocks. BuildCreature adds blocks from a saved model
 * tree either all at once or one step every 0.1 s. Each AddLifeBlock call registers the block in
 * the block, eye, mouth and light lists, writes structure blocks into the shared static grid and
 * runs the voxel search. CreatureChanged then recomputes ground contact, bounds, stats and
 * classification and notifies listeners; network add and remove events edit the model tree and
 * feed back into that same path. Removal is two-step: RemoveLifeBlockStart queues blocks in
 * lifeblocksToRemove, and RemoveLifeBlockFinish returns them to the factory and re-enables the
 * managers once nothing is queued.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using com.jalbevik.practicalik;

using jalbevik.creatures.entity;
using jalbevik.creatures.client;
using BeardedManStudios.Network;
using BeardedManStudios.Network.Unity;
using Rand = UnityEngine.Random;

namespace jalbevik.creatures.lifeblock {

public class Creature : MonoBehaviour {
	public bool TutorialHelperHasBrokenLifeblocks = false;
	/// <summary>
	/// Static, so every Creature shares one grid. Keys are "x,y,z" strings built from positions in
	/// the first block's local space, rounded or floored and then shifted down by one on each axis.
	/// Each key maps to the structure model filling that cell. Setup creates the grid once and
	/// never clears it.
	/// </summary>
	private static Dictionary<string, LifeBlockModel> Map;

	public enum LimbAnimationState{idle, kneel, normal, happy, angry};
	public enum CreatureAnimationState{NEUTRAL, HAPPY, ANGRY, FEARFUL, SAD, EYECLOSED, MOUTHOPEN};
	[NonSerialized]
	public AttachableManager AttachManager;
	[NonSerialized]
	public LimbManager LimbManager;
	[NonSerialized]
	public SpringBed MainSpringBed;

	/// <summary>
	/// Keyed by a model index. Holds blocks taken off by RemoveLifeBlockStart until
	/// RemoveLifeBlockFinish returns them to the factory; an empty dictionary after a finish means
	/// the whole removal is complete.
	/// </summary>
	public Dictionary<int, List<LifeBlock>> lifeblocksToRemove = new Dictionary<int, List<LifeBlock>>();
	
	[NonSerialized]
	public ICreature controller;
	/// <summary>
	/// Last group found by FindVoxel; each call overwrites it.
	/// </summary>
	private List<LifeBlock> voxelBlocks;

	public enum LifeBlockSize{SMALL, MEDIUM, BIG, HUGE};
	/// <summary>
	/// The multiplier doubles with each step, from 0.25 for SMALL to 2 for HUGE; any value outside
	/// the enum falls through to 1.
	/// </summary>
	public static float SizeFactor(LifeBlockSize size) {
		switch (size) {
			case LifeBlockSize.SMALL:
				return 0.25f;
			case LifeBlockSize.MEDIUM:
				return 0.5f;
			case LifeBlockSize.BIG:
				return 1f;
			case LifeBlockSize.HUGE:
				return 2f;
		}
		return 1f;
	}
	
	public bool IsFence = false;
	public GameObject BoundsHelper;
	/// <summary>
	/// Always reports BIG and discards assigned values, so the assignment in BuildCreature has no
	/// effect and SerializeModelData always writes BIG.
	/// </summary>
	public LifeBlockSize Size {
		get { return LifeBlockSize.BIG; }
		set { }
	}
	public CreatureAnimationState animationState;
	public CreatureClassification creatureClassification;
	public List<LifeBlock> eyeBlocks;
	public List<LifeBlock> mouthBlocks;
	public List<LifeBlock> lights;
	public List<LifeBlock> blocks;
	public LifeBlock rootBlock;
	public bool stickyFootTouchesGround = false;
	public bool IsStructure = false;
	public float SlopeLimit = 70;
	
	/// <summary>
	/// Set once in Setup: true when no AttributeSystem exists on this object or its parents.
	/// </summary>
	private bool healthPerLifeblock;
	public bool HealthPerLifeblock {
		get { return healthPerLifeblock; }
	}
	/// <summary>
	/// Lowest bottom and highest top found by CalculateBoundaries, measured in the BoundsHelper
	/// frame, which is turned only about Y.
	/// </summary>
	private float highestBlock;
	private float lowestBlock;
	/// <summary>
	/// Block whose bottom is lowest. It anchors the spring bed and supplies the movement stats in
	/// CalculateCreatureAttributes.
	/// </summary>
	public LifeBlock lowBlock;
	public float MovementSpeed = 10;
	public float VisionAwareness = 1;
	
	public OnboardingHelperTutorialTrigger tutorialTrigger;
	public static LifeBlock StructurePaneInstance;
	public int treeIndex = -1;

	public enum CreatureDietType{None, Herbivore, Carnivore, Omnivore};
	public enum CollectiveSocialType{Herd, Solitary};

	public int HitPoints = 0;
	public int EndurancePoints = 0;
	public int AttackPoints = 0;
	public int DefensePoints = 0;
	public float LegSize = 0;
	public int CreatureLevel = 0;
	private CreatureDietType dietType;
	public CreatureDietType DietType {
		get {
			return dietType;
		}
	}
	public CollectiveSocialType SocialType = CollectiveSocialType.Herd;

	public Action<Creature> OnCreatureChanged;

	/// <summary>
	/// ModelData serializes on first read and caches the bytes; CreatureChanged clears dataCached
	/// so the next read reflects the current tree.
	/// </summary>
	bool dataCached = false;
	byte[] modelData;
	public byte[] ModelData {
		get {
			if(!dataCached) {
				modelData = SerializeModelData();
				dataCached = true;
			}
			return modelData;
		}
	}

	public Vector3 lookTarget;

	/// <summary>
	/// The first block added is the reference frame for every grid key. Callers check blocks.Count
	/// first, because an empty list throws here.
	/// </summary>
	public LifeBlock GetPlaneBlock() {
		return blocks[0];
	}
	
	GameObject mapPreview;

	public float radius;

	/// <summary>
	/// Packs the scale and the root model through CreatureNetworkData; children are reachable from
	/// the root model.
	/// </summary>
	public byte[] SerializeModelData() {
		var d = new CreatureNetworkData();
		d.scale = Size;
		d.root = rootBlock.Model;
		return CreatureNetworkData.Serialize(d);
	}

	/// <summary>
	/// True only while the creature is a single heart block, which is the state
	/// RemoveLifeBlockStart leaves an editable creature in once every block is gone.
	/// </summary>
	public bool HeartMode() {
		return blocks.Count == 1
			&& rootBlock.Model.Data.HashId == LifeblockFactory.HeartID;
	}

	public bool StructurePlane() {
		return blocks.Count == 1
			&& blocks[0].Model.Data.HashId == LifeblockFactory.StructurePlaneID;
	}

	public void AddCreatureToFence(Creature c) {
		Debug.Log("ADDING TO FENCE");
	}

	/// <summary>
	/// Must run before building. It creates the block lists, the shared grid if missing, and the
	/// BoundsHelper object under App.CreatureIKObjects. It also caches the controller and sibling
	/// components, which later methods use without null checks.
	/// </summary>
	public void Setup() {
		if(Map == null) {
			Map = new Dictionary<string, LifeBlockModel>();
		}

		BoundsHelper = new GameObject("BoundsHelper");
		BoundsHelper.transform.SetParent(App.CreatureIKObjects, true);
		transform.localRotation = Quaternion.identity;
		blocks = new List<LifeBlock>();
		eyeBlocks = new List<LifeBlock>();
		mouthBlocks = new List<LifeBlock>();
		lights = new List<LifeBlock>();
		controller = GetComponentInParent<ICreature>();
		AttachManager = GetComponent<AttachableManager>();
		LimbManager = GetComponent<LimbManager>();
		MainSpringBed = GetComponent<SpringBed>();
		creatureClassification = new CreatureClassification();
		healthPerLifeblock = (this.GetComponentInParent<jalbevik.creatures.entity.AttributeSystem>() == null);
	}
	
	//Island and structrure helpers
	public List<LifeBlockModel> CheckIslandToGround(ref bool isConnectedToGround, LifeBlockModel block){
		// Flood-fills the grid from the block's cell and returns every structure model reached
		// through face-adjacent occupied cells; isConnectedToGround becomes true if any of them is
		// attached to ground, so callers pass it in as false. The start key rounds and then
		// subtracts one, matching GetStructureBlockFromMap. Example: a block at local (3.2, 0.9,
		// 5) starts at key "2,0,4".
		Debug.Log("ISLAND CHECK ON "+block.lifeBlock.name);
		Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(block.lifeBlock.transform.position);
		acPos.x = Mathf.Round(acPos.x); acPos.y = Mathf.Round(acPos.y); acPos.z = Mathf.Round(acPos.z);
		acPos = acPos - Vector3.one;
		List<LifeBlockModel> closed = new List<LifeBlockModel>();
		List<string> visited = new List<string>();
		CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, (int)acPos.x, (int)acPos.y, (int)acPos.z);
		return closed;
	}
	
	/// <summary>
	/// Depth-first over the six face neighbours. visited stops cells from being expanded twice, and
	/// closed holds each model once even when it covers several cells. Recursion depth grows with
	/// the number of connected cells, and an empty start cell returns at once.
	/// </summary>
	public void CheckIslandRecursively(ref bool isConnectedToGround, ref List<LifeBlockModel> closed, ref List<string> visited, int x, int y, int z){
		string currKey = x + "," + y + "," + z;
		if (Map.ContainsKey(currKey)){
			if (!closed.Contains(Map[currKey])){
				if (Map[currKey].lifeBlock.IsAttachedToGround){
					isConnectedToGround = true;
				}
				closed.Add(Map[currKey]);
			}
			if (!visited.Contains(currKey)){
				visited.Add(currKey);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x + 1, y, z);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x - 1, y, z);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x, y + 1, z);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x, y - 1, z);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x, y, z + 1);
				CheckIslandRecursively(ref isConnectedToGround, ref closed, ref visited, x, y, z - 1);
			}
		}
	}
	
	public void DebugRenderIsland(LifeBlockModel block) {
	}
	
	public void DebugRenderMap() {
	}

	public void DebugRenderPoints(List<Vector3> points) {
	}
	
	/// <summary>
	/// Writes one key per unit cell of the block's Width x Height x Depth box. Each cell centre is
	/// offset so the box is centred on the block, rotated about Y by the unsigned angle between
	/// world forward and the block's forward, moved to the block's local position, floored and
	/// shifted by one. Existing keys are kept, so the first block to claim a cell keeps it.
	/// Example: Width 2 with no rotation and a block at local x 3 gives 2.5 and 3.5, which become
	/// keys 1 and 2.
	/// </summary>
	public void AddStructureBlockToMap(LifeBlockModel block) {
		List<Vector3> mapMask = new List<Vector3>();
		if (block.lifeBlock.transform.GetComponentInChildren<LifeBlockStructureHelper>()){
			mapMask = block.lifeBlock.transform.GetComponentInChildren<LifeBlockStructureHelper>().MapMask;
		}
	
		float angleOfRot = Vector3.Angle(Vector3.forward, block.lifeBlock.transform.forward);
		
		if (blocks.Count > 0){
			Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(block.lifeBlock.transform.position);
			Debug.Log (acPos);
			for (int x = 0; x < block.Data.StructureData.Width; ++x) {
				for (int y = 0; y < block.Data.StructureData.Height; ++y) {
					for (int z = 0; z < block.Data.StructureData.Depth; ++z) {
						float X = x - (block.Data.StructureData.Width * 0.5f) + 0.5f;
						float Y = y - (block.Data.StructureData.Height * 0.5f) + 0.5f;
						float Z = z - (block.Data.StructureData.Depth * 0.5f) + 0.5f;
						var v = Vector3.zero;
						v.x += X;
						v.y += Y;
						v.z += Z;
						v = Quaternion.AngleAxis(angleOfRot, Vector3.up) * v;
						v = v + acPos;
						v.x = Mathf.Floor(v.x);
						v.y = Mathf.Floor(v.y);
						v.z = Mathf.Floor(v.z);
						v = v - Vector3.one;
						
						string k = v.x + "," + v.y + "," + v.z;
						Debug.Log("ADD KEY " + k);
						
						if(!Map.ContainsKey (k)) {
							Map.Add(k, block);
						}
					}
				}
			}
		}
		// Runs after the box is written, so the helper's MapMask world positions end up free even
		// if the box covered them.
		foreach (var vec in mapMask) {
			RemoveReferenceGridFromMap(vec);
		}
	}
	
	/// <summary>
	/// Builds keys the same way AddStructureBlockToMap does, and deletes any that exist.
	/// </summary>
	public void RemoveStructureBlockFromMap(LifeBlockModel block) {
		if (blocks.Count > 0){
			Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(block.lifeBlock.transform.position);
			Debug.Log (acPos);
			for (int x = 0; x < block.Data.StructureData.Width; ++x) {
				for (int y = 0; y < block.Data.StructureData.Height; ++y) {
					for (int z = 0; z < block.Data.StructureData.Depth; ++z) {
						float X = x - (block.Data.StructureData.Width * 0.5f) + 0.5f;
						float Y = y - (block.Data.StructureData.Height * 0.5f) + 0.5f;
						float Z = z - (block.Data.StructureData.Depth * 0.5f) + 0.5f;
						Vector3 v = Quaternion.AngleAxis(Vector3.Angle(Vector3.forward, block.lifeBlock.transform.forward), Vector3.up) * new Vector3(X, Y, Z) + acPos;
						string k = (Mathf.Floor(v.x) - 1) + "," + (Mathf.Floor(v.y) - 1) + "," + (Mathf.Floor(v.z) - 1);
						if(Map.ContainsKey(k)) {
							Map.Remove(k);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the same round-then-minus-one key as the island search. Returns null when the creature
	/// has no blocks or the cell is empty.
	/// </summary>
	public LifeBlockModel GetStructureBlockFromMap(Vector3 pos) {
		if (blocks.Count > 0){
			Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(pos);
			acPos.x = Mathf.Round(acPos.x); acPos.y = Mathf.Round(acPos.y); acPos.z = Mathf.Round(acPos.z);
			acPos = acPos - Vector3.one;
			var k = "" + acPos.x + "," + acPos.y + "," + acPos.z;
			
			if(Map.ContainsKey(k)) {
				return Map[k];
			}else{
				return null;
			}
		}else{
			return null;
		}
	}

	/// <summary>
	/// Clears one cell by world position using the same key scheme; AddStructureBlockToMap uses it
	/// for mask points.
	/// </summary>
	public void RemoveReferenceGridFromMap(Vector3 pos) {
		if (blocks.Count > 0){
			Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(pos);
			acPos.x = Mathf.Round(acPos.x); acPos.y = Mathf.Round(acPos.y); acPos.z = Mathf.Round(acPos.z);
			acPos = acPos - Vector3.one;
			var k = "" + acPos.x + "," + acPos.y + "," + acPos.z;
			
			if(Map.ContainsKey(k)) {
				Map.Remove(k);
			}
		}
	}
	
	/// <summary>
	/// Collects the distinct models in a box one cell larger on every side than the removed block,
	/// using the same keys as AddStructureBlockToMap, then drops the block itself; these neighbours
	/// are the candidates that may have lost their link to ground. Example: Width 1 scans three
	/// columns with offsets -1, 0 and 1.
	/// </summary>
	public List<LifeBlockModel> ConsiderIslandsToRemove(LifeBlockModel block){
		List<LifeBlockModel> suspectIslands = new List<LifeBlockModel>();
		if (blocks.Count > 0){
			Vector3 acPos = GetPlaneBlock().transform.InverseTransformPoint(block.lifeBlock.transform.position);
			Debug.Log (acPos);
			for (int x = 0; x < block.Data.StructureData.Width+2; ++x) {
				for (int y = 0; y < block.Data.StructureData.Height+2; ++y) {
					for (int z = 0; z < block.Data.StructureData.Depth+2; ++z) {
						float X = x - ((block.Data.StructureData.Width+2) * 0.5f) + 0.5f;
						float Y = y - ((block.Data.StructureData.Height+2) * 0.5f) + 0.5f;
						float Z = z - ((block.Data.StructureData.Depth+2) * 0.5f) + 0.5f;
						Vector3 v = Quaternion.AngleAxis(Vector3.Angle(Vector3.forward, block.lifeBlock.transform.forward), Vector3.up) * new Vector3(X, Y, Z) + acPos;
						string k = (Mathf.Floor(v.x) - 1) + "," + (Mathf.Floor(v.y) - 1) + "," + (Mathf.Floor(v.z) - 1);
						if(Map.ContainsKey(k) && !suspectIslands.Contains(Map[k])) {
							suspectIslands.Add(Map[k]);
						}
					}
				}
			}
			suspectIslands.Remove(block);
		}
		return suspectIslands;
	}

	/// <summary>
	/// The instant path parses the whole tree, sets up necks, then defers CreatureChanged by 0.1 s
	/// through Invoke. The gradual path does the same from a coroutine after the last block.
	/// </summary>
	public void BuildCreature(CreatureNetworkData data, bool buildInstantly) {
		Size = data.scale;
		
		if(buildInstantly) {
			RecursiveParse(data.root);
			InitLookingNecks();
			Invoke("CreatureChanged", 0.1f);
		} else {
			StartCoroutine(BlockByBlock(data.root));
		}
	}
	
	/// <summary>
	/// Depth-first, parent before children. Necks are set up afterwards in one pass, hence initNeck
	/// is false.
	/// </summary>
	void RecursiveParse(LifeBlockModel model) {
		AddLifeBlock(model, false);
		
		foreach(LifeBlockModel child in model.Children) {
			if (child != null) {
				RecursiveParse(child);
			}
		}
	}

	/// <summary>
	/// Walks GetBlocksInChain one step every 0.1 s after the first MoveNext positions on the root.
	/// A limb block pulls in the following blocks in the same step while their limbNode is not 255,
	/// so each limb appears in a single step. The block that ends that run is added on the next
	/// pass.
	/// </summary>
	IEnumerator BlockByBlock(LifeBlockModel model) {
		IEnumerator<LifeBlockModel> iter = model.GetBlocksInChain().GetEnumerator();
		iter.MoveNext();
		var last = (LifeBlockModel)null;
		while(iter.Current != null && last != iter.Current) {
			AddLifeBlock(iter.Current, false);
			last = iter.Current;
			if (iter.Current.Data.IsLimb) {
				bool more;
				while ((more = iter.MoveNext()) && iter.Current.limbNode != 255){
					AddLifeBlock(iter.Current, false);
					last = iter.Current;
				}
				if (!more) {
					break;
				}
			} else {
				if (!iter.MoveNext()) {
					break;
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
		InitLookingNecks();
		CreatureChanged();
	}

	/// <summary>
	/// Finds the block whose bottom is lowest and pins the spring bed to it; along the way it
	/// estimates radius. It is skipped for empty creatures and structures, for unforced calls while
	/// the first block's renderer is off-screen, and whenever LOD is above 1.
	/// </summary>
	void CalculateBoundaries(bool force = false) {
		if (blocks.Count == 0) {
			return;
		} else if (IsStructure) {
			return;
		}
		// This culls updates if things are out of vision
		if ((!force && blocks[0] != null && blocks[0].bodyTransform != null
		              	&& !(blocks[0].bodyTransform.GetComponentInChildren<Renderer>().isVisible))
		    		|| AttachManager.LOD > 1) {
			return;
		}
		
		lowBlock = null;
		// Large sentinels so that the first counted block always wins.
		lowestBlock = 99999;
		var LowestSummedExtent = 99999f;
		highestBlock = 0;
		
		// Copying the spring centre pose and then flattening forward removes pitch and roll, so
		// lowest is measured along world up even when the body tilts. Example: forward (0, 0.6,
		// 0.8) becomes (0, 0, 1).
		BoundsHelper.transform.position = MainSpringBed.SpringCentronObject.transform.position;
		BoundsHelper.transform.rotation = MainSpringBed.SpringCentronObject.transform.rotation;
		
		Vector3 forward = BoundsHelper.transform.forward;
		forward.y = 0;
		forward.Normalize();
		BoundsHelper.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
		
		LifeBlock minX = null, maxX = null;
		// The X and Z extremes start at wide sentinels.
		var minXScore = 9999999f;
		var maxXScore = -9999999f;
		var minZScore = 9999999f;
		var maxZScore = -9999999f;
		
		for(int i = 0; i < blocks.Count; i++) {
			LifeBlock block = blocks[i];
			if (block.Attachable is Draggable) {
				var draggable = (Draggable)block.Attachable;
				if (draggable.TPoseHelper != null) {
					if (draggable.TPoseHelper.transform.position.x < minXScore) {
						minX = block;
						minXScore = draggable.TPoseHelper.transform.position.x;
					}
					if (draggable.TPoseHelper.transform.position.x > maxXScore) {
						maxX = block;
						maxXScore = draggable.TPoseHelper.transform.position.x;
					}
					if (draggable.TPoseHelper.transform.position.z < minZScore) {
						minX = block;
						minZScore = draggable.TPoseHelper.transform.position.z;
					}
					if (draggable.TPoseHelper.transform.position.z > maxZScore) {
						minX = block;
						maxZScore = draggable.TPoseHelper.transform.position.z;
					}
				}
			}
			
			// Blocks that opt out still count toward the radius above, but not toward ground
			// contact or height.
			if (!block.UseInGroundCalculations) {
				continue;
			}
			
			Vector3 pos = BoundsHelper.transform.InverseTransformPoint(block.transform.position);
			
			// A block spans PlacementForwardMultiplier above and below its centre. Example: a
			// centre at y 1.2 with a multiplier of 0.5 gives a bottom of 0.7 and a top of 1.7.
			float blockY = pos.y;
			float blockExtentsBottom = blockY - (block.Model.Data.PlacementForwardMultiplier);
			float blockExtentsTop = blockY + (block.Model.Data.PlacementForwardMultiplier);

			// Legs use the foot tip as their bottom, so the foot, not the limb centre, decides
			// ground contact.
			if(block.Attachable is LegLimb) {
				var leg = (LegLimb)block.Attachable;
				blockExtentsBottom = BoundsHelper.transform.InverseTransformPoint(leg.TipOfFoot).y;
			}

			if(lowestBlock > blockExtentsBottom) {
				lowestBlock = blockExtentsBottom;
				lowBlock = block;
			}

			if(block.Attachable.LastRaycastPoint.y < LowestSummedExtent) {
				LowestSummedExtent = block.Attachable.LastRaycastPoint.y;
			}
				
			if(highestBlock < blockExtentsTop) {
				highestBlock = blockExtentsTop;
			}
		}

		// Radius is the mean of the X and Z spans. Example: X from -1 to 3 and Z from 0 to 2 give
		// (4 + 2) / 2 = 3.
		var dist = maxXScore - minXScore;
		var dist2 = maxZScore - minZScore;
		radius = (dist + dist2) * 0.5f;
		
		// Offsets the spring bed height by the low block's last raycast hit; while Frozen the
		// height is left alone. Example: a bottom 1 below the centre (lowestBlock -1) with a
		// raycast y of 0 gives 1.
		if (!Frozen) {
			MainSpringBed.ConstraintYPosition = -lowestBlock - lowBlock.Attachable.LastRaycastPoint.y;
		}

		// oldLowBlock remembers the previous low block, so the foot notifications fire only when
		// the lowest block changes.
		if (lowBlock.Attachable is LegLimb) {
			var lowLeg = (LegLimb)lowBlock.Attachable;
			if (oldLowBlock != lowBlock) {
				if (oldLowBlock != null) {
					lowLeg.FootBecameLowest(false);
				}
				oldLowBlock = lowBlock;
				lowLeg.FootBecameLowest(true);
			}
		}
	
		// Runs on every pass that is not culled, anchoring the constraint and applying force
		// through the current low block.
		MainSpringBed.ConstraintPosition = lowBlock.transform.position;
		MainSpringBed.ApplyBlockForce(lowBlock);
	}

	LifeBlock oldLowBlock = null;

	Vector3 creatureBounds = Vector3.zero;
	
	/// <summary>
	/// Measures axis-aligned world spans of block centres, ignoring block size, stored as (x span,
	/// y span, z span). Example: blocks at x 0 and 4 give an x span of 4.
	/// </summary>
	void AproxminateCreatureBounds() {
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float minZ = float.MaxValue;
		float maxZ = float.MinValue;
		
		for(int i = 0; i < blocks.Count; i++) {
			LifeBlock block = blocks[i];
			float y = block.transform.position.y;
			if(minY>y) { 
				minY = y; 
			}
			if(maxY<y) { 
				maxY = y; 
			}


			float x = block.transform.position.x;
			if(minX>x) { 
				minX = x; 
			}
			if(maxX<x) { 
				maxX = x; 
			}
			
			float z = block.transform.position.z;
			if(minZ>z) { 
				minZ = z; 
			}
			if(maxZ<z) { 
				maxZ = z; 
			}
		}
		var ySpan = maxY - minY;
		var xSpan = maxX - minX;
		var zSpan = maxZ - minZ;
		creatureBounds = new Vector3(xSpan,ySpan,zSpan);
	}

	public Vector3 CreatureBounds {
		get {
			return creatureBounds;
		}
	}
	
	/// <summary>
	/// Order matters. Limbs are settled first, with skipImpulsePropagation set only for that
	/// update, so ground contact, bounds and stats read their new poses. Classification is then
	/// rebuilt and the serialized cache invalidated before listeners run, and structures refresh
	/// their attachables last.
	/// </summary>
	public void CreatureChanged() {
		foreach(BaseLimb limb in LimbManager.limbs) {
			limb.skipImpulsePropagation = true;
			limb.UpdateSelf(1);
			limb.skipImpulsePropagation = false;
		}
		// Forced so that the off-screen and LOD culling in CalculateBoundaries cannot skip it.
		CalculateBoundaries(true);
		AproxminateCreatureBounds();
		CalculateCreatureAttributes();
		creatureClassification.BuildClassification(rootBlock.Model);
		dataCached = false;
		
		if (OnCreatureChanged != null){
			OnCreatureChanged(this);
		}
		if (IsStructure) {
			AttachManager.IsStructure = true;
			AttachManager.UpdateStructure();
		}
	}

	float levelScore;
	
	/// <summary>
	/// Sums per-block stats. From the sums it derives the level (HitPoints plus AttackPoints
	/// against the EggEntity cutoffs), herd or solitary from the summed trait, and diet from the
	/// diet strings; movement values come from the low block.
	/// </summary>
	void CalculateCreatureAttributes() {
		HitPoints = 0;
		EndurancePoints = 0;
		AttackPoints = 0;
		DefensePoints = 0;
		dietType = CreatureDietType.None;
		bool hasCarnivore = false;
		bool hasHerbivore = false;
		float socialTrait = 0f;
		foreach(LifeBlock block in blocks) {
			AttackPoints += block.Model.Data.AttackPoints;
			DefensePoints += block.Model.Data.DefensePoints;
			HitPoints += block.Model.Data.HitPoints;
			EndurancePoints += block.Model.Data.EndurancePoints;
			// Compared case-insensitively. Any other string leaves both flags unchanged.
			if(block.Model.Data.DietType.ToLower() == "carnivore") {
				hasCarnivore = true;
			} else if(block.Model.Data.DietType.ToLower() == "herbivore") {
				hasHerbivore = true;
			}
			socialTrait += block.Model.Data.SolitareOrHerdTrait;
		}
		levelScore = HitPoints + AttackPoints;
		// The comparisons are strict, so a score exactly at a cutoff falls through to the next
		// test.
		if(levelScore < EggEntity.Level1Cutoff) {
			CreatureLevel = 1;
		} else if(levelScore < EggEntity.Level2Cutoff) {
			CreatureLevel = 2;
		} else if(levelScore < EggEntity.Level3Cutoff) {
			CreatureLevel = 3;
		} else if(levelScore < EggEntity.Level4Cutoff) {
			CreatureLevel = 4;
		} else {
			CreatureLevel = 5;
		}

		// Dividing by 7 keeps the sign, so only whether the summed trait is negative matters, and
		// a total of exactly 0 gives Herd. Example: traits of -2 and 1 sum to -1, giving Solitary.
		socialTrait /= 7f;
		SocialType = CollectiveSocialType.Solitary;
		if(socialTrait >= 0) {
			SocialType = CollectiveSocialType.Herd;
		}
		
		if(hasCarnivore && hasHerbivore) {
			dietType = CreatureDietType.Omnivore;
		} else if(hasCarnivore) {
			dietType = CreatureDietType.Carnivore;
		} else if(hasHerbivore) {
			dietType = CreatureDietType.Herbivore;
		}

		// A single eye raises vision awareness from 1 to 30.
		if(eyeBlocks.Count < 1) {
			VisionAwareness = 1;
		} else {
			VisionAwareness = 30;
		}
		
		if(lowBlock != null) {
			LifeBlockData data;
			
			// When the low block's parent has a limbNode other than 255, speed and slope come from
			// two levels up. When only the low block has one, they come from its parent; otherwise
			// they come from the low block itself.
			if(lowBlock.Model.parent != null && lowBlock.Model.parent.limbNode != 255) {
				data = lowBlock.Model.parent.parent.Data;
			} else if(lowBlock.Model.limbNode != 255) {
				data = lowBlock.Model.parent.Data;
			} else {
				data = lowBlock.Model.Data;
			}
			MovementSpeed = data.GroundSpeed;
			SlopeLimit = data.MovementSlopeLimit;
			
			// Missing limb data gives a leg size of 3.
			if(data.LimbData == null) {
				LegSize = 3;
			}else{
				LegSize = data.LimbData.NodeLength;
			}
		}
	}
	
	/// <summary>
	/// A parentLifeBlockId of -1 replaces the first block: it goes back to the factory, the list is
	/// cleared, and the new block becomes first. Otherwise the parent is found by index in the
	/// root's tree, and an unknown index logs an error and changes nothing. Limb blocks then get
	/// their thigh, calf and foot segments.
	/// </summary>
	public void ReceivedAddLifeBlockEvent(int parentLifeBlockId, int newLifeBlockTypeId, int orientation, Vector3 offset, int rotationAroundOrientation) {
		LifeBlockModel newBlock = new LifeBlockModel(newLifeBlockTypeId);
		LifeBlock newAttachedBlock = null;
		if(parentLifeBlockId == -1) {
			App.GameData.LifeBlockFactory.ReturnLifeblock(blocks[0]);
			blocks.Clear();
			newAttachedBlock = AddLifeBlock(newBlock);
		} else {
			LifeBlockModel parent = rootBlock.Model.ChildWithIndex(parentLifeBlockId);
			if(parent == null) {
				Debug.LogError("Could not find parent when adding new lifeblock");
				return;
			}
			newBlock.AttachToParent(parent, (LifeBlockModel.Orientation)orientation, rotationAroundOrientation, offset);
			newAttachedBlock = AddLifeBlock(newBlock);
		}
		
		if(newBlock.Data.IsLimb) {
			AddLimb(newBlock, newAttachedBlock);
		}
		
		CreatureChanged();
	}

	public void SetLights(bool isOn) {
		foreach(LifeBlock light in lights) {
			light.helper.light.enabled = isOn;
		}
	}
	
	/// <summary>
	/// A block whose limbNode is not 255 is swapped for its parent, so removing any segment removes
	/// the whole limb. The parent's LookingNeck is detached when no other child is a mouth or can
	/// see. Non-structures are cut from the tree here, while structures detach each piece inside
	/// RemoveLifeBlockStart. Indices are then reassigned so later events address the new tree.
	/// </summary>
	public void ReceivedRemoveLifeBlockEvent(int lifeblockId) {
		LifeBlockModel block = rootBlock.Model.ChildWithIndex(lifeblockId);
		if(block == null) {
			Debug.LogError("Could not find lifeblock to remove");
			return;
		}
		if (block.limbNode != 255){
			block = block.parent;
		}
		if (block.parent != null){
			LookingNeck parentLook = block.parent.lifeBlock.GetComponent<LookingNeck>();
			if (parentLook != null && !HasNeckableChildren(block.parent, block)){
					parentLook.Detatch(false);
			}
		}
		
		RemoveLifeBlockStart(block);
		
		if(!IsStructure) {
			block.DetachFromParent();
		}
		
		rootBlock.Model.ReassignIndexies();
		
		CreatureChanged();
	}
	
	/// <summary>
	/// True when any child other than exclude is a mouth or can see.
	/// </summary>
	public bool HasNeckableChildren(LifeBlockModel parent, LifeBlockModel exclude) {
		foreach (var child in parent.Children) {
			if (child != exclude) {
				if (child.Data.IsMouth || child.Data.CanSee) {
					return true;
				}
			}
		}
		return false;
	}
	
	public void SetStructure(){
		IsStructure = true;
		MainSpringBed.IsStructure = true;
		GetComponent<AttachableManager>().IsStructure = true;
		GetComponent<AttachableManager>().UpdateStructure ();
		GetComponent<SpringBed>().CalculateSprings(0);
	}
	/// <summary>
	/// Same as SetStructure, but IsStructure on this creature stays unchanged, and it also
	/// registers a tree tutorial trigger.
	/// </summary>
	public void SetNonUpdateable(){
		MainSpringBed.IsStructure = true;
		GetComponent<AttachableManager>().IsStructure = true;
		GetComponent<AttachableManager>().UpdateStructure ();
		GetComponent<SpringBed>().CalculateSprings(0);
		tutorialTrigger = App.Onboarding.CreateTrigger(this.transform.gameObject, OnboardingHelperDisplay.TrackingType.TREE, this).GetComponent<OnboardingHelperTutorialTrigger>();
	}
	
	/// <summary>
	/// If the shoulder's Attachable casts to BaseLimb, creates thigh, calf and foot models from the
	/// limb data and attaches each to the shoulder with trailing arguments 0, 1 and 2 in order.
	/// </summary>
	void AddLimb(LifeBlockModel model, LifeBlock shoulderLifeblock) {
		BaseLimb limb = (BaseLimb)shoulderLifeblock.Attachable;
		if(limb != null) {
			LifeBlockModel thigh = new LifeBlockModel(model.Data.LimbData.ThighLifeBlockId);
			thigh.AttachToParent(model, Vector3.forward, 0, Vector3.zero, 0);
			AddLifeBlock(thigh);

			LifeBlockModel calf = new LifeBlockModel(model.Data.LimbData.CalfLifeBlockId);
			calf.AttachToParent(model, Vector3.forward, 0, Vector3.zero, 1);
			AddLifeBlock(calf);

			LifeBlockModel foot = new LifeBlockModel(model.Data.LimbData.FootLifeBlockId);
			foot.AttachToParent(model, Vector3.forward, 0, Vector3.zero, 2);
			AddLifeBlock(foot);
		}
	}

	void InitLookingNecks() {
		foreach(LifeBlock block in blocks) {
			block.SetupLookingNeck();
		}
	}

	/// <summary>
	/// Returns null without adding anything for one HashId. The block comes from the factory pool
	/// and joins the creature. It is written to the grid when it is a structure, and sorted into
	/// the eye, mouth and light lists before the voxel search, which finds it again through blocks.
	/// </summary>
	LifeBlock AddLifeBlock(LifeBlockModel model, bool initNeck = true) {
		if (model.Data.HashId == 164) {
			return null;
		}
		
		// Adding to a creature that is only the structure plane switches the plane from its Body
		// child to its Ground child.
		if (blocks.Count == 1 && blocks[0].Model.Data.HashId == LifeblockFactory.StructurePlaneID){
			blocks[0].transform.FindChild("Ground").gameObject.SetActive(true);
			blocks[0].transform.FindChild("Body").gameObject.SetActive(false);
		}
		
		LifeBlock newLifeBlock = App.GameData.LifeBlockFactory.GetLifeblock(model);
		
		newLifeBlock.AddToCreature(this);
		
		if (model.Data.IsStructure) {
			AddStructureBlockToMap(model);
		}
		
		if(newLifeBlock.Model.Data.CanSee) {
			eyeBlocks.Add(newLifeBlock);
		}
		if(newLifeBlock.Model.Data.IsMouth) {
			mouthBlocks.Add(newLifeBlock);
		}
		if(newLifeBlock.helper != null && newLifeBlock.helper.light != null) {
			lights.Add(newLifeBlock);
		}
		blocks.Add(newLifeBlock);
		
		FindVoxel(newLifeBlock);
		
		if(initNeck) {
			newLifeBlock.SetupLookingNeck();
		}
	
		return newLifeBlock;
	}

	//additional voxel parent-finding that uses quaternions for measurement instead of Euclidean distance
	List<LifeBlock> PreciseFindVoxel(LifeBlock newLifeBlock, List<LifeBlock> voxelBlocksToCheck) {

		// Tests three orientations of a square. In each one it tries the four quarter-squares
		// around the block, with corners at 0 and ±range on two axes, and keeps a square's matches
		// only when at least four distinct blocks sit near its corners. range is 0.75 times
		// VoxelMultiplier, so a multiplier of 1 puts corners 0.75 away. Matches from overlapping
		// squares may repeat in the result.
		List<LifeBlock> voxelBlocksFound = new List<LifeBlock>();	//a list of all the preciseSpecial blocks found
		float range = .75f * newLifeBlock.Model.Data.VoxelMultiplier;
		//quaternions representing the rotations for the three different planes
		List<Quaternion> RotationList = new List<Quaternion>();
		RotationList.Add(Quaternion.LookRotation(Vector3.forward, Vector3.up));
		RotationList.Add(Quaternion.LookRotation(Vector3.up, Vector3.forward * -1));
		RotationList.Add(Quaternion.LookRotation(Vector3.up, Vector3.right));
		foreach (var item in RotationList)
		{
			//check each plane
			List<Vector3> preciseSpecialOffsets = new List<Vector3>();
			preciseSpecialOffsets.Add(item * new Vector3(-range, 0, 0));
			preciseSpecialOffsets.Add(item * new Vector3(-range, 0, range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, 0));

			//add the voxels bordering this plane to the blocks list
			List<LifeBlock> returnedVoxelList = PreciseFindVoxelNeighbours(newLifeBlock, voxelBlocksToCheck, preciseSpecialOffsets);
			if (returnedVoxelList.Count > 3) //must contain a cube in this dimension
			{
				voxelBlocksFound.AddRange(returnedVoxelList);
			}
			//do the same for the other planes
			preciseSpecialOffsets = new List<Vector3>();
			preciseSpecialOffsets.Add(item * new Vector3(range, 0, 0));
			preciseSpecialOffsets.Add(item * new Vector3(range, 0, range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, 0));
			returnedVoxelList = PreciseFindVoxelNeighbours(newLifeBlock, voxelBlocksToCheck, preciseSpecialOffsets);
			if (returnedVoxelList.Count > 3)
			{
				voxelBlocksFound.AddRange(returnedVoxelList);
			}
			//farside of plane
			preciseSpecialOffsets = new List<Vector3>();
			preciseSpecialOffsets.Add(item * new Vector3(-range, 0, 0));
			preciseSpecialOffsets.Add(item * new Vector3(-range, 0, -range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, -range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, 0));
			returnedVoxelList = PreciseFindVoxelNeighbours(newLifeBlock, voxelBlocksToCheck, preciseSpecialOffsets);
			if (returnedVoxelList.Count > 3)
			{
				voxelBlocksFound.AddRange(returnedVoxelList);
			}

			preciseSpecialOffsets = new List<Vector3>();
			preciseSpecialOffsets.Add(item * new Vector3(range, 0, 0));
			preciseSpecialOffsets.Add(item * new Vector3(range, 0, -range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, -range));
			preciseSpecialOffsets.Add(item * new Vector3(0, 0, 0));
			returnedVoxelList = PreciseFindVoxelNeighbours(newLifeBlock, voxelBlocksToCheck, preciseSpecialOffsets);
			if (returnedVoxelList.Count > 3)
			{
				voxelBlocksFound.AddRange(returnedVoxelList);
			}
		}
		return voxelBlocksFound;
	}
	//new version, operating off a list of vectors
	List<LifeBlock> PreciseFindVoxelNeighbours(LifeBlock newLifeBlock, List<LifeBlock> voxelBlocksToCheck, List<Vector3> offsets)
	{
		//Whittle our way down through the already known voxels
		float range = .75f * newLifeBlock.Model.Data.VoxelMultiplier ;
		Debug.Log("RANGE" + range);
		// Collects each candidate whose TPose helper lies within range on all three axes of any
		// offset, measured in the new block's TPose helper space. A block near several offsets is
		// listed once.
		List<LifeBlock> preciseVoxelBlocks = new List<LifeBlock>();
		foreach (var offset in offsets) {
			foreach (LifeBlock block in voxelBlocksToCheck) {
				bool withinRange = true;
				
				Vector3 transformedPos = newLifeBlock.gameObject.GetComponent<Draggable>().TPoseHelper.transform.InverseTransformPoint(block.GetComponent<Draggable>().TPoseHelper.transform.position) - offset;
				//if any of the block isn't near enough
				//ie if the vector from the lifeblock to the current gridposition is not as close as the range
				if (transformedPos.x < -range || transformedPos.x > range || transformedPos.y < -range || transformedPos.y > range || transformedPos.z < -range || transformedPos.z > range ) {
					withinRange = false;
				}
				if (withinRange && !preciseVoxelBlocks.Contains(block)) {
					preciseVoxelBlocks.Add(block);
				}
			}
		}
		return preciseVoxelBlocks;
	}
	/// <summary>
	/// Only voxelable blocks with a parent start a search. A wide cube search (range 3) finds
	/// same-type voxelable blocks; with more than three, the precise face search runs, and if that
	/// also finds more than three, each block is flagged as a voxel, made fully rigid with zero
	/// mass, and given a VoxelParent. Flags are all set in the first pass so that the parent walk
	/// sees the whole group.
	/// </summary>
	void FindVoxel(LifeBlock newLifeBlock) {
		if(!newLifeBlock.Model.Data.IsVoxelable || newLifeBlock.Model.parent == null) {
			return;
		}
		
		List<Vector3> specialOffsets = new List<Vector3>() {
			new Vector3(0, 0, 0)
		};
		foreach(Vector3 loffset in specialOffsets) {
			voxelBlocks = GetVoxelBlocksCube(newLifeBlock.Model.Data, newLifeBlock.gameObject, loffset, 3f);
			if (voxelBlocks.Count > 3){
				voxelBlocks =	PreciseFindVoxel(newLifeBlock, voxelBlocks);
				if (voxelBlocks.Count > 3){
					// Take the new voxels here!
					if (newLifeBlock.Model.parent != null) {
						foreach(LifeBlock lb in voxelBlocks) {
							if (lb != null) {
								lb.Model.lifeBlock.IsVoxel = true;
								lb.Model.lifeBlock.Attachable.Rigidity = 1;
								lb.Model.lifeBlock.Attachable.Mass = 0;
								lb.Model.lifeBlock.Attachable.IsVoxel = true;
							}
						}
						
						foreach(LifeBlock lb in voxelBlocks) {
							if (lb != null) {
								lb.Model.lifeBlock.VoxelParent = FindVoxelParent(lb);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Climbs while the current block is a voxel. The result is the first non-voxel ancestor, or
	/// the root when every ancestor is a voxel.
	/// </summary>
	LifeBlock FindVoxelParent(LifeBlock lb) {
		while(lb.IsVoxel && lb.Model.parent != null) {
			lb = lb.Model.parent.lifeBlock;
		}
		return lb;
	}

	/// <summary>
	/// Returns blocks with a Draggable whose TPose helper lies within range on every axis of the
	/// observer's helper after subtracting loffset, and which are voxelable with the same HashId.
	/// The observer itself matches at distance 0 when it qualifies. Example: range 3 accepts an
	/// offset of (2.5, -1, 0) but not (3.5, 0, 0).
	/// </summary>
	public List<LifeBlock> GetVoxelBlocksCube(LifeBlockData newLifeBlockData, GameObject observer, Vector3 loffset, float range = 0.75f) {
		List<LifeBlock> voxelSpecialBlocks = new List<LifeBlock>();

		foreach(LifeBlock block in blocks) {
			bool withinRange = true;
			
			if( block.GetComponent<Draggable>() != null) {
						Vector3 offset = observer.GetComponent<Draggable>().TPoseHelper.transform.InverseTransformPoint(block.GetComponent<Draggable>().TPoseHelper.transform.position) - loffset;
						if (offset.x < -range || offset.x > range || offset.y < -range || offset.y > range || offset.z < -range || offset.z > range) {
							withinRange = false;
						}
							if(withinRange && block.Model.Data.IsVoxelable && block.Model.Data.HashId == newLifeBlockData.HashId && !voxelSpecialBlocks.Contains(block)) {
							voxelSpecialBlocks.Add(block);
						}
				}

		}
		return voxelSpecialBlocks;
	}

	/// <summary>
	/// Counts the Attachable itself plus each Parent above it, stopping at a parent object without
	/// an Attachable. Example: a block whose parent has no parent gives 2.
	/// </summary>
	int GetParentChainLength(Attachable p) {
		Debug.Log("Start Parent Check");
		int result = 0;
		while(p != null) {
			if(p.Parent == null) {
				p = null;
			} else if(p.Parent == null) {
				p = null;
			} else {
				p = p.Parent.GetComponent<Attachable>();
			}
			result++;
		}
		Debug.Log ("End Parent Check");
		return result;
	}

	/// <summary>
	/// Disables AttachManager and LimbManager until RemoveLifeBlockFinish re-enables them. For
	/// structures it gathers the removed block plus every neighbouring island that no longer
	/// reaches ground; otherwise it takes the block and everything chained under it.
	/// </summary>
	private void RemoveLifeBlockStart(LifeBlockModel model) {
		AttachManager.enabled = false;
		LimbManager.enabled = false;
		
		List<LifeBlockModel> removeStructureBlock;
		if (IsStructure){
			removeStructureBlock = new List<LifeBlockModel>();
			removeStructureBlock.Add(model);
			RemoveStructureBlockFromMap(model);
			// The block leaves the grid before its neighbours are flood-filled, so islands cannot
			// connect through its cells.
			List<LifeBlockModel> suspectedIslands = ConsiderIslandsToRemove(model);
			foreach (LifeBlockModel sus in suspectedIslands){
				// Neighbours already destroyed are skipped.
				if (ObjectUtility.IsNullOrDestroyed(sus.lifeBlock)) {
					continue;
				}
				bool hasGround = false;
				List<LifeBlockModel> test = CheckIslandToGround(ref hasGround, sus);
				if (!hasGround){
					removeStructureBlock.AddRange(test);					
				}
			}
		}else{
			removeStructureBlock = model.GetBlocksInChain();
		}
		List<LifeBlock> removingBlocks = new List<LifeBlock>();

		foreach(LifeBlockModel current in removeStructureBlock) {
			if (current.lifeBlock != null){
				// The structure plane goes back to the factory at once instead of being queued.
				if (current.Data.HashId == LifeblockFactory.StructurePlaneID){
					App.GameData.LifeBlockFactory.ReturnLifeblock(current.lifeBlock);			
				} else {
					removingBlocks.Add(current.lifeBlock);
					LookingNeck ln = current.lifeBlock.GetComponent<LookingNeck>();
					if(ln) {
						ln.Detatch(true);
						ln.enabled = false;
					}
					if(IsStructure) {
						// Each removed structure piece leaves the grid and the tree one at a time.
						RemoveStructureBlockFromMap(current);
						current.DetachFromParent();
					}
				}
			}
		}
		// Except builds new lists without the removed blocks and also collapses any duplicate
		// entries.
		blocks = blocks.Except(removingBlocks).ToList();
		eyeBlocks = eyeBlocks.Except(removingBlocks).ToList();
		mouthBlocks = mouthBlocks.Except(removingBlocks).ToList();
		lights = lights.Except(removingBlocks).ToList();

		foreach(LifeBlock block in removingBlocks) {
			int index;
			
			// Limb segments take their parent's index.
			if(block.Model.limbNode != 255) {
				index = block.Model.parent.index;
			} else {
				index = block.Model.index;
			}

			if(block.AttachedPlayer != null) {
				block.AttachedPlayer.DismountCreature();
			}
			
			List<LifeBlock> currentRemovingBlocks;
			if(block.creature.lifeblocksToRemove.ContainsKey(index)) {
				currentRemovingBlocks = lifeblocksToRemove[index];
			} else {
				// A FruitInteraction block that opens a new entry gets a list that is never
				// stored, so RemoveLifeBlockFinish never returns it.
				currentRemovingBlocks = new List<LifeBlock>();

				//patch for bouncy board spawning items on destruction
				if (block.helper == null || block.helper != null && block.helper.GetType() != typeof(FruitInteraction))
				{
					block.creature.lifeblocksToRemove.Add(block.Model.index, currentRemovingBlocks);
				}
			}
			currentRemovingBlocks.Add(block);
			
			// Only the network owner converts the block into an item, but every peer runs
			// OnRemoval.
			if(controller.Entity.NetworkedObject.IsOwner){
				block.ConvertToItem();
			}
			block.OnRemoval();
		}
		
		// An editable creature left with no blocks gets a fresh heart block, which makes HeartMode
		// true.
		if(controller.AllowEdit && blocks.Count == 0) {
			AddLifeBlock(new LifeBlockModel(LifeblockFactory.HeartID));
		}
	}

	/// <summary>
	/// Plays a sound at each queued block for the index and returns it to the factory, then drops
	/// the entry. When nothing remains queued, it tells the controller and turns the managers back
	/// on. Unknown or already finished indices do nothing.
	/// </summary>
	public void RemoveLifeBlockFinish(int blockIndex) {
		if(this.gameObject == null || lifeblocksToRemove == null || !lifeblocksToRemove.ContainsKey(blockIndex)) {
			return;
		}		
		
		List<LifeBlock> currentRemovingBlocks = lifeblocksToRemove[blockIndex];
		for(int j=0;j<currentRemovingBlocks.Count;j++) {
			if (currentRemovingBlocks[j] != null){
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget ("LifeblockRemoved", currentRemovingBlocks[j].transform.position);
				App.GameData.LifeBlockFactory.ReturnLifeblock(currentRemovingBlocks[j]);
			}
		}
		
		lifeblocksToRemove.Remove(blockIndex);
		if(lifeblocksToRemove.Count == 0) {
			controller.AllBlocksRemoved(this);
			
			AttachManager.enabled = true;
			LimbManager.enabled = true;
		}
	}


	/// <summary>
	/// Stored so that FlashEmotion can return to it afterwards, then pushed to every block.
	/// </summary>
	public void SetAnimationState(CreatureAnimationState state) {
		animationState = state;
		foreach(LifeBlock block in blocks) {
			block.SetAnimationState(state);
		}
	}

	public void BlinkEyes() {
		StartCoroutine(BlinkEyesRoutine());
	}


	/// <summary>
	/// Plays EYECLOSED on every eye with 100 as the third argument, waits 0.25 s, then plays it
	/// again with 0.
	/// </summary>
	IEnumerator BlinkEyesRoutine() {
		foreach(LifeBlock eyeBlocked in eyeBlocks) {
			 eyeBlocked.PlayAnimation(CreatureAnimationState.EYECLOSED, 0.25f, 100, false);
		       
        }
		yield return new WaitForSeconds(0.25f);
		foreach(LifeBlock eyeBlocked in eyeBlocks) {
			 eyeBlocked.PlayAnimation(CreatureAnimationState.EYECLOSED, 0.25f, 0, false);
		       
        }
	}

	/// <summary>
	/// Does nothing when the requested state is already the stored one. The routine shows it on
	/// eyes and mouths for 2 s and then replays animationState, so a SetAnimationState made during
	/// the flash becomes the final look.
	/// </summary>
	public void FlashEmotion(CreatureAnimationState state) {
		if(animationState != state) {
			StartCoroutine(FlashEmotionRoutine(state));
		}
	}

	IEnumerator FlashEmotionRoutine(CreatureAnimationState state) {
		foreach(LifeBlock eyeBlocked in eyeBlocks) {
			 eyeBlocked.PlayAnimation(state, 0.25f, 100, true);
		       
        }

        foreach(LifeBlock mouthBlocked in mouthBlocks) {
			 mouthBlocked.PlayAnimation(state, 0.25f, 100, true);
		       
        }

        yield return new WaitForSeconds(2);

        foreach(LifeBlock eyeblock in eyeBlocks) {
			 eyeblock.PlayAnimation(animationState, 0.25f, 100, true);
        }

        foreach(LifeBlock mouthBlock in mouthBlocks) {
			 mouthBlock.PlayAnimation(animationState, 0.25f, 100, true);
		       
        }
	}

	/// <summary>
	/// Casts each eye and mouth Attachable to DraggableEye, sets its target, and asks the parent
	/// block to track as well. A parent with several eyes gets the call once per eye.
	/// </summary>
	private void TrackTarget(Vector3 lookTarget) {
		for(int i = 0; i < eyeBlocks.Count; i++) {
			LifeBlock block = eyeBlocks[i];
			DraggableEye eye = (DraggableEye)block.Attachable;
			eye.LookTarget = lookTarget;
			
			if(block.Model.parent != null) {
				LifeBlock lifeBlock = block.Model.parent.lifeBlock;
				if(lifeBlock != null) {
					lifeBlock.TrackTarget(lookTarget);
				}
			}
		}
		
		for(int i = 0; i < mouthBlocks.Count; i++) {
			LifeBlock block = mouthBlocks[i];
			DraggableEye eye = (DraggableEye)block.Attachable;
			eye.LookTarget = lookTarget;
			if(block.Model.parent != null) {
				LifeBlock lifeBlock = block.Model.parent.lifeBlock;
				if(lifeBlock != null) {
					lifeBlock.TrackTarget(lookTarget);
				}
			}
		}
	}


	/// <summary>
	/// While set, SelfUpdate skips ground recalculation, and CalculateBoundaries leaves the spring
	/// bed height untouched.
	/// </summary>
	public bool Frozen;

	public void Flinch() {
		rootBlock.Shake();
	}

	/// <summary>
	/// Called per update by the controller. Holding J forces kneel. Kneel only applies while the
	/// entity's speed is below 1, and in that case spring smoothing is turned off; it is reset to
	/// on at the start of every call.
	/// </summary>
	public void SelfUpdate(Vector3 lookTarget, float bodyAnimationFrequency, bool kneel, LimbAnimationState LimbAnimation) {
		if (Input.GetKey(KeyCode.J)){
			kneel = true;
		}
		// blocks is null until Setup runs.
		if(blocks == null) {
			return;
		}
		
		TrackTarget(lookTarget);
		
		AttachManager.GlobalSpeed = bodyAnimationFrequency;

		MainSpringBed.IgnoreSmoothing = false;
		
		if(controller.Entity.Velocity.magnitude < 1 && kneel) {
			MainSpringBed.IgnoreSmoothing = true;
			SetLimbAnimation(LimbAnimationState.kneel);
		} else {
			SetLimbAnimation(LimbAnimation);
		}
		
		if(!Frozen) {
			CalculateBoundaries();
		}
	}

	/// <summary>
	/// A lone heart fades and destroys its networked object in a coroutine hosted on App.GameLoop,
	/// so the fade does not depend on this component staying active. Every other creature starts
	/// the normal removal from the root.
	/// </summary>
	public void FallApart() {
		
		if(HeartMode()) {
			App.GameLoop.StartCoroutine(RemoveHeart());
		} else if(StructurePlane()) {
			RemoveLifeBlockStart(rootBlock.Model);
		} else {
			RemoveLifeBlockStart(rootBlock.Model);
		}
	}
	
	/// <summary>
	/// Unparents the heart, stops its particles, and switches its Standard shader material to alpha
	/// blending with no depth writes and queue 3000. It disables the collider, then lerps alpha
	/// toward 0 by 3 × deltaTime per frame until below 0.01; at 60 fps an alpha of 1 loses 5% a
	/// frame. Finally the networked object is destroyed.
	/// </summary>
	IEnumerator RemoveHeart() {
		rootBlock.transform.parent = null;
		var ps = rootBlock.GetComponentsInChildren<ParticleSystem>();
		foreach(var aParticleSys in ps){
			aParticleSys.Stop();
		}
		var r = rootBlock.bodyTransform.GetComponent<MeshRenderer>();
		r.material.SetFloat("_Mode",2);
		r.material.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.SrcAlpha);
		r.material.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		r.material.SetInt("_ZWrite",0);
		r.material.DisableKeyword("_ALPHATEST_ON");
		r.material.EnableKeyword("_ALPHABLEND_ON");
		r.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		r.material.renderQueue = 3000;
		rootBlock.bodyTransform.GetComponent<Collider>().enabled = false;
		var targetColor = new Color(1,1,1,0);
		while(r.material.color.a > 0.01f){
		  float fadeSpeed = 3f;
		  r.material.color = Color.Lerp(r.material.color, targetColor, fadeSpeed * Time.deltaTime);
		  yield return null;
		}
		Networking.Destroy(controller.Entity.NetworkedObject);

	}

	public void Freeze() {
		Frozen = true;
	}

	public void UnFreeze() {
		Frozen = false;
	}
	
	/// <summary>
	/// true stops attachable updates; false restarts them, passing false.
	/// </summary>
	public void SetInactive(bool value) {
		if(value) {
			AttachManager.StopUpdate();
		} else {
			AttachManager.StartUpdate(false);
		}
	}
	
	/// <summary>
	/// Animation names are the enum names, so kneel is sent as "kneel".
	/// </summary>
	private void SetLimbAnimation(LimbAnimationState limbAnimation) {
		LimbManager.SetAnimation(limbAnimation.ToString());
	}
	
	public LifeBlock GetRandomMouth() {
		if(mouthBlocks.Count == 0) {
			return null;
		}
		// The int overload excludes the upper bound, so every index from 0 to Count - 1 can be
		// picked.
		return mouthBlocks[Rand.Range(0, mouthBlocks.Count)];
	}

	/// <summary>
	/// Each block is unparented before going back to the factory, so destroying this object does
	/// not take the pooled blocks with it; then the BoundsHelper made in Setup is destroyed.
	/// </summary>
	void OnDestroy() {
		foreach(LifeBlock block in blocks) {
			block.transform.parent = null;
			App.GameData.LifeBlockFactory.ReturnLifeblock(block);
		}
		Destroy(BoundsHelper);
	}
}
}
