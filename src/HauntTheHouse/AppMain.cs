/*
 * Initializes the 2D engine, the shared file buffer and a pool of five physics objects, starts the
 * title scene, then runs a frame loop until quit is set. Each frame checks system events, updates
 * and renders the director, swaps buffers, steps short sounds, and turns the elapsed time into
 * timeScale and an animation step. Screen size and the letterbox bars are worked out after the
 * scene starts, from the context's real resolution.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using HauntTheHouse;
using Haunter;
using Haunter.buildings;
using Haunter.hud;
using Haunter.ghosts;
using Haunter.people;

using SFB.actions;
using SFB.audio;
using SFB.files;
using SFB.geom;
using SFB.layered;

namespace HauntTheHouse
{
	public class AppMain
	{
		public static bool threadPhysics = true;
		public static Vector2 screenSize;
		public static float screenScale;
		/// <summary>
		/// Volatile so that a write from the frame loop is seen by readers on other threads; a
		/// value of 1 means exactly one 60 fps frame has passed.
		/// </summary>
		public static volatile float timeScale = 1f;
		public static Node blackBars;
		
		public static void Main (string[] args)
		{			
			// 20971520 bytes is 20 MiB, given to the garbage collector as extra pressure.
			GC.AddMemoryPressure(20971520l);
			
			Director.Initialize(1000,400, null);
			Director.Instance.GL.Context.SetClearColor(0,0,0,255);
			
			// every scene loads its package into this buffer: big enough for the largest one
			FileManager.fileSource = new FilePackage(8388608);
			BuildingPhysics.FillPool(5);
			
			TitleScene scene = new TitleScene();
			
			scene.Camera.SetViewFromViewport();
			
			Director.Instance.RunWithScene(scene, true);
			
			screenSize = new Vector2( Director.Instance.GL.Context.Screen.Width, Director.Instance.GL.Context.Screen.Height);
			// Converts to a 960-wide logical screen: a 1920x1080 display gives scale 2 and
			// screenSize 960x540, so barSize is (540-544)*0.5 = -2.
			screenScale = screenSize.X/960;
			screenSize /= screenScale;
			float barSize = (screenSize.Y-544)*0.5f;
			
			blackBars = new Node();
				byte[] colour0 = new byte[4];
				colour0[3] = 255;
				// Each bar is 200 tall; the top bar's lower edge sits at screenSize.Y-barSize and
				// the bottom bar's upper edge at barSize, framing a 544-tall band.
				SFB.tools.ColourRect topBar = new SFB.tools.ColourRect(colour0, screenSize.X,200);
				topBar.Position = new Vector2(0,screenSize.Y-barSize);
				byte[] colour1 = new byte[4];
				colour1[3] = 255;
				SFB.tools.ColourRect bottomBar = new SFB.tools.ColourRect(colour1, screenSize.X,200);
				bottomBar.Position = new Vector2(0,-200+barSize);
				blackBars.AddChild(topBar);
				blackBars.AddChild(bottomBar);
			
			SFB.tools.AnimationAccumulator.FrameRate = 30;
			
			bool quit = false;
			
			DateTime t = DateTime.Now;
			long prevT = t.Ticks;
			while(!quit)
			{
				SystemEvents.CheckEvents();					
				Director.Instance.Update();
				Director.Instance.Render();
				Director.Instance.GL.Context.SwapBuffers();
				Director.Instance.PostSwap();
				
				AudioManager.UpdateShortSounds();
				
				DateTime t2 = DateTime.Now;
				// Ticks are 100 ns units, so dividing by 10,000,000 gives seconds; the 0.02 cap
				// keeps a long stall from giving a timeScale above 1.2.
				float dt = (t2.Ticks-prevT)/10000000f;
				if(dt >0.02f) dt = 0.02f;
				timeScale = dt*60;
				SFB.tools.AnimationAccumulator.Update(dt);
				// prevT is read again here, so the time spent in the accumulator update is left
				// out of the next frame's dt.
				prevT = DateTime.Now.Ticks;
			}
			
			Director.Terminate ();
		}
	}
}
