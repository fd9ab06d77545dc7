// Engine stand-in (UnityEngine replacement for running the game on .NET): plane as unit normal and distance.
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			_normal = inNormal.normalized;
			_distance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			_normal = Vector3.Cross(b - a, c - a).normalized;
			_distance = -Vector3.Dot(_normal, a);
		}

		public Vector3 normal
		{
			get { return _normal; }
			set { _normal = value; }
		}

		public float distance
		{
			get { return _distance; }
			set { _distance = value; }
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(_normal, point) + _distance;
		}

		public bool GetSide(Vector3 point)
		{
			return GetDistanceToPoint(point) > 0f;
		}
	}
}
