// Stand-in part of UnityEngine physics (internal): world-space collision shapes (capsule/sphere, oriented box,
// height field) with ray, sphere-sweep, closest-point and contact tests.
using System;

namespace UnityEngine
{
	internal struct Shape
	{
		public const int Capsule = 0, Box = 1, Height = 2;
		public int kind;
		public Vector3 a, b; public float r;          // capsule segment and radius (a sphere when a == b)
		public Vector3 c, ax, ay, az, h;              // box centre, unit axes, half extents
		public TerrainData td; public Vector3 tpos;   // height field: data and corner position
		public Bounds bounds;

		public static Shape MakeCapsule(Vector3 a, Vector3 b, float r)
		{
			Shape s = new Shape { kind = Capsule, a = a, b = b, r = r };
			s.bounds.SetMinMax(Vector3.Min(a, b) - new Vector3(r, r, r), Vector3.Max(a, b) + new Vector3(r, r, r));
			return s;
		}

		public static Shape MakeBox(Vector3 c, Quaternion rot, Vector3 half)
		{
			Shape s = new Shape { kind = Box, c = c, ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward, h = half };
			Vector3 e = new Vector3(Math.Abs(s.ax.x) * half.x + Math.Abs(s.ay.x) * half.y + Math.Abs(s.az.x) * half.z,
				Math.Abs(s.ax.y) * half.x + Math.Abs(s.ay.y) * half.y + Math.Abs(s.az.y) * half.z,
				Math.Abs(s.ax.z) * half.x + Math.Abs(s.ay.z) * half.y + Math.Abs(s.az.z) * half.z);
			s.bounds = new Bounds(c, e * 2f);
			return s;
		}

		public static Shape MakeHeight(TerrainData td, Vector3 pos)
		{
			Shape s = new Shape { kind = Height, td = td, tpos = pos };
			float lo, hi; td.HeightRange(out lo, out hi);
			// solid below its surface, like a terrain collider: what ends up under the ground is pushed out on top
			s.bounds.SetMinMax(pos + new Vector3(0f, lo - 10f, 0f), pos + new Vector3(td.size.x, hi, td.size.z));
			return s;
		}

		Vector3 Axis(int i) { return i == 0 ? ax : i == 1 ? ay : az; }
		Vector3 Local(Vector3 p) { Vector3 d = p - c; return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)); }
		Vector3 World(Vector3 l) { return c + ax * l.x + ay * l.y + az * l.z; }

		// Height field surface at (x, z); false outside the tile.
		public bool Surface(float x, float z, out float y, out Vector3 n)
		{
			float u = (x - tpos.x) / td.size.x, v = (z - tpos.z) / td.size.z;
			y = 0f; n = Vector3.up;
			if (!(u >= 0f && u <= 1f && v >= 0f && v <= 1f)) return false;
			y = tpos.y + td.GetInterpolatedHeight(u, v);
			n = td.GetInterpolatedNormal(u, v);
			return true;
		}

		public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a; float l = ab.sqrMagnitude;
			if (l < 1e-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
		}

		public Vector3 ClosestPoint(Vector3 p)
		{
			if (kind == Capsule)
			{
				Vector3 q = ClosestOnSegment(p, a, b), v = p - q; float d = v.magnitude;
				return d <= r ? p : q + v * (r / d);
			}
			if (kind == Box)
			{
				Vector3 l = Local(p);
				return World(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
			}
			float x = Mathf.Clamp(p.x, tpos.x, tpos.x + td.size.x), z = Mathf.Clamp(p.z, tpos.z, tpos.z + td.size.z), y; Vector3 n;
			Surface(x, z, out y, out n);
			return x == p.x && z == p.z && p.y <= y ? p : new Vector3(x, y, z);
		}

		public bool OverlapsSphere(Vector3 p, float radius) { return (ClosestPoint(p) - p).sqrMagnitude <= radius * radius; }

		// ---- rays (d is a unit direction; a ray starting inside a shape does not hit it, as in Unity) ----
		public bool Raycast(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
		{
			n = Vector3.zero;
			if (kind == Capsule)
			{
				if (!RayCapsule(o, d, a, b, r, out t) || t > max) return false;
				n = (o + d * t - ClosestOnSegment(o + d * t, a, b)).normalized;
				return true;
			}
			if (kind == Box)
			{
				int axis; float sign;
				if (!RayBox(Local(o), new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)), h, out t, out axis, out sign) || t > max) return false;
				n = Axis(axis) * sign;
				return true;
			}
			return RayHeight(o, d, max, out t, out n);
		}

		static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			Vector3 oc = o - c; float B = Vector3.Dot(oc, d), C = oc.sqrMagnitude - r * r, disc = B * B - C;
			t = disc >= 0f ? -B - (float)Math.Sqrt(disc) : -1f;
			return C > 0f && t >= 0f;
		}

		internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
		{
			t = float.PositiveInfinity; float ts;
			Vector3 ba = b - a; float L = ba.magnitude;
			if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
			if (RaySphere(o, d, a, r, out ts)) t = ts;
			if (L > 1e-6f && RaySphere(o, d, b, r, out ts) && ts < t) t = ts;
			if (L > 1e-6f)
			{
				Vector3 u = ba / L, oa = o - a, dp = d - u * Vector3.Dot(d, u), op = oa - u * Vector3.Dot(oa, u);
				float A = dp.sqrMagnitude, B = Vector3.Dot(dp, op), C = op.sqrMagnitude - r * r, disc = B * B - A * C;
				if (A > 1e-12f && disc >= 0f)
				{
					float tc = (-B - (float)Math.Sqrt(disc)) / A, s = Vector3.Dot(oa + d * tc, u);
					if (tc >= 0f && s >= 0f && s <= L && tc < t) t = tc;
				}
			}
			return t < float.PositiveInfinity;
		}

		// Slab test in the box's own frame: o and d local, half extents h.
		static bool RayBox(Vector3 o, Vector3 d, Vector3 h, out float t, out int axis, out float sign)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; axis = 0; sign = 1f; t = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < -h[i] || o[i] > h[i]) return false; continue; }
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = d[i] > 0f ? -1f : 1f; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			t = tmin;
			return true;
		}

		bool RayHeight(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
		{
			t = 0f; n = Vector3.up;
			Bounds bb = bounds; bb.Expand(0.02f);
			float t0 = 0f, end = max; Vector3 lo3 = bb.min, hi3 = bb.max;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo3[i] || o[i] > hi3[i]) return false; continue; }
				float t1 = (lo3[i] - o[i]) / d[i], t2 = (hi3[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				t0 = Math.Max(t0, t1); end = Math.Min(end, t2);
			}
			if (t0 > end) return false;
			float cell = Math.Min(td.size.x, td.size.z) / Math.Max(1, td.heightmapResolution - 1);
			float step = Math.Max(cell * 0.5f, (end - t0) / 4096f), prev = t0, y; Vector3 nn;
			Vector3 p = o + d * t0;
			if (!Surface(p.x, p.z, out y, out nn)) y = float.NegativeInfinity;
			if (p.y < y - 1e-4f) return false;
			for (float s = t0; ; s = Math.Min(end, s + step))
			{
				p = o + d * s;
				if (Surface(p.x, p.z, out y, out nn) && p.y <= y)
				{
					float lo = prev, hi = s;
					for (int k = 0; k < 24; k++)
					{
						float m = (lo + hi) * 0.5f; Vector3 q = o + d * m;
						if (Surface(q.x, q.z, out y, out nn) && q.y <= y) hi = m; else lo = m;
					}
					t = hi; p = o + d * t; Surface(p.x, p.z, out y, out n);
					return t <= max;
				}
				prev = s;
				if (s >= end) return false;
			}
		}

		// ---- sphere sweep: centre moves from o along d; point is the touching point on this shape ----
		public bool SphereCast(Vector3 o, Vector3 d, float R, float max, out float t, out Vector3 n, out Vector3 point)
		{
			n = Vector3.zero; point = Vector3.zero; t = float.PositiveInfinity; float tt;
			if (kind == Capsule) { if (!RayCapsule(o, d, a, b, r + R, out t)) return false; }
			else if (kind == Box)
			{
				Vector3 lo = Local(o), ld = new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
				int axis; float sign;
				for (int i = 0; i < 3; i++)
				{
					Vector3 hh = h; hh[i] += R;
					if (RayBox(lo, ld, hh, out tt, out axis, out sign) && tt < t) t = tt;
				}
				for (int i = 0; i < 3; i++)
					for (int s1 = -1; s1 <= 1; s1 += 2)
						for (int s2 = -1; s2 <= 1; s2 += 2)
						{
							Vector3 p1 = Vector3.zero; int j = (i + 1) % 3, k = (i + 2) % 3;
							p1[j] = s1 * h[j]; p1[k] = s2 * h[k];
							Vector3 p2 = p1; p1[i] = -h[i]; p2[i] = h[i];
							if (RayCapsule(lo, ld, p1, p2, R, out tt) && tt < t) t = tt;
						}
				if (t == float.PositiveInfinity) return false;
			}
			else
			{
				if (!RayHeight(o - Vector3.up * R, d, max, out t, out n)) return false;
				point = o - Vector3.up * R + d * t;
				return true;
			}
			if (t > max) return false;
			Vector3 centre = o + d * t;
			point = ClosestPoint(centre);
			n = (centre - point).normalized;
			return true;
		}

		// ---- contact: distance between the surfaces of this moving shape (capsule or box) and s ----
		// Negative when they overlap; n points from s towards this shape (the way to push it out).
		public float Distance(ref Shape s, out Vector3 n, out Vector3 point)
		{
			if (kind == Capsule) return CapsuleDistance(a, b, r, ref s, out n, out point);
			if (s.kind == Capsule)
			{
				Shape me = this;
				float d = CapsuleDistance(s.a, s.b, s.r, ref me, out n, out point);
				point -= n * d; n = -n;
				return d;
			}
			if (s.kind == Box) return BoxBox(ref s, out n, out point);
			float best = float.PositiveInfinity; n = Vector3.up; point = c;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = World(new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)), nn; float y;
				if (!s.Surface(p.x, p.z, out y, out nn)) continue;
				float d = (p.y - y) * nn.y;
				if (d < best) { best = d; n = nn; point = new Vector3(p.x, y, p.z); }
			}
			return best;
		}

		static float CapsuleDistance(Vector3 a, Vector3 b, float r, ref Shape s, out Vector3 n, out Vector3 point)
		{
			n = Vector3.up; point = a;
			if (s.kind == Capsule)
			{
				Vector3 p, q; SegmentSegment(a, b, s.a, s.b, out p, out q);
				Vector3 v = p - q; float d = v.magnitude;
				n = d > 1e-6f ? v / d : (Math.Abs(Vector3.Dot((b - a).normalized, Vector3.up)) < 0.9f ? Vector3.up : Vector3.right);
				point = q + n * s.r;
				return d - r - s.r;
			}
			if (s.kind == Box)
			{
				float lo = 0f, hi = 1f;
				for (int k = 0; k < 40 && (b - a).sqrMagnitude > 1e-10f; k++)
				{
					float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
					Vector3 p1 = Vector3.LerpUnclamped(a, b, m1), p2 = Vector3.LerpUnclamped(a, b, m2);
					if ((s.ClosestPoint(p1) - p1).sqrMagnitude <= (s.ClosestPoint(p2) - p2).sqrMagnitude) hi = m2; else lo = m1;
				}
				Vector3 p = Vector3.LerpUnclamped(a, b, (lo + hi) * 0.5f), q = s.ClosestPoint(p), v = p - q;
				float d = v.magnitude;
				point = q;
				if (d > 1e-5f) { n = v / d; return d - r; }
				Vector3 la = s.Local(a), lb = s.Local(b); float best = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float smin = Math.Min(la[i], lb[i]), smax = Math.Max(la[i], lb[i]);
					float up = s.h[i] + r - smin, down = smax + r + s.h[i];
					if (up < best) { best = up; n = s.Axis(i); }
					if (down < best) { best = down; n = -s.Axis(i); }
				}
				return -best;
			}
			float bestD = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				Vector3 p = i == 0 ? a : i == 1 ? b : (a + b) * 0.5f, nn; float y;
				if (!s.Surface(p.x, p.z, out y, out nn)) continue;
				float d = (p.y - y) * nn.y - r;
				if (d < bestD) { bestD = d; n = nn; point = new Vector3(p.x, y, p.z); }
			}
			return bestD;
		}

		static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
			if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
			if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float b = Vector3.Dot(d1, d2), den = a * e - b * b;
					s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			c1 = p1 + d1 * s; c2 = p2 + d2 * t;
		}

		// Separating-axis test of two oriented boxes; the axis of least overlap gives the push.
		float BoxBox(ref Shape s, out Vector3 n, out Vector3 point)
		{
			Vector3 diff = c - s.c; float best = float.NegativeInfinity, minOverlap = float.PositiveInfinity; n = Vector3.up;
			Vector3 bestAxis = Vector3.up;
			for (int i = 0; i < 15; i++)
			{
				Vector3 L = i < 3 ? Axis(i) : i < 6 ? s.Axis(i - 3) : Vector3.Cross(Axis((i - 6) / 3), s.Axis((i - 6) % 3));
				float len = L.magnitude;
				if (len < 1e-4f) continue;
				L /= len;
				float ra = h.x * Math.Abs(Vector3.Dot(ax, L)) + h.y * Math.Abs(Vector3.Dot(ay, L)) + h.z * Math.Abs(Vector3.Dot(az, L));
				float rb = s.h.x * Math.Abs(Vector3.Dot(s.ax, L)) + s.h.y * Math.Abs(Vector3.Dot(s.ay, L)) + s.h.z * Math.Abs(Vector3.Dot(s.az, L));
				float dist = Vector3.Dot(diff, L), sep = Math.Abs(dist) - ra - rb;
				if (sep > 0f && sep > best) { best = sep; bestAxis = dist < 0f ? -L : L; }
				if (sep <= 0f && -sep < minOverlap - 1e-5f) { minOverlap = -sep; n = dist < 0f ? -L : L; }
			}
			if (best > 0f) n = bestAxis;
			point = s.ClosestPoint(ClosestPoint(s.c));
			return best > 0f ? best : -minOverlap;
		}
	}
}
