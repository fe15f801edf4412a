// Stand-in for UnityEngine.Physics: scene queries (raycasts, sphere casts, overlaps, linecasts) against the enabled
// colliders of active objects, and the fixed-step simulation (rigid bodies, trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
		static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
		public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
		public static bool queriesHitTriggers = true;

		internal static readonly List<Collider> s_Colliders = new List<Collider>();
		// the live colliders (enabled, on active objects), rebuilt after a collider, an activation or a parent changes:
		// pooled inactive objects hold most colliders and are skipped without being looked at
		internal static bool s_ActiveDirty = true;
		static readonly List<Collider> s_Active = new List<Collider>();
		internal static List<Collider> Active()
		{
			if (s_ActiveDirty)
			{
				s_ActiveDirty = false;
				s_Active.Clear();
				foreach (Collider c in s_Colliders) if (c.Live) s_Active.Add(c);
			}
			return s_Active;
		}
		internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
		// pairs of colliders by Key (their instance ids)
		static readonly HashSet<long> s_Ignored = new HashSet<long>();
		static Dictionary<long, Contact> s_Triggers = new Dictionary<long, Contact>();
		static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();
		static Dictionary<long, Contact> s_NewContacts = new Dictionary<long, Contact>();

		internal struct Contact { public Collider a, b; public Vector3 point, normal, relVel; public float separation; }

		internal class Entry
		{
			public Collider c; public Shape s; public Rigidbody rb, root; public int mark;
			public Vector3 Velocity
			{
				get
				{
					if (rb != null) return rb.isKinematic ? rb.m_KinematicVelocity : rb.m_Velocity;
					CharacterController cc = c as CharacterController;
					return cc != null ? cc.velocity : Vector3.zero;
				}
			}
		}

		static void Hook() { EngineLoop.FixedStepEnded -= Step; EngineLoop.FixedStepEnded += Step; }
		internal static void Register(Collider c) { s_Colliders.Add(c); s_ActiveDirty = true; Hook(); }
		internal static void Unregister(Collider c)
		{
			s_Colliders.Remove(c);
			s_ActiveDirty = true;
			int id = c.GetInstanceID();
			if (s_Ignored.Count > 0) s_Ignored.RemoveWhere(k => (int)(k >> 32) == id || (int)k == id);
		}
		internal static void Register(Rigidbody rb) { s_Bodies.Add(rb); Hook(); }
		internal static void Unregister(Rigidbody rb) { s_Bodies.Remove(rb); }

		static long Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}
		static Contact Pair(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? new Contact { a = a, b = b } : new Contact { a = b, b = a }; }

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			if (ignore) s_Ignored.Add(Key(collider1, collider2)); else s_Ignored.Remove(Key(collider1, collider2));
		}

		// may these two colliders touch (solid contact or trigger)?
		internal static bool Collides(Collider a, Collider b)
		{
			return (object)a != b && (s_Ignored.Count == 0 || !s_Ignored.Contains(Key(a, b)));
		}

		static bool Accept(Collider c, int mask, QueryTriggerInteraction q)
		{
			if (c.m_GameObject == null || (mask & (1 << c.m_GameObject.layer)) == 0) return false;
			if (c.isTrigger && !(q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers))) return false;
			return c.Live;
		}

		// ---- raycasts ----
		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q, bool all)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-9f || float.IsNaN(len)) return hits;
			Vector3 d = direction / len; float t; Vector3 n, p;
			List<Collider> active = Active();
			for (int i = 0; i < active.Count; i++)
			{
				Collider c = active[i];
				if (!Accept(c, mask, q)) continue;
				Shape s = c.GetShape();
				if (radius <= 0f)
				{
					if (!s.Raycast(origin, d, maxDistance, out t, out n)) continue;
					p = origin + d * t;
				}
				else if (s.OverlapsSphere(origin, radius))
				{
					if (!all) continue;
					t = 0f; n = -d; p = Vector3.zero;
				}
				else if (!s.SphereCast(origin, d, radius, maxDistance, out t, out n, out p)) continue;
				hits.Add(new RaycastHit { m_Point = p, m_Normal = n, m_Distance = t, m_Collider = c });
			}
			return hits;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			if (hits.Count == 0) return false;
			hitInfo = hits[0];
			foreach (RaycastHit h in hits) if (h.m_Distance < hitInfo.m_Distance) hitInfo = h;
			return true;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Linecast(start, end, out h, layerMask, queryTriggerInteraction);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);
		}

		// ---- sphere casts (a sweep starting inside a collider: left out by SphereCast, distance 0 in SphereCastAll) ----
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return SphereCast(ray.origin, radius, ray.direction, out h, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}
		/// <summary>
		/// This overload, and the Ray overload above that passes its mask through, defaults to
		/// AllLayers here, so colliders on the Ignore Raycast layer are hit unless a mask is given;
		/// Unity's SphereCastAll defaults to DefaultRaycastLayers.
		/// </summary>
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, Math.Max(radius, 1e-6f), maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}

		// ---- overlaps ----
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> r = new List<Collider>();
			foreach (Collider c in Active())
				if (Accept(c, layerMask, queryTriggerInteraction) && c.GetShape().OverlapsSphere(position, radius)) r.Add(c);
			return r.ToArray();
		}

		// ---- simulation (EngineLoop.FixedStepEnded) ----
		internal static List<Entry> World()
		{
			List<Entry> w = new List<Entry>();
			foreach (Collider c in Active().ToArray())
				if (c.Live)
				{
					Rigidbody rb = c.attachedRigidbody;
					w.Add(new Entry { c = c, s = c.GetShape(), rb = rb, root = rb != null ? rb.Root() : null });
				}
			return w;
		}

		// broad phase of the fixed step: entries by 4 m cells in x and z; very large ones are always candidates
		static readonly Dictionary<long, List<Entry>> s_Cells = new Dictionary<long, List<Entry>>();
		static readonly List<Entry> s_Big = new List<Entry>();
		static List<Entry> s_World = new List<Entry>();
		static readonly Dictionary<Rigidbody, List<Entry>> s_Parts = new Dictionary<Rigidbody, List<Entry>>();
		static readonly List<Entry> s_None = new List<Entry>();

		// the colliders that move with a body (its own and those of bodies it carries)
		internal static List<Entry> Parts(Rigidbody rb) { List<Entry> l; return s_Parts.TryGetValue(rb, out l) ? l : s_None; }
		static int s_Mark;

		static bool Cells(Bounds b, out int x0, out int z0, out int x1, out int z1)
		{
			Vector3 lo = b.min / 4f, hi = b.max / 4f;
			x0 = z0 = x1 = z1 = 0;
			if (!(Math.Abs(lo.x) < 1e6f && Math.Abs(lo.z) < 1e6f && Math.Abs(hi.x) < 1e6f && Math.Abs(hi.z) < 1e6f)) return false;
			x0 = (int)Math.Floor(lo.x); z0 = (int)Math.Floor(lo.z); x1 = (int)Math.Floor(hi.x); z1 = (int)Math.Floor(hi.z);
			return (long)(x1 - x0 + 1) * (z1 - z0 + 1) <= 256;
		}

		static void Index(List<Entry> world)
		{
			s_Cells.Clear(); s_Big.Clear(); s_Parts.Clear(); s_World = world;
			int x0, z0, x1, z1; List<Entry> l;
			foreach (Entry e in world)
			{
				if (e.root != null)
				{
					if (!s_Parts.TryGetValue(e.root, out l)) s_Parts[e.root] = l = new List<Entry>();
					l.Add(e);
				}
				if (!Cells(e.s.bounds, out x0, out z0, out x1, out z1)) { s_Big.Add(e); continue; }
				for (int x = x0; x <= x1; x++)
					for (int z = z0; z <= z1; z++)
					{
						long k = ((long)x << 32) | (uint)z;
						if (!s_Cells.TryGetValue(k, out l)) s_Cells[k] = l = new List<Entry>();
						l.Add(e);
					}
			}
		}

		// entries of this step that may touch the bounds (grown by margin)
		internal static List<Entry> Near(Bounds b, float margin)
		{
			b.Expand(2f * margin);
			int x0, z0, x1, z1; List<Entry> l;
			if (!Cells(b, out x0, out z0, out x1, out z1)) return s_World;
			List<Entry> r = new List<Entry>(s_Big);
			int mark = ++s_Mark;
			for (int x = x0; x <= x1; x++)
				for (int z = z0; z <= z1; z++)
					if (s_Cells.TryGetValue(((long)x << 32) | (uint)z, out l))
						foreach (Entry e in l)
							if (e.mark != mark) { e.mark = mark; r.Add(e); }
			return r;
		}

		internal static bool Overlap(ref Shape a, ref Shape b)
		{
			Vector3 n, p;
			if (!a.bounds.Intersects(b.bounds)) return false;
			if (a.kind != Shape.Height) return a.Distance(ref b, out n, out p) <= 0f;
			return b.kind != Shape.Height && b.Distance(ref a, out n, out p) <= 0f;
		}

		static bool Acts(Entry e) { return (e.rb != null && e.rb.detectCollisions) || (e.c is CharacterController && ((CharacterController)e.c).detectCollisions); }

		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			List<Entry> world = World();
			Index(world);
			s_NewContacts = new Dictionary<long, Contact>();
			foreach (Rigidbody rb in s_Bodies.ToArray())
				if (!rb.m_Destroyed && rb.gameObject.activeInHierarchy) rb.Simulate(dt);

			// triggers: a trigger and another collider overlap, one of them with a rigid body or a character controller
			Dictionary<long, Contact> triggers = new Dictionary<long, Contact>();
			foreach (Entry t in world)
			{
				if (!t.c.isTrigger) continue;
				foreach (Entry o in Near(t.s.bounds, 1f))
				{
					if (o == t || (o.c.isTrigger && triggers.ContainsKey(Key(t.c, o.c))) || !(Acts(t) || Acts(o))) continue;
					if (t.root != null && t.root == o.root) continue;
					if (Collides(t.c, o.c) && Overlap(ref t.s, ref o.s)) triggers[Key(t.c, o.c)] = Pair(t.c, o.c);
				}
			}
			Dictionary<long, Contact> before = s_Triggers;
			s_Triggers = triggers;
			foreach (KeyValuePair<long, Contact> p in before)
				if (!triggers.ContainsKey(p.Key) && p.Value.a.Live && p.Value.b.Live) SendPair(p.Value.a, p.Value.b, "OnTriggerExit");
			foreach (KeyValuePair<long, Contact> p in triggers)
				SendPair(p.Value.a, p.Value.b, before.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter");

			// collisions found by the bodies' moves; sleeping bodies keep theirs without Stay messages
			Dictionary<long, Contact> old = s_Contacts;
			foreach (KeyValuePair<long, Contact> kv in old)
			{
				if (s_NewContacts.ContainsKey(kv.Key)) continue;
				Rigidbody ra = kv.Value.a.attachedRigidbody, rbb = kv.Value.b.attachedRigidbody;
				if (kv.Value.a.Live && kv.Value.b.Live && ((ra != null && ra.m_Sleeping) || (rbb != null && rbb.m_Sleeping)) && Collides(kv.Value.a, kv.Value.b))
					s_NewContacts[kv.Key] = kv.Value;
			}
			s_Contacts = s_NewContacts;
			foreach (KeyValuePair<long, Contact> kv in old)
				if (!s_Contacts.ContainsKey(kv.Key) && kv.Value.a.Live && kv.Value.b.Live) SendCollision(kv.Value, "OnCollisionExit");
			foreach (KeyValuePair<long, Contact> kv in s_Contacts)
			{
				if (!old.ContainsKey(kv.Key)) SendCollision(kv.Value, "OnCollisionEnter");
				else if (!IsSleeping(kv.Value)) SendCollision(kv.Value, "OnCollisionStay");
			}
		}

		static bool IsSleeping(Contact k)
		{
			Rigidbody a = k.a.attachedRigidbody, b = k.b.attachedRigidbody;
			return (a == null || a.m_Sleeping || a.isKinematic) && (b == null || b.m_Sleeping || b.isKinematic);
		}

		internal static void AddContact(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relVel, float separation)
		{
			long k = Key(self, other);
			if (s_NewContacts.ContainsKey(k)) return;
			Contact c = Pair(self, other);
			bool flip = (object)c.a != self;
			c.point = point; c.normal = flip ? -normal : normal; c.relVel = flip ? -relVel : relVel; c.separation = separation;
			s_NewContacts[k] = c;
		}

		// the message goes to each collider's object and to its rigid body's object when that is another one
		static void Send(Collider to, string message, object arg)
		{
			if (to.m_Destroyed || to.gameObject == null) return;
			Messages.Send(to.gameObject, message, arg);
			Rigidbody rb = to.attachedRigidbody;
			if (rb != null && rb.gameObject != to.gameObject && !rb.m_Destroyed) Messages.Send(rb.gameObject, message, arg);
		}

		static void SendPair(Collider a, Collider b, string message) { Send(a, message, b); Send(b, message, a); }

		/// <summary>
		/// Each Collision here carries exactly one ContactPoint per pair, the first one recorded
		/// for the pair in the step, so contacts is always a one-element array; Unity can report
		/// several contact points for one pair.
		/// </summary>
		static void SendCollision(Contact c, string message)
		{
			Send(c.a, message, new Collision { m_Collider = c.b, m_RelativeVelocity = c.relVel,
				m_Contacts = new[] { new ContactPoint { m_Point = c.point, m_Normal = c.normal, m_This = c.a, m_Other = c.b, m_Separation = c.separation } } });
			Send(c.b, message, new Collision { m_Collider = c.a, m_RelativeVelocity = -c.relVel,
				m_Contacts = new[] { new ContactPoint { m_Point = c.point, m_Normal = -c.normal, m_This = c.b, m_Other = c.a, m_Separation = c.separation } } });
		}
	}
}
