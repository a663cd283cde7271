// Stand-in for Unity's UnityEngine.Quaternion (real rotation math; Euler order z, x, y as in Unity).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		// A rotation of angle degrees around axis.
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		// Euler angles in degrees, each in 0..360.
		public Vector3 eulerAngles
		{
			get
			{
				double sinX = Math.Max(-1.0, Math.Min(1.0, 2.0 * (w * x - y * z)));
				double ax = Math.Asin(sinX);
				double ay;
				double az;
				if (Math.Abs(sinX) < 0.99999)
				{
					ay = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
					az = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
				}
				else
				{
					ay = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
					az = 0.0;
				}
				return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
			}
		}

		private static float Degrees(double radians)
		{
			double d = radians * 180.0 / Math.PI % 360.0;
			if (d < 0.0)
			{
				d += 360.0;
			}
			return d >= 359.99995 ? 0f : (float)d;
		}

		// Turns from toward to by at most maxDegreesDelta degrees, along the shorter way (spherical interpolation).
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			double dot = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w;
			if (dot < 0.0)
			{
				to = new Quaternion(-to.x, -to.y, -to.z, -to.w);
				dot = -dot;
			}
			double half = Math.Acos(Math.Min(dot, 1.0));
			double angle = half * 360.0 / Math.PI;
			if (angle < 1e-4 || maxDegreesDelta >= angle)
			{
				return to;
			}
			double t = maxDegreesDelta / angle;
			double a = Math.Sin((1.0 - t) * half) / Math.Sin(half);
			double b = Math.Sin(t * half) / Math.Sin(half);
			return new Quaternion((float)(a * from.x + b * to.x), (float)(a * from.y + b * to.y), (float)(a * from.z + b * to.z), (float)(a * from.w + b * to.w));
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
