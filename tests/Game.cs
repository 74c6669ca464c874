using System;
using System.IO;
using System.Reflection;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Xunit;
using HauntTheHouse;
using Haunter.buildings;
using SFB.audio;
using SFB.files;
using SFB.textures;
using SFB.tools;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HauntTheHouse.Tests
{
	// runs the game in this process as AppMain.Main does, a frame at a time, with the pads of a test
	public static class Game
	{
		/// <summary>
		/// Resets the static managers and seeds the random numbers with 7, so each test starts from
		/// the same state and draws the same numbers.
		/// </summary>
		public static void Start(Scene scene)
		{
			Director.Initialize(1000, 400, null);
			TextureManager.ReleaseAll();
			AudioManager.DestroyAllSounds();
			FileManager.fileSource = new FilePackage(8388608);
			BuildingPhysics.FillPool(5);
			AppMain.threadPhysics = false;
			AppMain.timeScale = 1;
			AnimationAccumulator.FrameRate = 30;
			MathsTools.rnd = new Random(7);
			// Rebuilt because RandomFloats keeps the Random it was made with.
			MathsTools.rndf = new RandomFloats(MathsTools.rnd);
			Director.Instance.RunWithScene(scene, true);
			AppMain.screenSize = new Vector2(960, 544);
			AppMain.screenScale = 1;
			AppMain.blackBars = new Node();
		}

		public static void Frame(GamePadButtons buttons = GamePadButtons.None)
		{
			// Buttons stay down only while each frame passes them; a frame given None releases
			// them.
			Input2.GamePad0.SetDown(buttons);
			Director.Instance.Update();
			Director.Instance.Render();
			AudioManager.UpdateShortSounds();
			// A fixed 1/60 s step keeps animation independent of wall-clock time.
			AnimationAccumulator.Update(1f / 60f);
		}

		public static void Frames(int count, GamePadButtons buttons = GamePadButtons.None)
		{
			for (int i = 0; i < count; i++)
			{
				Frame(buttons);
			}
		}

		// a press is a frame down and a frame up
		public static void Press(GamePadButtons buttons)
		{
			Frame(buttons);
			Frame();
		}

		// runs frames until the running scene is a T (loading scenes load on another thread)
		public static T RunUntil<T>(int maxFrames = 3000, GamePadButtons buttons = GamePadButtons.None) where T : Scene
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (Director.Instance.CurrentScene is T)
				{
					return (T)Director.Instance.CurrentScene;
				}
				Frame(buttons);
				if (Director.Instance.CurrentScene is LoadingScene)
				{
					// Sleeping lets the loading thread progress instead of the frame limit running
					// out first.
					System.Threading.Thread.Sleep(1);
				}
			}
			throw new Exception("no " + typeof(T).Name + " after " + maxFrames + " frames, running: " + Director.Instance.CurrentScene.GetType().Name);
		}

		// the player of the music that AudioManager plays, or null
		public static BgmPlayer Music
		{
			// Read by reflection, so renaming _musicPlayer makes GetField return null and this
			// getter throw.
			get { return (BgmPlayer)typeof(AudioManager).GetField("_musicPlayer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
		}

		public static void DeleteSave()
		{
			GameStats.Wipe();
		}
	}
}
