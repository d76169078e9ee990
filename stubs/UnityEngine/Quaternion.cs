// Stand-in for UnityEngine.Quaternion (the engine cannot be had here): real rotation math with Unity's conventions (Euler order Z, X, Y; degrees), the members that src/ and the other stand-ins call.
namespace UnityEngine
{
	public struct Quaternion
	{
		const float kEpsilon = 1e-6f;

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

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public Quaternion normalized { get { return Normalize(this); } }

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float mag = (float)System.Math.Sqrt(Dot(q, q));
			if (mag < float.Epsilon)
				return identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float sqr = Dot(q, q);
			if (sqr < float.Epsilon)
				return identity;
			return new Quaternion(-q.x / sqr, -q.y / sqr, -q.z / sqr, q.w / sqr);
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * Mathf.Deg2Rad * 0.5;
			double hy = y * Mathf.Deg2Rad * 0.5;
			double hz = z * Mathf.Deg2Rad * 0.5;
			double sx = System.Math.Sin(hx), cx = System.Math.Cos(hx);
			double sy = System.Math.Sin(hy), cy = System.Math.Cos(hy);
			double sz = System.Math.Sin(hz), cz = System.Math.Cos(hz);
			// Unity applies Z first, then X, then Y: q = qY * qX * qZ.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		static Vector3 ToEuler(Quaternion q)
		{
			q = Normalize(q);
			double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
			double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
			double m02 = 2.0 * (qx * qz + qw * qy);
			double m10 = 2.0 * (qx * qy + qw * qz);
			double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);
			double m12 = 2.0 * (qy * qz - qw * qx);
			double m20 = 2.0 * (qx * qz - qw * qy);
			double m22 = 1.0 - 2.0 * (qx * qx + qy * qy);
			double sinX = -m12;
			double ex, ey, ez;
			if (sinX >= 0.9999995)
			{
				ex = System.Math.PI * 0.5;
				ey = System.Math.Atan2(-m20, m00);
				ez = 0.0;
			}
			else if (sinX <= -0.9999995)
			{
				ex = -System.Math.PI * 0.5;
				ey = System.Math.Atan2(-m20, m00);
				ez = 0.0;
			}
			else
			{
				ex = System.Math.Asin(sinX);
				ey = System.Math.Atan2(m02, m22);
				ez = System.Math.Atan2(m10, m11);
			}
			return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
		}

		static float WrapDegrees(double radians)
		{
			float d = (float)(radians * (180.0 / System.Math.PI)) % 360f;
			if (d < 0f)
				d += 360f;
			if (d >= 360f || d == 0f)
				d = 0f;
			return d;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float mag = axis.magnitude;
			if (mag < 1e-6f)
				return identity;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)System.Math.Sin(half) / mag;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = System.Math.Min(System.Math.Abs(Dot(a, b)), 1f);
			return dot > 1f - kEpsilon ? 0f : (float)System.Math.Acos(dot) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 f = fromDirection.normalized;
			Vector3 t = toDirection.normalized;
			if (f == Vector3.zero || t == Vector3.zero)
				return identity;
			float d = Vector3.Dot(f, t);
			if (d >= 1f - kEpsilon)
				return identity;
			if (d <= -1f + kEpsilon)
			{
				Vector3 other = System.Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up;
				Vector3 axis = Vector3.Cross(f, other).normalized;
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 c = Vector3.Cross(f, t);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity silently here; Unity also returns identity but logs
			// that the viewing vector is zero.
			if (f == Vector3.zero)
				return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-12f)
				return FromToRotation(Vector3.forward, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
		{
			// Columns of the rotation matrix are r, u, f.
			float m00 = r.x, m10 = r.y, m20 = r.z;
			float m01 = u.x, m11 = u.y, m21 = u.z;
			float m02 = f.x, m12 = f.y, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = (float)System.Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)System.Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)System.Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)System.Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f)
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(
				a.x + (b.x - a.x) * t,
				a.y + (b.y - a.y) * t,
				a.z + (b.z - a.z) * t,
				a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		/// <summary>
		/// Unity exposes this as the public SlerpUnclamped; here it is private and reached only
		/// through Slerp and RotateTowards.
		/// </summary>
		static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			a = Normalize(a);
			b = Normalize(b);
			double dot = Dot(a, b);
			if (dot < 0.0)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}
			double wa, wb;
			if (dot > 0.9995)
			{
				wa = 1.0 - t;
				wb = t;
			}
			else
			{
				double theta = System.Math.Acos(System.Math.Min(dot, 1.0));
				double sin = System.Math.Sin(theta);
				wa = System.Math.Sin((1.0 - t) * theta) / sin;
				wb = System.Math.Sin(t * theta) / sin;
			}
			return Normalize(new Quaternion(
				(float)(a.x * wa + b.x * wb),
				(float)(a.y * wa + b.y * wb),
				(float)(a.z * wa + b.z * wb),
				(float)(a.w * wa + b.w * wb)));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			if (angle == 0f)
				return to;
			return SlerpUnclamped(from, to, System.Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v' = v + 2w(u x v) + 2 u x (u x v), with u = (x, y, z).
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Dot(lhs, rhs) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			if (!(other is Quaternion))
				return false;
			Quaternion q = (Quaternion)other;
			return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			System.IFormatProvider inv = System.Globalization.CultureInfo.InvariantCulture;
			return "(" + x.ToString("F5", inv) + ", " + y.ToString("F5", inv) + ", " + z.ToString("F5", inv) + ", " + w.ToString("F5", inv) + ")";
		}
	}
}
