// Stand-in for UnityEngine.Joint, HingeJoint, FixedJoint and SpringJoint: they hold their values (connectedBody,
// anchors, axis, break limits, spring) and do not constrain the bodies.
using System;

namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 connectedAnchor;
		public Vector3 axis = Vector3.right;
		public bool autoConfigureConnectedAnchor = true;
		public float breakForce = float.PositiveInfinity;
		public float breakTorque = float.PositiveInfinity;
		public bool enableCollision;
	}

	public class HingeJoint : Joint
	{
		public bool useSpring, useMotor, useLimits;
	}

	public class FixedJoint : Joint { }

	public class SpringJoint : Joint
	{
		public float spring = 10f, damper = 0.2f, minDistance, maxDistance, tolerance = 0.025f;
	}
}
