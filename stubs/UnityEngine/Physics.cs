// Engine stand-in (UnityEngine replacement for running the game on .NET): colliders, rigidbodies and physics queries (no simulation; queries use colliders' world bounds).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Colliders stand in for physics shapes with axis-aligned world boxes: a box collider uses its
	/// centre and size, while spheres and character controllers become upright boxes sized by their
	/// radius scaled by the largest scale axis. Physics.Active gathers the enabled colliders on
	/// active objects, and CharacterController.Move, Raycast and OverlapSphere all test against
	/// those boxes. Ignored collider pairs are kept by reference in Physics, only Move consults
	/// them, and EngineHost.Reset clears them.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The rigidbody on this object or the nearest ancestor.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		internal virtual Bounds WorldBounds()
		{
			return Geometry.WorldBox(transform, Vector3.zero, Vector3.one);
		}

		// Round shapes stay round: the largest of the given scale axes sizes the radius.
		internal Bounds RoundBounds(Vector3 center, float radius, float height, bool useY)
		{
			Vector3 scale = transform.lossyScale;
			float s = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
			if (useY)
			{
				s = Mathf.Max(s, Mathf.Abs(scale.y));
			}
			float r = radius * s;
			float h = Mathf.Max(height * Mathf.Abs(scale.y), 2f * r);
			return new Bounds(Geometry.Point(transform, center), new Vector3(2f * r, h, 2f * r));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds()
		{
			return Geometry.WorldBox(transform, center, size);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			return RoundBounds(center, radius, 0f, true);
		}
	}

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	// An upright capsule. Move slides the transform along x, then y, then z, stopping each axis at
	// the first solid collider (enabled, not a trigger, not ignored) in the way, and sends
	// OnControllerColliderHit to the object's scripts for each collider it stopped at.
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }

		// Upright whatever the rotation.
		internal override Bounds WorldBounds()
		{
			return RoundBounds(center, radius, height, false);
		}

		public CollisionFlags Move(Vector3 motion)
		{
			if (!enabled || !gameObject.activeInHierarchy)
			{
				Debug.LogWarning("CharacterController.Move called on inactive controller");
				return CollisionFlags.None;
			}
			List<Collider> solids = new List<Collider>();
			foreach (Collider c in Physics.Active())
			{
				if (c != this && !c.isTrigger && !Physics.IsIgnored(this, c) && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer))
				{
					solids.Add(c);
				}
			}
			Bounds start = bounds;
			float[] min = { start.min.x, start.min.y, start.min.z };
			float[] max = { start.max.x, start.max.y, start.max.z };
			float[] move = { motion.x, motion.y, motion.z };
			CollisionFlags flags = CollisionFlags.None;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			const float eps = 1e-4f;
			for (int axis = 0; axis < 3; axis++)
			{
				float d = move[axis];
				if (d == 0f)
				{
					continue;
				}
				Collider blocker = null;
				Bounds blockerBounds = default(Bounds);
				foreach (Collider c in solids)
				{
					Bounds b = c.bounds;
					float[] bmin = { b.min.x, b.min.y, b.min.z };
					float[] bmax = { b.max.x, b.max.y, b.max.z };
					bool across = true;
					for (int other = 0; other < 3; other++)
					{
						if (other != axis && (max[other] <= bmin[other] + eps || min[other] >= bmax[other] - eps))
						{
							across = false;
						}
					}
					if (!across)
					{
						continue;
					}
					// Only colliders wholly ahead stop the move; ones already overlapped do not.
					if (d > 0f && max[axis] <= bmin[axis] + eps && bmin[axis] - max[axis] < d)
					{
						d = Mathf.Max(bmin[axis] - max[axis], 0f);
						blocker = c;
						blockerBounds = b;
					}
					else if (d < 0f && min[axis] >= bmax[axis] - eps && bmax[axis] - min[axis] > d)
					{
						d = Mathf.Min(bmax[axis] - min[axis], 0f);
						blocker = c;
						blockerBounds = b;
					}
				}
				min[axis] += d;
				max[axis] += d;
				move[axis] = d;
				if (blocker != null)
				{
					flags |= axis != 1 ? CollisionFlags.Sides : (motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above);
					hits.Add(new ControllerColliderHit(blocker, ContactPoint(axis, motion, min, max, blockerBounds)));
				}
			}
			Vector3 delta = new Vector3(move[0], move[1], move[2]);
			transform.position = transform.position + delta;
			isGrounded = (flags & CollisionFlags.Below) != 0;
			velocity = Time.deltaTime > 0f ? delta * (1f / Time.deltaTime) : Vector3.zero;
			foreach (ControllerColliderHit hit in hits)
			{
				foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
				{
					Messages.Send(script, "OnControllerColliderHit", hit);
				}
			}
			return flags;
		}

		// The point on the blocking face nearest the controller's centre.
		private static Vector3 ContactPoint(int axis, Vector3 motion, float[] min, float[] max, Bounds b)
		{
			float[] p = new float[3];
			float[] bmin = { b.min.x, b.min.y, b.min.z };
			float[] bmax = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++)
			{
				p[i] = Mathf.Clamp((min[i] + max[i]) * 0.5f, bmin[i], bmax[i]);
			}
			float m = axis == 0 ? motion.x : axis == 1 ? motion.y : motion.z;
			p[axis] = m > 0f ? bmin[axis] : bmax[axis];
			return new Vector3(p[0], p[1], p[2]);
		}
	}

	public class ControllerColliderHit
	{
		internal ControllerColliderHit(Collider collider, Vector3 point)
		{
			this.collider = collider;
			this.point = point;
		}

		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Vector3 point { get; private set; }
	}

	// Sent by the host (as the engine would) with the other object's collider.
	public class Collision
	{
		private readonly Collider _collider;

		public Collision(Collider collider)
		{
			_collider = collider;
		}

		public GameObject gameObject { get { return _collider != null ? _collider.gameObject : null; } }
	}

	// Nothing moves it; it keeps what is set. Sleeping after Sleep() or at zero velocity, awake
	// after WakeUp() or a non-zero velocity.
	public class Rigidbody : Component
	{
		private Vector3 _velocity;
		private bool _asleep;

		public bool isKinematic { get; set; }

		public Vector3 velocity
		{
			get { return _velocity; }
			set
			{
				_velocity = value;
				if (value.x != 0f || value.y != 0f || value.z != 0f)
				{
					_asleep = false;
				}
			}
		}

		public bool IsSleeping()
		{
			return _asleep || (_velocity.x == 0f && _velocity.y == 0f && _velocity.z == 0f);
		}

		public void Sleep()
		{
			_asleep = true;
		}

		public void WakeUp()
		{
			_asleep = false;
		}
	}

	public struct RaycastHit
	{
		internal RaycastHit(Collider collider)
		{
			this.collider = collider;
		}

		public Collider collider { get; private set; }
	}

	public static class Physics
	{
		private static readonly Dictionary<object, HashSet<object>> _ignoredPairs = new Dictionary<object, HashSet<object>>(ReferenceEqualityComparer.Instance);

		// Called by EngineHost.Reset: forgets every ignored pair.
		internal static void Reset()
		{
			_ignoredPairs.Clear();
		}

		// Every enabled collider on an active object.
		internal static List<Collider> Active()
		{
			List<Collider> list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = o as Collider;
				if (c != null && c.enabled && c.gameObject.activeInHierarchy)
				{
					list.Add(c);
				}
			}
			return list;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			SetPair(collider1, collider2, ignore);
			SetPair(collider2, collider1, ignore);
		}

		private static void SetPair(object a, object b, bool ignore)
		{
			HashSet<object> set;
			if (!_ignoredPairs.TryGetValue(a, out set))
			{
				set = new HashSet<object>(ReferenceEqualityComparer.Instance);
				_ignoredPairs[a] = set;
			}
			if (ignore)
			{
				set.Add(b);
			}
			else
			{
				set.Remove(b);
			}
		}

		internal static bool IsIgnored(Collider a, Collider b)
		{
			HashSet<object> set;
			return _ignoredPairs.TryGetValue(a, out set) && set.Contains(b);
		}

		// Every layer collides with every other, as nothing turns a pair off.
		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			// In Unity the answer comes from the layer collision matrix in the project settings
			// and from Physics.IgnoreLayerCollision; this stub has neither, so Move never skips a
			// collider because of its layer.
			return false;
		}

		// The nearest collider in the mask whose world box the ray enters within distance; a
		// collider holding the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			float length = direction.magnitude;
			if (length == 0f)
			{
				return false;
			}
			float[] o = { origin.x, origin.y, origin.z };
			float[] dir = { direction.x / length, direction.y / length, direction.z / length };
			Collider nearest = null;
			float nearestT = distance;
			foreach (Collider c in Active())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				Bounds b = c.bounds;
				float[] bmin = { b.min.x, b.min.y, b.min.z };
				float[] bmax = { b.max.x, b.max.y, b.max.z };
				float enter = float.MinValue, exit = float.MaxValue;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (dir[i] == 0f)
					{
						miss = o[i] < bmin[i] || o[i] > bmax[i];
						continue;
					}
					float t1 = (bmin[i] - o[i]) / dir[i];
					float t2 = (bmax[i] - o[i]) / dir[i];
					enter = Mathf.Max(enter, Mathf.Min(t1, t2));
					exit = Mathf.Min(exit, Mathf.Max(t1, t2));
				}
				if (!miss && enter <= exit && enter >= 0f && enter <= nearestT)
				{
					nearest = c;
					nearestT = enter;
				}
			}
			if (nearest == null)
			{
				return false;
			}
			hitInfo = new RaycastHit(nearest);
			return true;
		}

		/// <summary>
		/// Unity tests each collider's real shape, but this stub tests only its world box, so
		/// corners count. For example, a unit sphere collider at the origin gives a box reaching to
		/// (0.5, 0.5, 0.5), and a query at (0.8, 0.8, 0.8) with radius 0.55 finds it at distance
		/// about 0.52, though the real sphere is about 0.89 away.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Active())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				Bounds b = c.bounds;
				float dx = Mathf.Max(Mathf.Max(b.min.x - position.x, 0f), position.x - b.max.x);
				float dy = Mathf.Max(Mathf.Max(b.min.y - position.y, 0f), position.y - b.max.y);
				float dz = Mathf.Max(Mathf.Max(b.min.z - position.z, 0f), position.z - b.max.z);
				if (dx * dx + dy * dy + dz * dz <= radius * radius)
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}
	}
}
