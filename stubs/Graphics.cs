// Stand-in for the PlayStation Mobile SDK: Sce.PlayStation.Core.Graphics (textures, shaders, a context that draws nothing).
using System;
using System.Diagnostics;
using System.Threading;

namespace Sce.PlayStation.Core.Graphics
{
	public enum PixelFormat
	{
		Rgba
	}

	public enum DrawMode
	{
		Lines,
		LineStrip
	}

	public enum VertexFormat
	{
		Float3
	}

	public enum BlendMode
	{
	}

	public class Texture2D : IDisposable
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public Texture2D(int width, int height, bool mipmap, PixelFormat format)
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Only the width and height are read from the PNG header, and no pixels are decoded,
		/// unlike the SDK texture.
		/// </summary>
		public Texture2D(byte[] png, bool mipmap)
		{
			ReadPngSize(png);
		}

		private void ReadPngSize(byte[] png)
		{
			Width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
			Height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
		}

		public void SetPixels(int level, byte[] pixels)
		{
		}

		public void Dispose()
		{
		}
	}

	public class ShaderProgram
	{
		public ShaderProgram(string path)
		{
		}

		public void SetUniformBinding(int index, string name)
		{
		}

		public void SetUniformValue(int index, ref Matrix4 value)
		{
		}

		public void SetUniformValue(int index, ref Vector4 value)
		{
		}
	}

	public class VertexBuffer
	{
		public VertexBuffer(int vertexCount, params VertexFormat[] formats)
		{
		}

		public void SetVertices(int stream, float[] vertices)
		{
		}
	}

	public class FrameBuffer
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		internal FrameBuffer(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class GraphicsContext
	{
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		private static readonly long _frameTicks = Stopwatch.Frequency / 60;

		public FrameBuffer Screen { get; private set; }

		public GraphicsContext()
		{
			Screen = new FrameBuffer(960, 544);
		}

		public void SetClearColor(int r, int g, int b, int a)
		{
		}

		public void SetShaderProgram(ShaderProgram program)
		{
		}

		public void SetVertexBuffer(int index, VertexBuffer buffer)
		{
		}

		public void DrawArrays(DrawMode mode, int first, int count)
		{
		}

		/// <summary>
		/// Presents nothing and only sleeps until the next 1/60 s boundary of a shared clock, where
		/// the SDK swap shows the frame.
		/// </summary>
		public void SwapBuffers()
		{
			long next = (_clock.ElapsedTicks / _frameTicks + 1) * _frameTicks;
			long left;
			while ((left = next - _clock.ElapsedTicks) > 0)
			{
				Thread.Sleep((int)(left * 1000 / Stopwatch.Frequency) + 1);
			}
		}
	}
}
