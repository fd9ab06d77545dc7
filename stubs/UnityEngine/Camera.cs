// Engine stand-in (UnityEngine replacement for running the game on .NET): cameras (nothing is rendered; the projection maths is real).
namespace UnityEngine
{
	// Looks along its transform's forward (+z) over the whole screen; perspective from
	// fieldOfView (vertical, degrees) or orthographic from orthographicSize (half height).
	// Point z values are distances along the view direction.
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		private float Aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		// Half the view's height at the given distance.
		internal float HalfHeight(float distance)
		{
			return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfH * Aspect, (position.y * 2f - 1f) * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		private Vector3 ToViewport(Vector3 position)
		{
			Vector3 local = Geometry.InverseRotate(transform.rotation, position - transform.position);
			float halfH = HalfHeight(local.z);
			if (halfH == 0f)
			{
				return new Vector3(0.5f, 0.5f, local.z);
			}
			return new Vector3(local.x / (halfH * Aspect) * 0.5f + 0.5f, local.y / halfH * 0.5f + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = ToViewport(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
	}

	public static class GeometryUtility
	{
		// The six planes around the camera's view volume, facing inwards: left, right, bottom,
		// top, near, far.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 inside = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, (n + f) * 0.5f));
			Vector3[] c = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				c[i] = camera.ViewportToWorldPoint(new Vector3(i & 1, (i >> 1) & 1, (i & 4) == 0 ? n : f));
			}
			// Corner index: bit 0 right, bit 1 top, bit 2 far.
			return new Plane[]
			{
				Facing(c[0], c[2], c[4], inside),
				Facing(c[1], c[3], c[5], inside),
				Facing(c[0], c[1], c[4], inside),
				Facing(c[2], c[3], c[6], inside),
				Facing(c[0], c[1], c[2], inside),
				Facing(c[4], c[5], c[6], inside)
			};
		}

		private static Plane Facing(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
		{
			Vector3 normal = Vector3.Cross(b - a, c - a);
			if (Vector3.Dot(normal, inside - a) < 0f)
			{
				normal = -normal;
			}
			return new Plane(normal, a);
		}
	}
}
