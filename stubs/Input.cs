// Stand-in for the PlayStation Mobile SDK: the gamepad and SystemEvents, driven by commands on standard input.
using System;
using System.Collections.Generic;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons
	{
		None = 0,
		Left = 1 << 0,
		Up = 1 << 1,
		Right = 1 << 2,
		Down = 1 << 3,
		Square = 1 << 4,
		Cross = 1 << 5,
		Circle = 1 << 6,
		Triangle = 1 << 7,
		L = 1 << 8,
		R = 1 << 9,
		Start = 1 << 10,
		Select = 1 << 11
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public struct ButtonState
	{
		public bool Down;
		public bool Press;
	}

	public class GamePad
	{
		public ButtonState Cross, Circle, Triangle, Square, L, R, Up, Down, Left, Right, Start, Select;
		public Vector2 AnalogLeft;
		private GamePadButtons _previous;

		public void SetDown(GamePadButtons buttons)
		{
			Cross = State(buttons, GamePadButtons.Cross);
			Circle = State(buttons, GamePadButtons.Circle);
			Triangle = State(buttons, GamePadButtons.Triangle);
			Square = State(buttons, GamePadButtons.Square);
			L = State(buttons, GamePadButtons.L);
			R = State(buttons, GamePadButtons.R);
			Up = State(buttons, GamePadButtons.Up);
			Down = State(buttons, GamePadButtons.Down);
			Left = State(buttons, GamePadButtons.Left);
			Right = State(buttons, GamePadButtons.Right);
			Start = State(buttons, GamePadButtons.Start);
			Select = State(buttons, GamePadButtons.Select);
			_previous = buttons;
		}

		private ButtonState State(GamePadButtons buttons, GamePadButtons button)
		{
			ButtonState state;
			state.Down = (buttons & button) != 0;
			state.Press = state.Down && (_previous & button) == 0;
			return state;
		}
	}

	public static class Input2
	{
		public static readonly GamePad GamePad0 = new GamePad();
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		private static readonly Queue<string> _lines = new Queue<string>();
		private static bool _endOfInput;
		private static Thread _reader;
		private static GamePadButtons _held;
		private static int _heldFrames;

		/// <summary>
		/// Unlike the SDK call, which only handles system events, this also starts a standard-input
		/// reader once and takes queued commands until one holds buttons for some frames. It then
		/// sets GamePad0 for this frame, and end of input acts as quit.
		/// </summary>
		public static void CheckEvents()
		{
			if (_reader == null)
			{
				_reader = new Thread(ReadInput);
				_reader.IsBackground = true;
				_reader.Start();
			}
			while (_heldFrames == 0)
			{
				string line;
				lock (_lines)
				{
					if (_lines.Count > 0)
					{
						line = _lines.Dequeue();
					}
					else if (_endOfInput)
					{
						line = "quit";
					}
					else
					{
						break;
					}
				}
				if (line.Trim().Length > 0)
				{
					Parse(line.Trim());
				}
			}
			if (_heldFrames > 0)
			{
				_heldFrames--;
				Input2.GamePad0.SetDown(_held);
			}
			else
			{
				Input2.GamePad0.SetDown(GamePadButtons.None);
			}
		}

		private static void ReadInput()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				lock (_lines)
				{
					_lines.Enqueue(line);
				}
			}
			lock (_lines)
			{
				_endOfInput = true;
			}
		}

		private static void Parse(string line)
		{
			// A command is quit, "wait N", or button names joined by + with an optional frame
			// count, as in cross+left 3. A missing count means one frame.
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 1 && words[0].Equals("quit", StringComparison.OrdinalIgnoreCase))
			{
				Console.Out.Flush();
				System.Environment.Exit(0);
			}
			int frames = 1;
			GamePadButtons buttons = GamePadButtons.None;
			bool ok = words.Length >= 1 && words.Length <= 2;
			if (ok && words.Length == 2)
			{
				ok = int.TryParse(words[1], out frames) && frames >= 0;
			}
			if (ok && words[0].Equals("wait", StringComparison.OrdinalIgnoreCase))
			{
				ok = words.Length == 2;
			}
			else if (ok)
			{
				foreach (string name in words[0].Split('+'))
				{
					GamePadButtons button = ButtonNamed(name);
					ok = ok && button != GamePadButtons.None;
					buttons |= button;
				}
			}
			if (!ok)
			{
				Console.Error.WriteLine("input: unknown command: " + line);
				return;
			}
			_held = buttons;
			_heldFrames = frames;
		}

		private static GamePadButtons ButtonNamed(string name)
		{
			foreach (GamePadButtons button in Enum.GetValues(typeof(GamePadButtons)))
			{
				if (button != GamePadButtons.None && button.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return button;
				}
			}
			return GamePadButtons.None;
		}
	}
}
