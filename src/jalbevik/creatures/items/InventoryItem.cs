/*
 * Holds one inventory slot's item id, stack count and durability. The ItemId, Instances and
 * Durability setters report each change to the owning inventory, ConfigureItem sets all three
 * values at once, and WriteData and ReadData move an item through a binary stream.
 */
using System.IO;
using jalbevik.creatures.items;

namespace jalbevik.creatures.items
{
	public class InventoryItem
	{
		private int itemId;
		private int instances;
		private float durability;
		private int slotIndex;
		/// <summary>
		/// Null for items made without a slot, so their setters notify nobody.
		/// </summary>
		private Inventory inventory;

		public bool itemLocked;
		public bool crafting;

		public InventoryItem()
		{
			itemId = 0;
			instances = 0;
		}

		public InventoryItem(int slotIndex, Inventory inventory)
		{
			itemId = 0;
			instances = 0;
			this.slotIndex = slotIndex;
			this.inventory = inventory;
		}

		public InventoryItem(int itemId, int instances, float durability)
		{
			this.itemId = itemId;
			this.instances = instances;
			this.durability = durability;
		}

		public int SlotIndex
		{
			get {
				return slotIndex;
			}
		}

		public Inventory Inventory
		{
			get {
				return inventory;
			}
		}

		public int ItemId
		{
			get {
				return itemId;
			}
			set {
				if (itemId != value)
				{
					itemId = value;
					if (inventory != null)
					{
						inventory.InventoryChanged(this);
					}
				}
			}
		}

		public int Instances
		{
			get {
				return instances;
			}
			set {
				if (instances != value)
				{
					instances = value;
					// A count of zero empties the slot unless crafting is set, in which case the
					// id is kept.
					if (instances == 0 && !crafting)
					{
						itemId = 0;
					}
					if (inventory != null)
					{
						inventory.InventoryChanged(this);
					}
				}
			}
		}

		public float Durability
		{
			get {
				return durability;
			}
			set {
				if (durability != value)
				{
					durability = value;

					ItemDefinition item = this.ItemDefinition();
					// Example: a degrading item with full durability 50 and 3 instances, set to
					// durability 0, drops to 2 instances and restores durability 50; at the last
					// instance the id is cleared instead.
					if (item.degrades && durability <= 0f)
					{
						Instances--;
						if (Instances > 0)
						{
							durability = item.durability;
						}
					}
					if (inventory != null)
					{
						inventory.InventoryChanged(this);
					}
				}
			}
		}

		public InventoryItem ConfigureItem(int itemId, int instances, float durability)
		{
			if (!itemLocked)
			{
				this.instances = instances;
				// Unlike the Instances setter, a zero count here clears the id even while
				// crafting; a locked slot is left unchanged.
				if (instances == 0)
				{
					itemId = 0;
				}
				this.itemId = itemId;
				this.durability = durability;
				if (inventory != null)
				{
					inventory.InventoryChanged(this);
				}
			}

			return this;
		}

		public ItemDefinition ItemDefinition()
		{
			return App.GameData.ItemManager.GetItemById(itemId);
		}

		public static void WriteData(InventoryItem toWrite, BinaryWriter writer)
		{
			// Each value is cast to a byte, so ids and counts must lie between 0 and 255.
			writer.Write((byte)toWrite.itemId);
			writer.Write((byte)toWrite.instances);
			writer.Write(toWrite.durability);
		}

		public static InventoryItem ReadData(BinaryReader reader)
		{
			int itemId = (int)reader.ReadByte();
			int instances = (int)reader.ReadByte();
			float durability = reader.ReadSingle();

			// The item read back has no slot or inventory attached.
			return new InventoryItem(itemId, instances, durability);
		}
	}
}
