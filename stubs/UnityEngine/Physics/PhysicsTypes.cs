// Stand-in for UnityEngine physics value types: ForceMode, RigidbodyConstraints, RigidbodyInterpolation,
// CollisionDetectionMode, CollisionFlags, QueryTriggerInteraction, RaycastHit, ContactPoint, Collision,
// ControllerColliderHit, PhysicMaterial.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
	/// <summary>
	/// Unity's CollisionDetectionMode also has ContinuousSpeculative = 3, which this stub lacks.
	/// </summary>
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
		FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

	/// <summary>
	/// Unity's RaycastHit also carries triangleIndex, textureCoord and barycentricCoordinate; this
	/// stub holds only point, normal, distance and collider.
	/// </summary>
	public struct RaycastHit
	{
		internal Vector3 m_Point, m_Normal; internal float m_Distance; internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform
		{
			get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; }
		}
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point, m_Normal; internal Collider m_This, m_Other; internal float m_Separation;
		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_This; } }
		public Collider otherCollider { get { return m_Other; } }
		public float separation { get { return m_Separation; } }
	}

	/// <summary>
	/// Unity's Collision also offers impulse, contactCount, GetContact and GetContacts; this stub
	/// exposes its contacts only through the contacts array.
	/// </summary>
	public class Collision
	{
		internal Collider m_Collider; internal Vector3 m_RelativeVelocity; internal ContactPoint[] m_Contacts;

		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform { get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
		public GameObject gameObject { get { Transform t = transform; return t != null ? t.gameObject : null; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class ControllerColliderHit
	{
		internal CharacterController m_Controller; internal Collider m_Collider;
		internal Vector3 m_Point, m_Normal, m_MoveDirection; internal float m_MoveLength;

		public CharacterController controller { get { return m_Controller; } }
		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Vector3 moveDirection { get { return m_MoveDirection; } }
		public float moveLength { get { return m_MoveLength; } }
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
		public PhysicMaterialCombine frictionCombine, bounceCombine;

		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}
}
