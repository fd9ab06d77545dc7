// Engine stand-in (UnityEngine replacement for running the game on .NET): transforms (hierarchy, local and world TRS).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParentKeepingWorld(value); }
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates a snapshot of the children, so reparenting during a foreach still visits
			// every original child, whereas Unity's enumerator reads children live by index and
			// can skip some.
			return m_Children.ToArray().GetEnumerator();
		}

		// Set whenever this transform or a parent is moved, rotated or scaled; only the caller clears it.
		public bool hasChanged { get; set; } = true;

		void MarkChanged()
		{
			hasChanged = true;
			foreach (Transform child in m_Children)
			{
				child.MarkChanged();
			}
		}

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set
			{
				m_LocalPosition = value;
				MarkChanged();
			}
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set
			{
				m_LocalRotation = value;
				MarkChanged();
			}
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set
			{
				m_LocalScale = value;
				MarkChanged();
			}
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : Mul(m_Parent.rotation, m_LocalRotation); }
			set { localRotation = (object)m_Parent == null ? value : Mul(Inverse(m_Parent.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Scales multiply per axis down the chain with rotations in between ignored, so a rotated
		/// child under a non-uniformly scaled parent reads a different scale than in Unity.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 local = Mul(Inverse(rotation), position - this.position);
			Vector3 scale = lossyScale;
			return new Vector3(Div(local.x, scale.x), Div(local.y, scale.y), Div(local.z, scale.z));
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = Mul(m_LocalRotation, AngleAxis(angle, axis));
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = Mul(m_LocalRotation, Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle)));
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			// The point is scaled by the per-axis lossyScale and then rotated, so under a rotated,
			// non-uniformly scaled hierarchy the world point differs from Unity's matrix result.
			return position + Mul(rotation, Scale(lossyScale, point));
		}

		void SetParentKeepingWorld(Transform newParent)
		{
			if (ReferenceEquals(newParent, m_Parent))
			{
				return;
			}
			for (Transform t = newParent; (object)t != null; t = t.m_Parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Cannot make " + name + " a child of its own descendant " + newParent.name);
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			AttachTo(newParent);
			position = worldPosition;
			rotation = worldRotation;
			if ((object)newParent != null)
			{
				Vector3 parentScale = newParent.lossyScale;
				localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
				gameObject.SetAsset(newParent.gameObject.m_IsAsset);
			}
			else
			{
				localScale = worldScale;
			}
			gameObject.RefreshActiveState();
		}

		// Links into the hierarchy without touching local values or sending messages.
		internal void AttachTo(Transform newParent)
		{
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = newParent;
			if ((object)newParent != null)
			{
				newParent.m_Children.Add(this);
			}
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Quaternion Make(float x, float y, float z, float w)
		{
			Quaternion q = default(Quaternion);
			q.x = x;
			q.y = y;
			q.z = z;
			q.w = w;
			return q;
		}

		static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return Make(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f)
			{
				return Quaternion.identity;
			}
			return Make(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		static Vector3 Mul(Quaternion q, Vector3 v)
		{
			// v' = v + 2w(u x v) + 2(u x (u x v)), u = (x, y, z)
			float cx = q.y * v.z - q.z * v.y;
			float cy = q.z * v.x - q.x * v.z;
			float cz = q.x * v.y - q.y * v.x;
			float ccx = q.y * cz - q.z * cy;
			float ccy = q.z * cx - q.x * cz;
			float ccz = q.x * cy - q.y * cx;
			return new Vector3(v.x + 2f * (q.w * cx + ccx), v.y + 2f * (q.w * cy + ccy), v.z + 2f * (q.w * cz + ccz));
		}

		static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float length = (float)System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			if (length == 0f)
			{
				return Quaternion.identity;
			}
			float half = angle * (float)System.Math.PI / 360f;
			float s = (float)System.Math.Sin(half) / length;
			return Make(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
		}
	}
}
