using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DataGen
{
	// a pak as FilePackage reads it: uint32 count, then each file's name, absolute position and length, then the files
	public class Pak
	{
		public string name;
		public List<string> names = new List<string>();
		public List<byte[]> files = new List<byte[]>();

		public Pak(string name)
		{
			this.name = name;
		}

		public void Add(string file, byte[] bytes)
		{
			if (names.Contains(file))
			{
				throw new Exception(name + ": " + file + " added twice");
			}
			names.Add(file);
			files.Add(bytes);
		}

		public void Wav(string sound)
		{
			Add(sound + ".wav", Media.Wav());
		}

		public void Mp3(string music)
		{
			Add(music + ".mp3", Media.Mp3());
		}

		public byte[] Bytes()
		{
			int header = 4;
			for (int i = 0; i < names.Count; i++)
			{
				int length = Encoding.UTF8.GetByteCount(names[i]);
				header += length + (length < 128 ? 1 : 2) + 8;
			}
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write((uint)names.Count);
			uint position = (uint)header;
			for (int i = 0; i < names.Count; i++)
			{
				writer.Write(names[i]);
				writer.Write(position);
				writer.Write((uint)files[i].Length);
				position += (uint)files[i].Length;
			}
			if (stream.Length != header)
			{
				throw new Exception(name + ": header size");
			}
			for (int i = 0; i < files.Count; i++)
			{
				writer.Write(files[i]);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}

	// a texture map: "<file>.txt" ("width height", then "x y w h name" a position) and a blank "<file>.png"
	public class Atlas
	{
		public string file;
		public List<string> names = new List<string>();
		List<int> _widths = new List<int>();
		List<int> _heights = new List<int>();

		public Atlas(string file)
		{
			this.file = file;
		}

		// the index of the position (FlAn's NORM texture index), added if new
		public int Add(string name, int w, int h)
		{
			int index = names.IndexOf(name);
			if (index >= 0)
			{
				return index;
			}
			names.Add(name);
			_widths.Add(w);
			_heights.Add(h);
			return names.Count - 1;
		}

		public int Index(string name)
		{
			int index = names.IndexOf(name);
			if (index < 0)
			{
				throw new Exception(file + " has no position " + name);
			}
			return index;
		}

		// packs the positions on shelves, 2 pixels apart, in an image of powers of two
		public void AddTo(Pak pak)
		{
			const int gap = 2;
			int widest = 0;
			long area = 0;
			for (int i = 0; i < names.Count; i++)
			{
				widest = Math.Max(widest, _widths[i] + gap);
				area += (long)(_widths[i] + gap) * (_heights[i] + gap);
			}
			int width = Pow2(Math.Max(widest, Math.Min(1024, (int)Math.Sqrt(area))));
			StringBuilder lines = new StringBuilder();
			int x = 0, y = 0, shelf = 0;
			for (int i = 0; i < names.Count; i++)
			{
				if (x + _widths[i] > width)
				{
					x = 0;
					y += shelf + gap;
					shelf = 0;
				}
				lines.Append(x + " " + y + " " + _widths[i] + " " + _heights[i] + " " + names[i] + "\n");
				x += _widths[i] + gap;
				shelf = Math.Max(shelf, _heights[i]);
			}
			int height = Pow2(y + shelf);
			pak.Add(file + ".txt", Encoding.UTF8.GetBytes(width + " " + height + "\n" + lines));
			pak.Add(file + ".png", Media.Png(width, height));
		}

		static int Pow2(int n)
		{
			int p = 16;
			while (p < n)
			{
				p *= 2;
			}
			return p;
		}
	}

	// one sprite of a layout variable's frame
	public struct Piece
	{
		public string name;
		public float x, y, sx, sy;

		public Piece(string name, float x, float y, float sx = 1, float sy = 1)
		{
			this.name = name;
			this.x = x;
			this.y = y;
			this.sx = sx;
			this.sy = sy;
		}
	}

	// a binary layout as Layout(BinaryReader) reads it: int16 scale, int16 count, then positions (1) and variables (2)
	public class LayoutWriter
	{
		public Atlas atlas;
		int _count;
		MemoryStream _items = new MemoryStream();
		BinaryWriter _writer;

		public LayoutWriter(Atlas atlas)
		{
			this.atlas = atlas;
			_writer = new BinaryWriter(_items, Encoding.UTF8);
		}

		public void Pos(string name, float x, float y, float sx = 1, float sy = 1)
		{
			_count++;
			_writer.Write((byte)1);
			Sprite(new Piece(name, x, y, sx, sy));
		}

		// frames[n] is what value n + 1 shows; the variable has as many layers as its fullest frame
		public void Var(string name, float x, float y, List<Piece[]> frames)
		{
			_count++;
			int layers = 0;
			foreach (Piece[] frame in frames)
			{
				layers = Math.Max(layers, frame.Length);
			}
			_writer.Write((byte)2);
			_writer.Write(name);
			_writer.Write(x);
			_writer.Write(y);
			_writer.Write((short)layers);
			_writer.Write((short)frames.Count);
			foreach (Piece[] frame in frames)
			{
				_writer.Write((short)frame.Length);
				foreach (Piece piece in frame)
				{
					Sprite(piece);
				}
			}
		}

		// a variable of n frames, frame k (1..n) showing the pieces make(k) gives
		public void Var(string name, float x, float y, int n, Func<int, Piece[]> make)
		{
			List<Piece[]> frames = new List<Piece[]>();
			for (int k = 1; k <= n; k++)
			{
				frames.Add(make(k));
			}
			Var(name, x, y, frames);
		}

		// a digit of Layout.SetNumber: frame 1 shows "0" ... frame 10 shows "9"
		public void Digit(string name, float x, float y)
		{
			Var(name, x, y, 10, k => new[] { new Piece("num" + (k - 1), 0, 0) });
		}

		void Sprite(Piece piece)
		{
			atlas.Index(piece.name);
			_writer.Write(piece.name);
			_writer.Write(piece.x);
			_writer.Write(piece.y);
			_writer.Write(piece.sx);
			_writer.Write(piece.sy);
			_writer.Write(1f);
			_writer.Write(0f);
		}

		public void WriteTo(BinaryWriter writer)
		{
			_writer.Flush();
			writer.Write((short)1000);
			writer.Write((short)_count);
			writer.Write(_items.ToArray());
		}

		public byte[] Bytes()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			WriteTo(writer);
			writer.Flush();
			return stream.ToArray();
		}
	}

	// a FlAn animation: the header (variables, main sequences, inner sequences, frame counts) and the body ops
	public class FlanWriter
	{
		public const int ANIM = 10000;
		public const int VARI = 20000;

		List<string> _variables = new List<string>();
		List<string> _sequences = new List<string>();
		List<string> _inner = new List<string>();
		List<string[]> _innerSequences = new List<string[]>();
		List<string> _tableNames = new List<string>();
		List<int> _tableFrames = new List<int>();
		MemoryStream _body = new MemoryStream();
		BinaryWriter _writer;

		public FlanWriter()
		{
			_writer = new BinaryWriter(_body, Encoding.UTF8);
		}

		// a variable's texture index (its sequence is written with Seq under the same name)
		public int Var(string name)
		{
			if (!_variables.Contains(name))
			{
				_variables.Add(name);
			}
			return VARI + _variables.IndexOf(name);
		}

		// an inner sequence's texture index; its first sequence is where a new player starts it
		public int Inner(string name, params string[] sequences)
		{
			_inner.Add(name);
			_innerSequences.Add(sequences);
			return ANIM + _inner.Count - 1;
		}

		// a main sequence (the first one is where a new player starts)
		public void Main(string name, int layers, int frames)
		{
			_sequences.Add(name);
			Seq(name, layers, frames, true);
		}

		// a sequence header; playable ones go in the frame-count table
		public void Seq(string name, int layers, int frames, bool playable)
		{
			if (playable)
			{
				_tableNames.Add(name);
				_tableFrames.Add(frames);
			}
			_writer.Write((byte)2);
			_writer.Write(name);
			_writer.Write((short)layers);
			_writer.Write((short)frames);
		}

		// one frame made on a layer, then copied to the next count - 1 frames
		public void Hold(int layer, int start, int count, int texture, int tx, int ty, int a = 1000, int d = 1000)
		{
			_writer.Write((byte)3);
			_writer.Write((short)layer);
			_writer.Write((byte)4);
			_writer.Write((short)start);
			_writer.Write((short)texture);
			_writer.Write((short)a);
			_writer.Write((short)0);
			_writer.Write((short)0);
			_writer.Write((short)d);
			_writer.Write((short)tx);
			_writer.Write((short)ty);
			for (int i = 1; i < count; i++)
			{
				_writer.Write((byte)5);
			}
		}

		public byte[] Bytes()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(1f);
			writer.Write(1f);
			WriteList(writer, _variables);
			WriteList(writer, _sequences);
			writer.Write((short)_inner.Count);
			for (int i = 0; i < _inner.Count; i++)
			{
				writer.Write(_inner[i]);
				WriteList(writer, new List<string>(_innerSequences[i]));
			}
			writer.Write((short)_tableNames.Count);
			for (int i = 0; i < _tableNames.Count; i++)
			{
				writer.Write(_tableNames[i]);
				writer.Write((short)_tableFrames[i]);
			}
			_writer.Flush();
			writer.Write(_body.ToArray());
			writer.Flush();
			return stream.ToArray();
		}

		static void WriteList(BinaryWriter writer, List<string> list)
		{
			writer.Write((short)list.Count);
			foreach (string s in list)
			{
				writer.Write(s);
			}
		}
	}

	// blank pictures and silent sounds
	public static class Media
	{
		static uint[] _crcTable;

		// a transparent RGBA PNG: every row is filter 0 then zeros
		public static byte[] Png(int width, int height)
		{
			MemoryStream idat = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(idat, CompressionLevel.SmallestSize, true))
			{
				byte[] row = new byte[1 + 4 * width];
				for (int y = 0; y < height; y++)
				{
					zlib.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)width);
			BigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", idat.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// 0.2 s of silence, 16-bit mono PCM at 22050 Hz
		public static byte[] Wav()
		{
			const int dataSize = 22050 / 5 * 2;
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));
			writer.Write(36 + dataSize);
			writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)1);
			writer.Write(22050);
			writer.Write(22050 * 2);
			writer.Write((short)2);
			writer.Write((short)16);
			writer.Write(Encoding.ASCII.GetBytes("data"));
			writer.Write(dataSize);
			writer.Write(new byte[dataSize]);
			writer.Flush();
			return stream.ToArray();
		}

		// four silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, mono: 417 bytes each)
		public static byte[] Mp3()
		{
			byte[] bytes = new byte[417 * 4];
			for (int i = 0; i < 4; i++)
			{
				bytes[i * 417] = 0xFF;
				bytes[i * 417 + 1] = 0xFB;
				bytes[i * 417 + 2] = 0x90;
				bytes[i * 417 + 3] = 0xC0;
			}
			return bytes;
		}

		static void Chunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[12 + data.Length];
			BigEndian(chunk, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			Array.Copy(data, 0, chunk, 8, data.Length);
			BigEndian(chunk, 8 + data.Length, Crc(chunk, 4, 4 + data.Length));
			stream.Write(chunk, 0, chunk.Length);
		}

		static void BigEndian(byte[] bytes, int at, uint value)
		{
			bytes[at] = (byte)(value >> 24);
			bytes[at + 1] = (byte)(value >> 16);
			bytes[at + 2] = (byte)(value >> 8);
			bytes[at + 3] = (byte)value;
		}

		static uint Crc(byte[] bytes, int start, int length)
		{
			if (_crcTable == null)
			{
				_crcTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					}
					_crcTable[n] = c;
				}
			}
			uint crc = 0xFFFFFFFF;
			for (int i = start; i < start + length; i++)
			{
				crc = _crcTable[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}
	}
}
