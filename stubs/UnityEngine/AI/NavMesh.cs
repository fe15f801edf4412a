// Stand-in for Unity's navigation (old namespace UnityEngine): NavMeshAgent going in a straight line to its
// destination over the ground of the terrain tiles, NavMeshObstacle (holds its values), NavMesh, NavMeshPathStatus,
// ObstacleAvoidanceType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }

	public static class NavMesh
	{
		public const int AllAreas = -1;
		public static float avoidancePredictionTime = 2f;

		// the ground (terrain surface) under a point
		internal static bool Ground(Vector3 p, out float y)
		{
			foreach (Terrain t in Terrain.activeTerrains)
			{
				if (t.terrainData == null) continue;
				Vector3 o = t.GetPosition(), s = t.terrainData.size;
				if (p.x < o.x || p.z < o.z || p.x > o.x + s.x || p.z > o.z + s.z) continue;
				y = o.y + t.SampleHeight(p);
				return true;
			}
			y = p.y;
			return false;
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public bool carving;
		public bool carveOnlyStationary = true;
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public float radius = 0.5f;
		public float height = 2f;
	}

	public class NavMeshAgent : Behaviour
	{
		static readonly List<NavMeshAgent> s_Agents = new List<NavMeshAgent>();
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float stoppingDistance;
		public bool autoBraking = true;
		public float radius = 0.5f;
		public float height = 2f;
		public float baseOffset;
		/// <summary>
		/// obstacleAvoidanceType and avoidancePriority are only held: Tick never looks at other
		/// agents, so agents here pass through each other, whereas Unity steers them apart.
		/// </summary>
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int avoidancePriority = 50;
		public int areaMask = NavMesh.AllAreas;
		public bool updatePosition = true;
		public bool updateRotation = true;

		[NonSerialized] Vector3 m_Destination, m_Next, m_Velocity;
		[NonSerialized] bool m_HasPath, m_Stopped, m_Placed;

		Vector3 Next { get { if (!m_Placed) { m_Next = OnGround(transform.position - Vector3.up * baseOffset); m_Placed = true; } return m_Next; } }
		static Vector3 OnGround(Vector3 p) { float y; NavMesh.Ground(p, out y); p.y = y; return p; }

		public Vector3 destination { get { return m_HasPath ? m_Destination : Next; } set { SetDestination(value); } }
		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled) return false;
			m_Destination = OnGround(target); m_HasPath = true;
			return true;
		}
		public bool hasPath { get { return m_HasPath; } }
		/// <summary>
		/// Always false here, since a straight line to the destination needs no computing; Unity
		/// reports true while a requested path is still being calculated.
		/// </summary>
		public bool pathPending { get { return false; } }
		public bool isOnNavMesh { get { float y; return isActiveAndEnabled && (NavMesh.Ground(Next, out y) || Terrain.activeTerrains.Length == 0); } }
		public NavMeshPathStatus pathStatus
		{
			get
			{
				float y;
				if (!isOnNavMesh) return NavMeshPathStatus.PathInvalid;
				return !m_HasPath || NavMesh.Ground(m_Destination, out y) || Terrain.activeTerrains.Length == 0 ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
			}
		}
		/// <summary>
		/// This is the straight horizontal distance to the destination, whereas Unity measures it
		/// along the corners of the path.
		/// </summary>
		public float remainingDistance { get { return m_HasPath ? Flat(m_Destination - Next).magnitude : 0f; } }
		public Vector3 nextPosition { get { return Next; } set { m_Next = OnGround(value); m_Placed = true; } }
		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public Vector3 desiredVelocity
		{
			get
			{
				if (!m_HasPath || m_Stopped || !isActiveAndEnabled) return Vector3.zero;
				Vector3 to = m_Destination - Next; float dist = Flat(to).magnitude;
				if (dist <= Math.Max(stoppingDistance, 1e-3f)) return Vector3.zero;
				float s = speed;
				if (autoBraking) s = Math.Min(s, (float)Math.Sqrt(2f * Math.Max(acceleration, 0.01f) * (dist - stoppingDistance)));
				return to.normalized * s;
			}
		}
		public bool isStopped { get { return m_Stopped; } set { m_Stopped = value; } }
		public void Stop() { m_Stopped = true; }
		public void Resume() { m_Stopped = false; }
		public void ResetPath() { m_HasPath = false; }
		public bool Warp(Vector3 newPosition)
		{
			m_Next = OnGround(newPosition); m_Placed = true; m_Velocity = Vector3.zero;
			transform.position = m_Next + Vector3.up * baseOffset;
			// Always returns true here; Unity's Warp returns false when the position cannot be
			// placed on the NavMesh.
			return true;
		}
		public void Move(Vector3 offset)
		{
			m_Next = OnGround(Next + offset);
			if (updatePosition) transform.position = m_Next + Vector3.up * baseOffset;
		}

		static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

		void Tick(float dt)
		{
			if (updatePosition) m_Next = OnGround(transform.position - Vector3.up * baseOffset);
			m_Placed = true;
			Vector3 want = desiredVelocity;
			m_Velocity = Vector3.MoveTowards(m_Velocity, want, Math.Max(acceleration, 0.01f) * dt);
			Vector3 step = m_Velocity * dt;
			if (m_HasPath && Flat(step).magnitude >= Flat(m_Destination - m_Next).magnitude && want != Vector3.zero) { m_Next = m_Destination; m_Velocity = Vector3.zero; }
			else m_Next = OnGround(m_Next + step);
			if (updatePosition) transform.position = m_Next + Vector3.up * baseOffset;
			Vector3 face = Flat(m_Velocity);
			if (updateRotation && face.sqrMagnitude > 1e-6f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(face), angularSpeed * dt);
		}

		static void UpdateAll()
		{
			float dt = Time.deltaTime;
			foreach (NavMeshAgent a in s_Agents.ToArray())
				if (!a.m_Destroyed && a.isActiveAndEnabled) a.Tick(dt);
		}

		internal override void OnEngineCreated()
		{
			s_Agents.Add(this);
			EngineLoop.UpdateEnded -= UpdateAll; EngineLoop.UpdateEnded += UpdateAll;
		}
		internal override void OnEngineDestroyed() { s_Agents.Remove(this); }
	}
}
