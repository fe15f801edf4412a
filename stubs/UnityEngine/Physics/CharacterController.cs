// Stand-in for UnityEngine.CharacterController: an upright capsule moved by Move in three passes (step up, slide
// sideways along what it meets, come down onto the ground), kept skinWidth away from solid colliders, with
// slopeLimit, stepOffset, collisionFlags, isGrounded, velocity and OnControllerColliderHit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		public Vector3 center;
		public float slopeLimit = 45f;
		public float stepOffset = 0.3f;
		public float skinWidth = 0.08f;
		public float minMoveDistance = 0.001f;
		public bool detectCollisions = true;

		[NonSerialized] Vector3 m_Velocity;
		[NonSerialized] CollisionFlags m_Flags;
		[NonSerialized] float m_FallSpeed;
		[NonSerialized] List<ControllerColliderHit> m_Hits = new List<ControllerColliderHit>();

		public Vector3 velocity { get { return m_Velocity; } }
		public bool isGrounded { get { return (m_Flags & CollisionFlags.Below) != 0; } }
		public CollisionFlags collisionFlags { get { return m_Flags; } }

		internal override Shape GetShape() { return CapsuleAt(transform.position); }

		Shape CapsuleAt(Vector3 pos)
		{
			Transform t = transform; Vector3 s = t.lossyScale;
			float r = radius * MaxAbs(s.x, s.z), half = Math.Max(0f, height * Math.Abs(s.y) * 0.5f - r);
			Vector3 c = pos + t.rotation * Vector3.Scale(center, s);
			return Shape.MakeCapsule(c - Vector3.up * half, c + Vector3.up * half, r);
		}

		public bool SimpleMove(Vector3 speed)
		{
			float dt = Time.deltaTime;
			m_FallSpeed = isGrounded ? Physics.gravity.y * dt : m_FallSpeed + Physics.gravity.y * dt;
			Move(new Vector3(speed.x, m_FallSpeed, speed.z) * dt);
			return isGrounded;
		}

		public CollisionFlags Move(Vector3 motion)
		{
			if (!Live || motion.magnitude < minMoveDistance) return m_Flags;
			Transform tr = transform;
			Vector3 start = tr.position, pos = start;
			float skin = Math.Max(skinWidth, 1e-3f);
			Bounds area = CapsuleAt(pos).bounds;
			area.Encapsulate(CapsuleAt(pos + motion).bounds);
			area.Expand(2f * (skin + stepOffset) + 0.1f);
			List<Physics.Entry> others = new List<Physics.Entry>();
			List<Collider> active = Physics.Active();
			for (int i = 0; i < active.Count; i++)
			{
				Collider c = active[i];
				if (c.isTrigger || !c.Live || Inside(c) || !Physics.Collides(this, c)) continue;
				Shape s = c.GetShape();
				if (s.bounds.Intersects(area)) others.Add(new Physics.Entry { c = c, s = s });
			}
			Vector3 side = new Vector3(motion.x, 0f, motion.z);
			float step = isGrounded && side.sqrMagnitude > 1e-10f ? stepOffset : 0f;
			float cosLimit = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
			// Overlap recovery runs on every move here; Unity's CharacterController has an
			// enableOverlapRecovery property that can turn it off, and this stub has no such
			// switch.
			pos = Recover(pos, others);
			Vector3 from = pos, landed;
			// the step up is taken back when it ends on a slope too steep to walk
			pos = Passes(from, motion, side, step, others, skin, cosLimit, out landed);
			if (step > 0f && landed.y > 0f && landed.y < cosLimit * 0.999f) pos = Passes(from, motion, side, 0f, others, skin, cosLimit, out landed);

			tr.position = pos;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
			foreach (ControllerColliderHit h in m_Hits.ToArray())
				if (!m_Destroyed && gameObject != null) Messages.Send(gameObject, "OnControllerColliderHit", h);
			return m_Flags;
		}

		Vector3 Passes(Vector3 pos, Vector3 motion, Vector3 side, float step, List<Physics.Entry> others, float skin, float cosLimit, out Vector3 landed)
		{
			m_Flags = CollisionFlags.None;
			m_Hits.Clear();
			landed = Vector3.zero;
			float up = Math.Max(motion.y, 0f) + step;
			Vector3 before = pos, n;
			if (up > 0f) pos = Slide(pos, Vector3.up * up, others, 1, skin, cosLimit, 0, out n);
			float climbed = pos.y - before.y - Math.Max(motion.y, 0f);
			if (side.sqrMagnitude > 0f) pos = Slide(pos, side, others, 4, skin, cosLimit, 1, out n);
			float down = Math.Max(-motion.y, 0f) + Math.Max(climbed, 0f);
			if (down > 0f) pos = Slide(pos, Vector3.down * down, others, 3, skin, cosLimit, 2, out landed);
			return pos;
		}

		bool Inside(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parent) if (t == transform) return true;
			return false;
		}

		Vector3 Recover(Vector3 pos, List<Physics.Entry> others)
		{
			for (int iter = 0; iter < 4; iter++)
			{
				bool moved = false;
				foreach (Physics.Entry o in others)
				{
					Shape me = CapsuleAt(pos); Vector3 n, p;
					float d = me.Distance(ref o.s, out n, out p);
					if (d < -1e-4f) { pos += n * -d; moved = true; }
				}
				if (!moved) break;
			}
			return pos;
		}

		// moves along motion, stopping skin short of what it meets and sliding along it; pass 0 up, 1 side, 2 down
		Vector3 Slide(Vector3 pos, Vector3 motion, List<Physics.Entry> others, int iterations, float skin, float cosLimit, int pass, out Vector3 hitNormal)
		{
			Vector3 rem = motion; hitNormal = Vector3.zero;
			for (int it = 0; it < iterations && rem.sqrMagnitude > 1e-12f; it++)
			{
				float len = rem.magnitude; Vector3 dir = rem / len;
				float best = len; Vector3 bn = Vector3.zero, bp = Vector3.zero; Collider bc = null;
				Shape me = CapsuleAt(pos);
				foreach (Physics.Entry o in others)
				{
					float t; Vector3 n, p;
					if (Sweep(me, dir, best, ref o.s, skin, out t, out n, out p) && t <= best) { best = t; bn = n; bp = p; bc = o.c; }
				}
				pos += dir * best;
				if (bc == null) break;
				hitNormal = bn;
				if (bn.y >= cosLimit * 0.999f || (pass == 2 && bn.y > 0.05f)) m_Flags |= CollisionFlags.Below;
				else m_Flags |= bn.y < -0.05f ? CollisionFlags.Above : CollisionFlags.Sides;
				m_Hits.Add(new ControllerColliderHit { m_Controller = this, m_Collider = bc, m_Point = bp, m_Normal = bn, m_MoveDirection = dir, m_MoveLength = len });
				rem = dir * (len - best);
				if (pass == 2 && bn.y >= cosLimit * 0.999f) break;
				Vector3 slideN = bn;
				if (pass == 1 && bn.y > 0f && bn.y < cosLimit) { slideN.y = 0f; slideN = slideN.normalized; }
				float into = Vector3.Dot(rem, slideN);
				if (into < 0f) rem -= slideN * into;
			}
			return pos;
		}

		// conservative advancement of the capsule along dir until it is skin away from s
		static bool Sweep(Shape me, Vector3 dir, float max, ref Shape s, float skin, out float t, out Vector3 n, out Vector3 p)
		{
			t = 0f;
			float d = me.Distance(ref s, out n, out p);
			if (d <= skin) return Vector3.Dot(dir, n) < -1e-3f;
			Bounds sweep = me.bounds; sweep.Encapsulate(Shape.MakeCapsule(me.a + dir * max, me.b + dir * max, me.r).bounds);
			sweep.Expand(2f * skin);
			if (!sweep.Intersects(s.bounds)) return false;
			for (int k = 0; k < 48; k++)
			{
				float adv = d - skin;
				if (adv < 1e-4f) return Vector3.Dot(dir, n) < 0f;
				t += adv;
				if (t > max) return false;
				Shape cur = me; cur.a += dir * t; cur.b += dir * t;
				d = cur.Distance(ref s, out n, out p);
				if (d < skin && Vector3.Dot(dir, n) >= 0f) return false;
			}
			return false;
		}
	}
}
