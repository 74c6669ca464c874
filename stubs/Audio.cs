// Stand-in for the PlayStation Mobile SDK: Sce.PlayStation.Core.Audio (players keep their state, nothing is heard).
using System;
using System.Diagnostics;

namespace Sce.PlayStation.Core.Audio
{
	public enum SoundStatus
	{
		Stopped,
		Playing
	}

	public class Sound : IDisposable
	{
		private byte[] _bytes;

		public Sound(byte[] bytes)
		{
			_bytes = bytes;
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer(WavSeconds(_bytes));
		}

		public void Dispose()
		{
		}

		private static double WavSeconds(byte[] b)
		{
			int byteRate = 0;
			int dataSize = 0;
			int pos = 12;
			while (b != null && pos + 8 <= b.Length)
			{
				string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
				int size = BitConverter.ToInt32(b, pos + 4);
				if (id == "fmt " && pos + 16 <= b.Length)
				{
					byteRate = BitConverter.ToInt32(b, pos + 16);
				}
				else if (id == "data")
				{
					dataSize = size;
				}
				if (size < 0)
				{
					break;
				}
				pos += 8 + size + (size & 1);
			}
			return byteRate > 0 ? (double)dataSize / byteRate : 0;
		}
	}

	public class SoundPlayer : IDisposable
	{
		private double _seconds;
		private SoundStatus _status = SoundStatus.Stopped;
		private Stopwatch _playing = new Stopwatch();

		public float Volume;
		public bool Loop;
		public float PlaybackRate = 1;
		public double Position;

		internal SoundPlayer(double seconds)
		{
			_seconds = seconds;
		}

		public SoundStatus Status
		{
			get
			{
				// Playback ends when wall-clock time passes the WAV data length, ignoring
				// PlaybackRate and Position, unlike the SDK player, whose status follows real
				// audio.
				if (_status == SoundStatus.Playing && !Loop && _playing.Elapsed.TotalSeconds >= _seconds)
				{
					_status = SoundStatus.Stopped;
				}
				return _status;
			}
		}

		public void Play()
		{
			_status = SoundStatus.Playing;
			_playing.Restart();
		}

		public void Stop()
		{
			_status = SoundStatus.Stopped;
		}

		public void Dispose()
		{
		}
	}

	public class Bgm : IDisposable
	{
		private byte[] _bytes;

		public Bgm(byte[] bytes)
		{
			_bytes = bytes;
		}

		public BgmPlayer CreatePlayer()
		{
			return new BgmPlayer();
		}

		public void Dispose()
		{
		}
	}

	public class BgmPlayer : IDisposable
	{
		public float Volume;
		public bool Loop;

		internal BgmPlayer()
		{
		}

		/// <summary>
		/// Empty, so no music plays, unlike the SDK player.
		/// </summary>
		public void Play()
		{
		}

		public void Stop()
		{
		}

		public void Dispose()
		{
		}
	}
}
