// Stand-in for UnityEngine.Rigidbody: forces and velocities integrated in the fixed step with gravity and drag;
// the body's colliders are pushed out of other solid colliders, losing the velocity into them (with friction and
// bounce from the PhysicMaterial). Bodies under a non-kinematic body move with it, and bodies with a joint stay
// where their transform puts them, as if held by their joints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints;
		/// <summary>
		/// interpolation and collisionDetectionMode are only stored in this stub: Simulate neither
		/// interpolates the transform nor runs Unity's continuous detection, and instead splits a
		/// fast move into at most 20 sub-steps.
		/// </summary>
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		[NonSerialized] internal Vector3 m_Velocity, m_AngularVelocity, m_KinematicVelocity;
		[NonSerialized] Vector3 m_Accel, m_DeltaV, m_AngAccel, m_DeltaW, m_LastPos, m_MovePos;
		[NonSerialized] Quaternion m_MoveRot;
		[NonSerialized] bool m_HasMovePos, m_HasMoveRot, m_HasLastPos;
		[NonSerialized] internal bool m_Sleeping;
		[NonSerialized] int m_Still;

		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; m_Sleeping = false; } }
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; m_Sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; m_Sleeping = false; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; m_Sleeping = false; } }

		public void Sleep() { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }
		public void WakeUp() { m_Sleeping = false; m_Still = 0; }
		public bool IsSleeping() { return m_Sleeping; }

		public void MovePosition(Vector3 position) { m_MovePos = position; m_HasMovePos = true; m_Sleeping = false; }
		public void MoveRotation(Quaternion rot) { m_MoveRot = rot; m_HasMoveRot = true; m_Sleeping = false; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: m_Accel += force / Math.Max(mass, 1e-6f); break;
				case ForceMode.Acceleration: m_Accel += force; break;
				case ForceMode.Impulse: m_DeltaV += force / Math.Max(mass, 1e-6f); break;
				default: m_DeltaV += force; break;
			}
			m_Sleeping = false;
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			// Torque is divided by one scalar, 0.4 × mass × the largest squared length of a
			// collider's bounds extents (at least 0.01), so every axis turns alike; Unity divides
			// by the body's per-axis inertiaTensor.
			float inertia = Inertia();
			switch (mode)
			{
				case ForceMode.Force: m_AngAccel += torque / inertia; break;
				case ForceMode.Acceleration: m_AngAccel += torque; break;
				case ForceMode.Impulse: m_DeltaW += torque / inertia; break;
				default: m_DeltaW += torque; break;
			}
			m_Sleeping = false;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		// full force at the centre, falling off linearly to nothing at radius (radius 0: no fall-off)
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 p = transform.position, from = explosionPosition - Vector3.up * upwardsModifier;
			float dist = Vector3.Distance(ClosestPoint(explosionPosition), explosionPosition);
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
			Vector3 dir = p - from;
			dir = dir.sqrMagnitude > 1e-10f ? dir.normalized : Vector3.up;
			AddForce(dir * f, mode);
		}

		Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 best = transform.position; float bd = float.PositiveInfinity;
			foreach (Collider c in GetComponentsInChildren<Collider>())
			{
				if (!c.Live || c.attachedRigidbody != this) continue;
				Vector3 q = c.GetShape().ClosestPoint(p);
				if ((q - p).sqrMagnitude < bd) { bd = (q - p).sqrMagnitude; best = q; }
			}
			return best;
		}

		float Inertia()
		{
			float r2 = 0.01f;
			foreach (Collider c in GetComponentsInChildren<Collider>())
				if (c.Live && c.attachedRigidbody == this) r2 = Math.Max(r2, c.GetShape().bounds.extents.sqrMagnitude);
			return Math.Max(mass, 1e-6f) * 0.4f * r2;
		}

		// the top non-kinematic body that carries this one (itself when none)
		internal Rigidbody Root()
		{
			Rigidbody r = this;
			if (isKinematic) return r;
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				Rigidbody p = t.GetComponent<Rigidbody>();
				if (p != null && !p.isKinematic) r = p;
			}
			return r;
		}

		void Constrain()
		{
			RigidbodyConstraints k = constraints;
			if ((k & RigidbodyConstraints.FreezePositionX) != 0) m_Velocity.x = 0f;
			if ((k & RigidbodyConstraints.FreezePositionY) != 0) m_Velocity.y = 0f;
			if ((k & RigidbodyConstraints.FreezePositionZ) != 0) m_Velocity.z = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationX) != 0) m_AngularVelocity.x = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationY) != 0) m_AngularVelocity.y = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) m_AngularVelocity.z = 0f;
			if (m_AngularVelocity.magnitude > maxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * maxAngularVelocity;
		}

		internal void Simulate(float dt)
		{
			Transform tr = transform;
			if (m_HasMovePos) { tr.position = m_MovePos; m_HasMovePos = false; }
			if (m_HasMoveRot) { tr.rotation = m_MoveRot; m_HasMoveRot = false; }
			if (isKinematic || Root() != this || GetComponent<Joint>() != null)
			{
				Vector3 p = tr.position;
				m_KinematicVelocity = m_HasLastPos ? (p - m_LastPos) / dt : Vector3.zero;
				m_LastPos = p; m_HasLastPos = true;
				m_Accel = m_DeltaV = m_AngAccel = m_DeltaW = Vector3.zero;
				Refresh();
				return;
			}
			m_HasLastPos = false;
			List<Physics.Entry> own = Physics.Parts(this).FindAll(e => !e.c.isTrigger), world = own;
			if (own.Count > 0)
			{
				Bounds area = own[0].s.bounds;
				foreach (Physics.Entry e in own) area.Encapsulate(e.s.bounds);
				world = Physics.Near(area, m_Velocity.magnitude * dt + 1f);
			}
			if (m_Sleeping)
			{
				bool touching = false; Vector3 n, pt;
				foreach (Physics.Entry e in own)
					foreach (Physics.Entry o in world)
						if (o.root != this && !o.c.isTrigger && Near(e.s.bounds, o.s.bounds) && Physics.Collides(e.c, o.c) && e.s.Distance(ref o.s, out n, out pt) < 0.02f
							&& (!useGravity || Vector3.Dot(n, -Physics.gravity.normalized) > 0.3f)) touching = true;
				if (touching || own.Count == 0) return;
				m_Sleeping = false;
			}
			m_Velocity += m_DeltaV + m_Accel * dt + (useGravity ? Physics.gravity * dt : Vector3.zero);
			m_AngularVelocity += m_DeltaW + m_AngAccel * dt;
			m_Accel = m_DeltaV = m_AngAccel = m_DeltaW = Vector3.zero;
			m_Velocity *= Mathf.Clamp01(1f - drag * dt);
			m_AngularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			Constrain();

			float w = m_AngularVelocity.magnitude;
			if (w > 1e-6f) tr.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * tr.rotation;
			float size = 0.5f;
			foreach (Physics.Entry e in own)
				size = Math.Min(size, e.s.kind == Shape.Capsule ? e.s.r : Math.Min(e.s.h.x, Math.Min(e.s.h.y, e.s.h.z)));
			int steps = Mathf.Clamp(Mathf.CeilToInt(m_Velocity.magnitude * dt / Math.Max(size, 0.02f)), 1, 20);
			bool contact = false;
			for (int i = 0; i < steps; i++)
			{
				tr.position += m_Velocity * (dt / steps);
				Constrain();
				if (Resolve(world, own)) contact = true;
			}
			Refresh();
			// In this stub a body sleeps after 11 steps in a row with contact and both squared
			// speeds under 0.01; Unity instead compares mass-normalized kinetic energy with
			// sleepThreshold.
			if (contact && m_Velocity.sqrMagnitude < 0.01f && m_AngularVelocity.sqrMagnitude < 0.01f)
			{
				if (++m_Still > 10) Sleep();
			}
			else m_Still = 0;
		}

		static bool Near(Bounds a, Bounds b) { a.Expand(0.04f); return a.Intersects(b); }

		void Refresh()
		{
			foreach (Physics.Entry e in Physics.Parts(this)) e.s = e.c.GetShape();
		}

		static float Combine(float a, float b, PhysicMaterialCombine mode)
		{
			switch (mode)
			{
				case PhysicMaterialCombine.Minimum: return Math.Min(a, b);
				case PhysicMaterialCombine.Maximum: return Math.Max(a, b);
				case PhysicMaterialCombine.Multiply: return a * b;
				default: return (a + b) * 0.5f;
			}
		}

		// pushes the body out of what it overlaps; true when it touches something
		bool Resolve(List<Physics.Entry> world, List<Physics.Entry> own)
		{
			bool touched = false; Transform tr = transform;
			for (int iter = 0; iter < 4; iter++)
			{
				bool pushed = false;
				foreach (Physics.Entry e in own)
				{
					e.s = e.c.GetShape();
					foreach (Physics.Entry o in world)
					{
						if (o.root == this || o.c.isTrigger || !Near(e.s.bounds, o.s.bounds) || !Physics.Collides(e.c, o.c)) continue;
						Vector3 n, pt;
						float d = e.s.Distance(ref o.s, out n, out pt);
						if (d > 0.01f) continue;
						touched = true;
						Vector3 rel = m_Velocity - o.Velocity;
						if (detectCollisions) Physics.AddContact(e.c, o.c, pt, n, rel, d);
						if (d < 0f) { tr.position += n * -d; e.s = e.c.GetShape(); pushed = true; }
						// a resting contact with another moving body holds like a static one; an impact shares the velocity
						bool dynamic = o.root != null && !o.root.isKinematic;
						if (dynamic && Vector3.Dot(rel, n) >= -1f) rel = m_Velocity;
						float vn = Vector3.Dot(rel, n);
						if (vn >= 0f) continue;
						PhysicMaterial ma = e.c.sharedMaterial, mb = o.c.sharedMaterial;
						// Only this collider's material chooses the combine mode, and bounce
						// applies only when closing faster than 1 m/s; Unity uses the
						// higher-priority mode of the two materials (Average < Minimum < Multiply
						// < Maximum) and a bounceThreshold that defaults to 2.
						float bounce = vn < -1f ? Combine(ma != null ? ma.bounciness : 0f, mb != null ? mb.bounciness : 0f, ma != null ? ma.bounceCombine : PhysicMaterialCombine.Average) : 0f;
						// Only dynamicFriction is read, so staticFriction has no effect in this
						// stub; Unity uses it for contacts at rest.
						float mu = Combine(ma != null ? ma.dynamicFriction : 0.6f, mb != null ? mb.dynamicFriction : 0.6f, ma != null ? ma.frictionCombine : PhysicMaterialCombine.Average);
						Rigidbody other = dynamic && vn < -1f ? o.root : null;
						float share = other != null ? other.mass / (mass + other.mass) : 1f;
						Vector3 tangent = rel - n * vn;
						m_Velocity -= n * (vn * (1f + bounce) * share);
						if (other != null) { other.m_Velocity += n * (vn * (1f + bounce) * (1f - share)); other.m_Sleeping = false; }
						float tl = tangent.magnitude;
						if (tl > 1e-6f) m_Velocity -= tangent * (Math.Min(tl, mu * -vn) / tl);
						m_AngularVelocity *= 0.9f;
					}
				}
				if (!pushed) break;
			}
			return touched;
		}

		internal override void OnEngineCreated() { Physics.Register(this); }
		internal override void OnEngineDestroyed() { Physics.Unregister(this); }
	}
}
