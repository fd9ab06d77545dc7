// Engine stand-in (UnityEngine replacement for running the game on .NET): renderers (they hold their materials and values; nothing is drawn).
namespace UnityEngine
{
	// World bounds come from the transform: a mesh is the unit cube, a sprite the unit quad,
	// a text mesh its laid-out text (see TextMesh).
	public class Renderer : Component
	{
		// Arrays are replaced, never written into, so a member-wise copy of the renderer never
		// changes the original's materials.
		private Material[] _materials;

		public bool enabled { get; set; } = true;

		private Material[] Shared
		{
			get
			{
				if (_materials == null)
				{
					_materials = new Material[] { new Material { name = "Default-Material" } };
				}
				return _materials;
			}
		}

		// The first read gives this renderer its own copy of the material, which later reads return.
		private Material Instance(int index)
		{
			Material m = Shared[index];
			if (m == null || m.instanceOwner == this)
			{
				return m;
			}
			Material copy = m.Copy();
			copy.instanceOwner = this;
			Material[] materials = (Material[])Shared.Clone();
			materials[index] = copy;
			_materials = materials;
			return copy;
		}

		public Material material
		{
			get { return Shared.Length > 0 ? Instance(0) : null; }
			set
			{
				Material[] materials = Shared.Length > 0 ? (Material[])Shared.Clone() : new Material[1];
				materials[0] = value;
				_materials = materials;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < Shared.Length; i++)
				{
					Instance(i);
				}
				return (Material[])Shared.Clone();
			}
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Bounds bounds
		{
			get
			{
				Vector3 center, size;
				LocalBox(out center, out size);
				return Geometry.WorldBox(transform, center, size);
			}
		}

		internal virtual void LocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = Vector3.one;
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override void LocalBox(out Vector3 center, out Vector3 size)
		{
			TextMesh text = GetComponent<TextMesh>();
			if (text != null)
			{
				text.LocalBox(out center, out size);
			}
			else
			{
				base.LocalBox(out center, out size);
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		internal override void LocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = sprite != null ? new Vector3(1f, 1f, 0f) : Vector3.zero;
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			Vector3[] positions = new Vector3[Mathf.Max(count, 0)];
			System.Array.Copy(_positions, positions, Mathf.Min(_positions.Length, positions.Length));
			_positions = positions;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= _positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			Vector3[] positions = (Vector3[])_positions.Clone();
			positions[index] = position;
			_positions = positions;
		}
	}

	// Shared box maths for renderers, colliders and cameras.
	internal static class Geometry
	{
		// The axis-aligned world box around a local box placed by the transform.
		public static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x,
					center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y,
					center.z + ((i & 4) == 0 ? -0.5f : 0.5f) * size.z);
				Vector3 w = Point(t, corner);
				min = new Vector3(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y), Mathf.Min(min.z, w.z));
				max = new Vector3(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y), Mathf.Max(max.z, w.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// A local point in world space.
		public static Vector3 Point(Transform t, Vector3 local)
		{
			Vector3 s = t.lossyScale;
			return t.position + t.rotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
		}

		public static Vector3 InverseRotate(Quaternion q, Vector3 v)
		{
			q.x = -q.x;
			q.y = -q.y;
			q.z = -q.z;
			return q * v;
		}
	}
}
