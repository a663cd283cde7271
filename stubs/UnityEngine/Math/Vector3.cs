// Stand-in for Unity's UnityEngine.Vector3 (real 3D vector math).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1f, 1f, 1f); }
		}

		public static Vector3 right
		{
			get { return new Vector3(1f, 0f, 0f); }
		}

		public static Vector3 up
		{
			get { return new Vector3(0f, 1f, 0f); }
		}

		public static Vector3 forward
		{
			get { return new Vector3(0f, 0f, 1f); }
		}

		public static Vector3 back
		{
			get { return new Vector3(0f, 0f, -1f); }
		}

		public float magnitude
		{
			get { return Mathf.Sqrt(x * x + y * y + z * z); }
		}

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		// Angle in degrees between the two directions, 0..180.
		public static float Angle(Vector3 from, Vector3 to)
		{
			float denominator = from.magnitude * to.magnitude;
			if (denominator < 1e-15f)
			{
				return 0f;
			}
			float cos = Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f);
			return (float)Math.Acos(cos) * Mathf.Rad2Deg;
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 delta = target - current;
			float distance = delta.magnitude;
			if (distance <= maxDistanceDelta || distance == 0f)
			{
				return target;
			}
			return current + delta / distance * maxDistanceDelta;
		}

		// Mirrors the direction on the plane given by its normal.
		public static Vector3 Reflect(Vector3 direction, Vector3 normal)
		{
			return direction - 2f * Dot(normal, direction) * normal;
		}

		// Interpolates direction by angle and length linearly.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float fromLength = a.magnitude;
			float toLength = b.magnitude;
			float length = fromLength + (toLength - fromLength) * t;
			if (fromLength < 1e-6f || toLength < 1e-6f)
			{
				return a + (b - a) * t;
			}
			float angle = Angle(a, b) * Mathf.Deg2Rad;
			return TurnDirection(a / fromLength, b / toLength, angle, angle * t) * length;
		}

		// Unit direction from turned by the given radians towards the unit direction to (angle apart).
		private static Vector3 TurnDirection(Vector3 from, Vector3 to, float angle, float turn)
		{
			Vector3 axis = Cross(from, to);
			if (axis.magnitude < 1e-6f)
			{
				if (angle < 1f)
				{
					return from;
				}
				axis = Cross(from, Math.Abs(from.x) < 0.9f ? right : up);
			}
			axis = axis.normalized;
			float cos = (float)Math.Cos(turn);
			float sin = (float)Math.Sin(turn);
			return from * cos + Cross(axis, from) * sin + axis * (Dot(axis, from) * (1f - cos));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
