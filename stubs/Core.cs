// Stand-in for the PlayStation Mobile SDK: maths of Sce.PlayStation.Core (vectors, Matrix4, FMath).
using System;

namespace Sce.PlayStation.Core
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);
		public static readonly Vector2 One = new Vector2(1, 1);
		public static readonly Vector2 UnitX = new Vector2(1, 0);
		public static readonly Vector2 UnitY = new Vector2(0, 1);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2(float f)
		{
			X = f;
			Y = f;
		}

		public float Length()
		{
			return (float)System.Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		public Vector2 Normalize()
		{
			return this / Length();
		}

		public float Dot(Vector2 v)
		{
			return X * v.X + Y * v.Y;
		}

		public float Distance(Vector2 v)
		{
			return (this - v).Length();
		}

		public float DistanceSquared(Vector2 v)
		{
			return (this - v).LengthSquared();
		}

		public Vector2 Lerp(Vector2 v, float t)
		{
			return this + (v - this) * t;
		}

		public Vector2 Perpendicular()
		{
			return new Vector2(-Y, X);
		}

		public Vector2 Negate()
		{
			return new Vector2(-X, -Y);
		}

		public Vector2 Divide(float f)
		{
			return this / f;
		}

		public void Clamp(float min, float max, out Vector2 result)
		{
			float len = Length();
			result = len > max ? this * (max / len) : len < min ? this * (min / len) : this;
		}

		public static Vector2 Rotation(float angle)
		{
			return new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public bool Equals(Vector2 v)
		{
			return X.Equals(v.X) && Y.Equals(v.Y);
		}

		public override bool Equals(object o)
		{
			return o is Vector2 && Equals((Vector2)o);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y);
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 xy, float z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		public Vector2 Xy
		{
			get { return new Vector2(X, Y); }
		}
	}

	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
	}

	public struct Matrix4
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static readonly Matrix4 Identity = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public Matrix4(float m11, float m12, float m13, float m14,
		               float m21, float m22, float m23, float m24,
		               float m31, float m32, float m33, float m34,
		               float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix4 Translation(Vector3 t)
		{
			Matrix4 m = Identity;
			m.M41 = t.X;
			m.M42 = t.Y;
			m.M43 = t.Z;
			return m;
		}

		public static Matrix4 RotationZ(float angle)
		{
			float c = (float)System.Math.Cos(angle);
			float s = (float)System.Math.Sin(angle);
			Matrix4 m = Identity;
			m.M11 = c;
			m.M12 = s;
			m.M21 = -s;
			m.M22 = c;
			return m;
		}

		public static Matrix4 Scale(Vector3 s)
		{
			Matrix4 m = Identity;
			m.M11 = s.X;
			m.M22 = s.Y;
			m.M33 = s.Z;
			return m;
		}

		private float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			float[] x = a.ToArray();
			float[] y = b.ToArray();
			float[] r = new float[16];
			for (int col = 0; col < 4; col++)
			{
				for (int row = 0; row < 4; row++)
				{
					float sum = 0;
					for (int k = 0; k < 4; k++)
					{
						sum += x[k * 4 + row] * y[col * 4 + k];
					}
					r[col * 4 + row] = sum;
				}
			}
			return new Matrix4(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return new Vector3(M11 * p.X + M21 * p.Y + M31 * p.Z + M41,
			                   M12 * p.X + M22 * p.Y + M32 * p.Z + M42,
			                   M13 * p.X + M23 * p.Y + M33 * p.Z + M43);
		}
	}

	public static class FMath
	{
		public const float PI = (float)System.Math.PI;

		public static float Atan2(float y, float x) { return (float)System.Math.Atan2(y, x); }
		public static float Pow(float x, float y) { return (float)System.Math.Pow(x, y); }
		public static float Round(float x) { return (float)System.Math.Round(x); }
		public static float Sin(float x) { return (float)System.Math.Sin(x); }
		public static float Sqrt(float x) { return (float)System.Math.Sqrt(x); }
	}
}
