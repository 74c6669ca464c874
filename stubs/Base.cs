// Stand-in for the PlayStation Mobile SDK: GameEngine2D.Base maths, colours and TextureInfo.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public struct Vector2i
	{
		public int X;
		public int Y;

		public Vector2i(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	public struct TRS
	{
		public Vector2 T;
		public Vector2 R;
		public Vector2 S;

		public TRS()
		{
			T = Vector2.Zero;
			R = Vector2.UnitX;
			S = Vector2.One;
		}
	}

	public struct Matrix3
	{
		public Vector3 X;
		public Vector3 Y;
		public Vector3 Z;

		public static readonly Matrix3 Identity = new Matrix3(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

		public Matrix3(Vector3 x, Vector3 y, Vector3 z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Matrix3 TRS(Vector2 translation, Vector2 unitRotation, Vector2 scale)
		{
			return new Matrix3(new Vector3(unitRotation.X * scale.X, unitRotation.Y * scale.X, 0),
			                   new Vector3(-unitRotation.Y * scale.Y, unitRotation.X * scale.Y, 0),
			                   new Vector3(translation.X, translation.Y, 1));
		}

		public static Matrix3 Scale(Vector2 scale)
		{
			return TRS(Vector2.Zero, Vector2.UnitX, scale);
		}

		public static Matrix3 Translation(Vector2 translation)
		{
			return TRS(translation, Vector2.UnitX, Vector2.One);
		}

		private Vector3 Transform(Vector3 v)
		{
			return new Vector3(X.X * v.X + Y.X * v.Y + Z.X * v.Z, X.Y * v.X + Y.Y * v.Y + Z.Y * v.Z, X.Z * v.X + Y.Z * v.Y + Z.Z * v.Z);
		}

		public static Matrix3 operator *(Matrix3 a, Matrix3 b)
		{
			return new Matrix3(a.Transform(b.X), a.Transform(b.Y), a.Transform(b.Z));
		}

		public Vector2 TransformPoint(Vector2 p)
		{
			return Transform(new Vector3(p, 1)).Xy;
		}

		public Vector2 TransformVector(Vector2 v)
		{
			return Transform(new Vector3(v, 0)).Xy;
		}

		public Matrix4 Matrix4()
		{
			return new Sce.PlayStation.Core.Matrix4(X.X, X.Y, 0, 0, Y.X, Y.Y, 0, 0, 0, 0, 1, 0, Z.X, Z.Y, 0, 1);
		}
	}

	public static class Math
	{
		public static Vector4 UV_TransformFlipV = new Vector4(0, 1, 1, -1);

		public static float Linear(float t)
		{
			return t;
		}

		public static float PowEaseInOut(float t, float power)
		{
			if (t < 0.5f)
			{
				return 0.5f * (float)System.Math.Pow(2 * t, power);
			}
			return 1 - 0.5f * (float)System.Math.Pow(2 * (1 - t), power);
		}
	}

	public static class Colors
	{
		public static readonly Vector4 Black = new Vector4(0, 0, 0, 1);
		public static readonly Vector4 Red = new Vector4(1, 0, 0, 1);
		public static readonly Vector4 Green = new Vector4(0, 1, 0, 1);
		public static readonly Vector4 Blue = new Vector4(0, 0, 1, 1);
		public static readonly Vector4 Yellow = new Vector4(1, 1, 0, 1);
		public static readonly Vector4 Grey50 = new Vector4(0.5f, 0.5f, 0.5f, 1);
	}

	public class TextureInfo : IDisposable
	{
		public Texture2D Texture;
		public List<TRS> Tiles = new List<TRS>();

		public TextureInfo()
		{
		}

		public TextureInfo(Texture2D texture)
		{
			Texture = texture;
		}

		public void Dispose()
		{
			if (Texture != null)
			{
				Texture.Dispose();
				Texture = null;
			}
		}
	}
}
