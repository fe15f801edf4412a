/*
 * Represents a creature's body as a tree of blocks. Each node holds its block data, a unit-axis
 * orientation, a rotation step, an offset from its parent and an index, plus links to its parent,
 * its children and the tree's root. Attaching, renumbering and index lookups all walk the tree
 * through GetBlocksInChain, which lists a subtree depth-first with each block before its children.
 * Serialize writes that same pre-order walk as fixed-size records, each followed by its children's
 * records. Deserialize reads them back recursively in the same order to rebuild the links.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures.lifeblock
{
	/// <summary>
	/// A new node starts as its own root at index 0. Attaching it to a parent or reading it from a
	/// stream sets its place in a tree.
	/// </summary>
	public class LifeBlockModel
    {
		public Vector3 localInheritedUp, localInheritedForward;
        /// <summary>
        /// Saved as a single byte, so only values 0 to 255 come back unchanged after a save and
        /// load.
        /// </summary>
        public int limbNode = 255;

		/// <summary>
		/// Children returns this same list, so AttachToParent and DetachFromParent on another node
		/// edit it directly.
		/// </summary>
		private List<LifeBlockModel> children;
		/// <summary>
		/// Expected to be one of the six unit axis vectors. WriteData rounds it to an Orientation,
		/// so any other direction is not kept on save.
		/// </summary>
		public Vector3 orientation;
		public Vector3 offsetFromParentToChildLocal;
		public LifeBlockModel parent;
		/// <summary>
		/// ChildWithIndex looks blocks up by this value, and it is saved as a 16-bit number.
		/// </summary>
		public int index;
		public int rotationAroundOrientation;
		public LifeBlockModel root;

		private LifeBlockData data;
        public LifeBlock lifeBlock;

        public LifeBlockModel(int id)
        {
			children = new List<LifeBlockModel>();
			index = 0;
            root = this;
			// Only the id is needed to rebuild the data; WriteData saves Data.HashId for that
			// reason.
			data = App.GameData.LifeBlockFactory.GetLifeBlockDataById(id);
		}

		/// <summary>
		/// Used by ReadData. A null root makes the new node its own root, and the index is taken as
		/// given rather than recomputed from the tree.
		/// </summary>
		public LifeBlockModel(int id, Orientation orientation, int rotationAroundOrientation,
							  Vector3 offset, LifeBlockModel root, int globalIndex, int limbNode) : this(id)
        {
            if(root == null)
            {
                this.root = this;
            }
            else
            {
                this.root = root;
            }

            index = globalIndex;
            this.rotationAroundOrientation = rotationAroundOrientation;
			offsetFromParentToChildLocal = offset;
			this.orientation = VectorForOrientation (orientation);
            this.limbNode = limbNode;
        }

        public List<LifeBlockModel> Children {
			get { return children; }
		}

		public enum Orientation {
			Forward,
			Back,
			Left,
			Right,
			Up,
			Down,
			None

		}

		/// <summary>
		/// Inverse of OrientationForVector for the six axes. None and any other value give
		/// Vector3.zero.
		/// </summary>
		public static Vector3 VectorForOrientation(Orientation orientation) {
			switch (orientation) {
			case Orientation.Back: 
				return Vector3.back;

			case Orientation.Forward:
				return Vector3.forward;

			case Orientation.Left:
				return Vector3.left;
			
			case Orientation.Right:
				return Vector3.right;

			case Orientation.Up:
				return Vector3.up;

			case Orientation.Down:
				return Vector3.down;

            default:
				return Vector3.zero;
			}
		}

        /// <summary>
        /// Snaps a direction to the first axis it lies within 90 degrees of, testing forward, back,
        /// left, right, up and down in that order. The z sign therefore wins over x, and x wins
        /// over y: (0.1, 5, 0) gives Right rather than Up, and (0, 1, 0.01) gives Forward.
        /// </summary>
        public static Orientation QuantizedOrientationForVector(Vector3 orientation)
        {
            if (Vector3.Angle(orientation, Vector3.forward) < 90)
            {
                return Orientation.Forward;
            }
            else
            if (Vector3.Angle(orientation, Vector3.back) < 90)
            {
                return Orientation.Back;
            }
            else
            if (Vector3.Angle(orientation, Vector3.left) < 90)
            {
                return Orientation.Left;
            }
            else
            if (Vector3.Angle(orientation, Vector3.right) < 90)
            {
                return Orientation.Right;
            }
            else
            if (Vector3.Angle(orientation, Vector3.up) < 90)
            {
                return Orientation.Up;
            }
            else
            if (Vector3.Angle(orientation, Vector3.down) < 90)
            {
                return Orientation.Down;
            }
            else
            if(orientation == Vector3.zero)
            {
                return Orientation.None;
            }

            Debug.LogError("BAD VECTOR: " + orientation);
            return Orientation.Forward;
        }

        /// <summary>
        /// Rounds each component to a whole number, then accepts only the six unit axes. (0.4, 0.7,
        /// 0) rounds to up and passes. (0.6, 0.6, 0) rounds to (1, 1, 0), so it is logged as an
        /// error and rejected.
        /// </summary>
        public static bool CheckOrientation(Vector3 orientation)
        {
            orientation = new Vector3(Mathf.Round(orientation.x),
                                         Mathf.Round(orientation.y),
                                         Mathf.Round(orientation.z));
            if (orientation == Vector3.forward)
            {
                return true;
            }
            else
            if (orientation == Vector3.back)
            {
                return true;
            }
            else
            if (orientation == Vector3.left)
            {
                return true;
            }
            else
            if (orientation == Vector3.right)
            {
                return true;
            }
            else
            if (orientation == Vector3.up)
            {
                return true;
            }
            else
            if (orientation == Vector3.down)
            {
                return true;
            }

            Debug.LogError("BAD VECTOR: " + orientation);
            return false;
        }

        /// <summary>
        /// Uses the same rounding as CheckOrientation and maps zero to None. Anything else, such as
        /// a diagonal, is logged and falls back to Forward, and that is the value WriteData then
        /// saves.
        /// </summary>
        public static Orientation OrientationForVector(Vector3 orientation) {
            orientation = new Vector3(Mathf.Round(orientation.x),
                                         Mathf.Round(orientation.y),
                                         Mathf.Round(orientation.z));
            if (orientation == Vector3.forward)
            {
                return Orientation.Forward;
            }
            else
                if (orientation == Vector3.back)
            {
                return Orientation.Back;
            }
            else
                if (orientation == Vector3.left)
            {
                return Orientation.Left;
            }
            else
                if (orientation == Vector3.right)
            {
                return Orientation.Right;
            }
            else
                if (orientation == Vector3.up)
            {
                return Orientation.Up;
            }
            else
                if (orientation == Vector3.down)
            {
                return Orientation.Down;
            }
            else
                if (orientation == Vector3.zero)
            {
                return Orientation.None;
            }

            Debug.LogError("BAD VECTOR: " + orientation);
            return Orientation.Forward;
        }

        public LifeBlockData Data {
			get { return data; }
		}

        /// <summary>
        /// Appends this node to the parent's children and takes the parent's root. It does not
        /// remove the node from an earlier parent's list, so call DetachFromParent first when
        /// moving a block.
        /// </summary>
        public void AttachToParent(
            LifeBlockModel parent,
            Vector3 orientation,
            int rotationAroundOrientation,
            Vector3 offset,
            int limbNode = 255)
        {
            this.orientation = orientation;
            this.rotationAroundOrientation = rotationAroundOrientation;
            this.parent = parent;
            offsetFromParentToChildLocal = offset;
            this.parent.Children.Add(this);
            root = parent.root;
            // The count is taken after this node has been added, so it includes this node and its
            // own subtree. Example: a root holding one leaf, given a second leaf, gives that leaf
            // index 3, while its pre-order position is 2. ReassignIndexies renumbers from 0 when a
            // contiguous order is needed.
            index = root.GetBlocksInChain().Count;
            this.limbNode = limbNode;
        }

		public void AttachToParent(LifeBlockModel parent, Orientation orientation, int rotationAroundOrientation, Vector3 offset, int limbNode = 255) {

            Vector3 orientationVector = VectorForOrientation(orientation);

            AttachToParent(parent, orientationVector, rotationAroundOrientation, offset, limbNode);
		}

		/// <summary>
		/// Removes the link in both directions but keeps root and index. The detached subtree still
		/// refers to its old root until it is attached again.
		/// </summary>
		public void DetachFromParent()
        {
			if (parent != null)
            {
                if (parent.Children.Contains(this))
                {
                    parent.Children.Remove(this);
                }

				parent = null;
			}
		}

        /// <summary>
        /// Adds the child without touching its root or index. ReadData relies on this because those
        /// values come from the stream.
        /// </summary>
        private void AddChild(LifeBlockModel child)
        {
			children.Add (child);
		}

		/// <summary>
		/// Null entries in a child list are skipped. The result is a new list, so editing it leaves
		/// the tree unchanged.
		/// </summary>
		public List<LifeBlockModel> GetBlocksInChain()
        {
            List<LifeBlockModel> blocks = new List<LifeBlockModel>();
			blocks.Add (this);

			foreach(LifeBlockModel child in Children) {
				if (child != null) {
					blocks.AddRange (child.GetBlocksInChain());
				}
			}

            return blocks;
		}

        /// <summary>
        /// Searches the whole tree from root, not only this node's descendants. Returns the first
        /// match in pre-order, or null when no block has that index.
        /// </summary>
        public LifeBlockModel ChildWithIndex(int index)
        {
            foreach (LifeBlockModel block in root.GetBlocksInChain ())
            {
                if (block.index == index)
                {
                    return block;
                }
            }
            return null;
        }

		/// <summary>
		/// Numbers this node's subtree 0, 1, 2 and so on in pre-order. When called on the root,
		/// every index becomes unique and equals the block's position in GetBlocksInChain.
		/// </summary>
		public void ReassignIndexies() {
			List<LifeBlockModel> blocks = GetBlocksInChain ();
			
			int i = 0;
			foreach (LifeBlockModel block in blocks) {
				block.index = i++;
			}
		}

        /// <summary>
        /// Each record is 21 bytes: a UInt16 id, a byte orientation, a UInt16 index, three floats
        /// for the offset, a byte limb node, a byte rotation and a UInt16 child count. Each child's
        /// record follows immediately after. The casts keep only the low bits, so an index above
        /// 65535 or a rotation above 255 wraps.
        /// </summary>
        public static void WriteData(LifeBlockModel toWrite, BinaryWriter writer) {
			writer.Write((UInt16)toWrite.Data.HashId);
			writer.Write((byte)OrientationForVector (toWrite.orientation));
			writer.Write((UInt16)toWrite.index);
			writer.Write(toWrite.offsetFromParentToChildLocal.x);
			writer.Write(toWrite.offsetFromParentToChildLocal.y);
            writer.Write(toWrite.offsetFromParentToChildLocal.z);
            writer.Write((byte)toWrite.limbNode);
            writer.Write((byte)toWrite.rotationAroundOrientation);
			writer.Write((UInt16)toWrite.Children.Count);

			foreach (LifeBlockModel child in toWrite.Children) {
				WriteData (child, writer);
			}
		}


		/// <summary>
		/// Reads the fields in exactly WriteData's order. The top call passes null, so the first
		/// block becomes the root and that same root is handed to every descendant. Children are
		/// linked with AddChild so the saved indices are kept.
		/// </summary>
		public static LifeBlockModel ReadData(BinaryReader reader, LifeBlockModel root = null) {
			int id = reader.ReadUInt16();
			Orientation childOrientation = (Orientation)reader.ReadByte ();
			int index = reader.ReadUInt16 ();
			float offsetX = reader.ReadSingle ();
			float offsetY = reader.ReadSingle ();
			float offsetZ = reader.ReadSingle ();
            Vector3 offset = new Vector3 (offsetX, offsetY, offsetZ);
			int limbNode = reader.ReadByte ();
            int rotationAroundOrientation = reader.ReadByte();
			LifeBlockModel returnBlock = new LifeBlockModel(id, childOrientation, rotationAroundOrientation, offset, root, index, limbNode);

            if(root == null)
            {
                root = returnBlock;
            }

			int nChildren = reader.ReadUInt16 ();
			for (int i = 0; i < nChildren; i++) {
				LifeBlockModel child = ReadData (reader, root);
				returnBlock.AddChild (child);
				child.parent = returnBlock;
			}

			return returnBlock;
		}

        /// <summary>
        /// The bytes cover the given block and everything below it. The block's own parent is not
        /// recorded.
        /// </summary>
        public static byte[] Serialize(LifeBlockModel toSerialize) {
			MemoryStream stream = new MemoryStream ();
			BinaryWriter writer = new BinaryWriter (stream);
			WriteData (toSerialize, writer);
			return stream.ToArray ();
		}

        public static LifeBlockModel Deserialize(byte[] toDeserialize) {
			MemoryStream stream = new MemoryStream (toDeserialize);
			BinaryReader reader = new BinaryReader (stream);
			return ReadData (reader, null);
		}

		/// <summary>
		/// Deep-copies the subtree. The top copy has no parent and is its own root, and block data
		/// is looked up again by id.
		/// </summary>
		public static LifeBlockModel Copy(LifeBlockModel toCopy) {
			LifeBlockModel copy = new LifeBlockModel (toCopy.Data.HashId);
			copy.orientation = toCopy.orientation;
			copy.rotationAroundOrientation = toCopy.rotationAroundOrientation;
			copy.index = toCopy.index;
			copy.offsetFromParentToChildLocal = toCopy.offsetFromParentToChildLocal;
			copy.limbNode = toCopy.limbNode;

			for(int i = 0; i < toCopy.Children.Count; i++) {
				LifeBlockModel child = Copy (toCopy.Children [i]);
                // AttachToParent overwrites index with a count, so the copied index is saved here
                // and written back afterwards to keep the original numbering.
                int index = child.index;
				child.AttachToParent (copy, child.orientation, child.rotationAroundOrientation, child.offsetFromParentToChildLocal, child.limbNode);
                foreach (LifeBlockModel block in child.GetBlocksInChain ()) block.root = copy.root;
                child.index = index;
			}

			return copy;
		}
    }
}
