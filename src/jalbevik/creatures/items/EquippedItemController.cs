/*
 * Holds the character's current item. It maps each item logic type to one shared handler object,
 * swaps the held model in a coroutine, and forwards input and per-frame updates to the handler for
 * the current item. EquipItem and RemoteEquipItem both feed ChangeItem, which cancels any pending
 * swap and starts ChangeItem_CR on the inventory's component. That routine waits for itemInUse to
 * clear, tears down the old model, takes the new one from the pool, and only then records
 * currentItem and the slot. The ItemLogic property reads currentItem, so every forwarded call
 * needs a finished first swap.
 */
using System.Collections;
using jalbevik.creatures.entity;
using UnityEngine;

namespace jalbevik.creatures.items
{
	public class EquippedItemController
	{
		/// <summary>
		/// Local position given to the held model under the mount point; it stays zero unless the
		/// owning entity is a PlayerController.
		/// </summary>
		private Vector3 offset = Vector3.zero;

		public Inventory controllerInventory;
		/// <summary>
		/// One handler per ItemLogicType, indexed by the enum's integer value and built once;
		/// switching items only changes which entry the ItemLogic property returns.
		/// </summary>
		public ItemLogic[] States;
		public Transform characterMountPoint;

		Transform fpsMountPoint;
		/// <summary>
		/// True from the start of a swap until the new item is recorded; Interact1, Interact2 and
		/// Drop are ignored meanwhile.
		/// </summary>
		bool switchingItem = false;
		/// <summary>
		/// Set by item handlers while an action runs; a pending swap waits on it, and the input
		/// methods ignore presses while it is true.
		/// </summary>
		public bool itemInUse = false;
		public GameObject fpsGameObject = null;
		public GameObject characterGameObject = null;
		public ItemDefinition currentItem = null;
		public int currentInventorySlot = 0;

		/// <summary>
		/// Original local scale of the last LifeBlock or StructureAttachable model, saved before it
		/// is shrunk.
		/// </summary>
		Vector3 scale;

		public EquippedItemController(Inventory inventory)
		{
			controllerInventory = inventory;

			// The nineteen slots match the handlers assigned below; a logicType whose integer
			// value is 19 or more would make ItemLogic throw.
			States = new ItemLogic[19];
			States[(int)ItemLogicType.None] = new NoneItemLogic(this);
			States[(int)ItemLogicType.LifeBlock] = new LifeBlockItemLogic(this);
			States[(int)ItemLogicType.Food] = new FoodItemLogic(this);
			States[(int)ItemLogicType.Bomb] = new BombItemLogic(this);
			States[(int)ItemLogicType.Ball] = new BallItemLogic(this);
			States[(int)ItemLogicType.Leash] = new LeashItemLogic(this);
			States[(int)ItemLogicType.Egg] = new EggItemLogic(this);
			States[(int)ItemLogicType.CreatureAttachable] = new CreatureAttachableItemLogic(this);
			States[(int)ItemLogicType.EntityPlacement] = new EntityPlacementLogic(this);
			States[(int)ItemLogicType.StructureAttachable] = new StructureAttachableItemLogic(this);
			States[(int)ItemLogicType.Axe] = new AxeItemLogic(this);
			States[(int)ItemLogicType.Torch] = new TorchItemLogic(this);
			States[(int)ItemLogicType.Lantern] = new LanternItemLogic(this);
			States[(int)ItemLogicType.SlingShot] = new SlingshotItemLogic(this);
			States[(int)ItemLogicType.Whistle] = new WhistleItemLogic(this);
			States[(int)ItemLogicType.Bucket] = new BucketItemLogic(this);
			States[(int)ItemLogicType.BucketFull] = new BucketFullItemLogic(this);
			States[(int)ItemLogicType.BlowPipe] = new BlowpipeItemLogic(this);
			States[(int)ItemLogicType.Rock] = new RockItemLogic(this);

			if (controllerInventory.thisEntity is PlayerController) {
				offset = new Vector3 (0.051f, 0.192f, 0.197f);
			}
		}

		public void SetMountPoint(Transform characterMountPoint)
		{
			this.characterMountPoint = characterMountPoint;
		}

		public void EquipItem(int slotIndex)
		{
			// The slot's item id is looked up in the shared ItemManager; nothing is rebuilt when
			// the same item is already held from the same slot.
			int itemId = controllerInventory.inventoryItems[slotIndex].ItemId;
			ItemDefinition item = App.GameData.ItemManager.GetItemById(itemId);
			if (currentItem == null || currentItem.id != item.id || slotIndex != currentInventorySlot)
			{
				ChangeItem(item, slotIndex);

				// EquipedItemId is written now, while the model swap itself finishes later in the
				// coroutine.
				controllerInventory.thisEntity.gameObject.GetComponent<entity.Controller>().EquipedItemId = itemId;
			}
		}

		public void RemoteEquipItem(int itemId)
		{
			// Unknown ids are ignored, and the swap records slot 0.
			ItemDefinition item = App.GameData.ItemManager.GetItemById(itemId);
			if (item != null)
			{
				ChangeItem(item, 0);
			}
		}

		IEnumerator changeItemRoutine;
		void ChangeItem(ItemDefinition newItem, int slotIndex)
		{
			// Stopping the previous routine means only the latest request completes; the new
			// routine sets switchingItem again, so the flag stays consistent.
			if (changeItemRoutine != null)
			{
				controllerInventory.StopCoroutine(changeItemRoutine);
			}
			changeItemRoutine = ChangeItem_CR(newItem, slotIndex);
			controllerInventory.StartCoroutine(changeItemRoutine);
		}

		IEnumerator ChangeItem_CR(ItemDefinition newItem, int slotIndex)
		{
			switchingItem = true;
			// The swap waits frame by frame until the current action clears itemInUse.
			while (itemInUse)
			{
				yield return null;
			}

			if (currentItem != null)
			{
				// Runs before currentItem changes, so ItemLogic still resolves to the old item's
				// handler.
				ItemLogic.ItemUnequipped();
			}
			if (characterGameObject != null)
			{
				HingeJoint joint = characterGameObject.GetComponentInChildren<HingeJoint>();

				if (joint)
				{
					joint.connectedBody = null;
				}

				characterGameObject.transform.SetParent(null);
				// Undoes the LifeBlock or StructureAttachable shrink applied on equip, using the
				// scale saved at that time.
				if (currentItem.logicType == ItemLogicType.LifeBlock || currentItem.logicType == ItemLogicType.StructureAttachable)
				{
					characterGameObject.transform.localScale = this.scale;
				}

				InteractionTrigger trig = characterGameObject.GetComponentInChildren<InteractionTrigger>(true);
				if (trig != null)
				{
					trig.disabled = false;
				}
				// The interaction trigger is re-enabled before pooling, so a reused instance
				// starts out interactive.
				App.Pool.ReturnPrefab(characterGameObject);
			}

			if (newItem.worldPrefab != string.Empty)
			{
				characterGameObject = App.Pool.GetPrefab(newItem.worldPrefab);
				characterGameObject.transform.SetParent(characterMountPoint);
				characterGameObject.transform.localPosition = offset;
				characterGameObject.transform.localRotation = Quaternion.identity;

				HingeJoint joint = characterGameObject.GetComponentInChildren<HingeJoint>();
				if (joint)
				{
					// Connects the model's hinge to the first Rigidbody found on the mount point
					// or its parents.
					joint.connectedBody =  characterMountPoint.GetComponentInParent<Rigidbody>();
				}

				if (newItem.logicType == ItemLogicType.LifeBlock)
				{
					scale = characterGameObject.transform.localScale;
					// Example: a model at scale (1, 1, 1) is held at (0.4, 0.4, 0.4).
					characterGameObject.transform.localScale = scale * 0.4f;
				}

				if (newItem.logicType == ItemLogicType.StructureAttachable)
				{
					scale = characterGameObject.transform.localScale;
					characterGameObject.transform.localScale = scale * 0.4f;
				}
				InteractionTrigger trig = characterGameObject.GetComponentInChildren<InteractionTrigger>(true);
				if (trig != null)
				{
					trig.disabled = true;
				}

				// Only one collider is disabled: the one on the root or, failing that, the first
				// child collider found. A disabled collider is skipped by physics contacts and
				// raycasts.
				Collider collider = characterGameObject.GetComponent<Collider>();
				if (collider == null)
				{
					collider = characterGameObject.GetComponentInChildren<Collider>();
				}
				if (collider)
				{
					collider.enabled = false;
				}

			}
			else
			{
				// Items without a world prefab have no held model.
				characterGameObject = null;
			}

			currentItem = newItem;
			currentInventorySlot = slotIndex;
			switchingItem = false;

			// Called after currentItem is set, so the new item's handler is the one that receives
			// it.
			ItemLogic.ItemEquipped();

			if (controllerInventory.thisEntity == App.LocalPlayer)
			{
				App.Onboarding.GetHotbarInfo(newItem);
			}
		}

		public ItemLogic ItemLogic
		{
			get {
				// Throws if no item has been equipped yet, since currentItem starts null.
				return States[(int)currentItem.logicType];
			}
		}

		public int ItemInstances
		{
			get {
				return controllerInventory.inventoryItems[currentInventorySlot].Instances;
			}
		}

		public void RemoveInstance()
		{
			// Goes through the InventoryItem setter, which notifies the inventory and clears the
			// slot's item id when the count reaches zero outside crafting.
			controllerInventory.inventoryItems[currentInventorySlot].Instances--;
		}

		public void Interact1()
		{
			if (!switchingItem && !itemInUse)
			{
				ItemLogic.Interact1();
			}
		}

		public void Interact2()
		{
			if (!switchingItem && !itemInUse)
			{
				ItemLogic.Interact2();
			}
		}

		public void Drop()
		{
			if (!switchingItem && !itemInUse)
			{
				ItemLogic.Drop();
			}
		}

		public void EditMode(bool active)
		{
			// Edit mode and the update calls are forwarded without the switching and in-use
			// checks.
			ItemLogic.EditMode(active);
		}

		public void OwnerUpdate()
		{
			ItemLogic.OwnerUpdate();
		}

		public void FixedUpdate()
		{
			ItemLogic.FixedUpdate();
		}

		public void LateUpdate()
		{
			ItemLogic.LateUpdate();
		}

		public void Update()
		{
			ItemLogic.Update();
		}

		public bool Interact1Held = false;
		public bool Interact2Held = false;
	}
}
