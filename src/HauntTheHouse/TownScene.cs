/*
 * Loads and tears down the town scene that hosts the haunted buildings, and runs the iris
 * transitions between buildings and to the ending. Load reads the data, texture, voice, music,
 * sound and image packages, builds the five buildings into the BuildingManager statics and sets up
 * the camera and HUD layout, then sets hasLoaded so updates may begin. OnExit releases the same
 * resources in roughly reverse order. SetBuilding either swaps at once on startup or saves its
 * arguments, disables updates and plays an iris-out whose callback swaps and irises back in.
 * IrisToNextScene follows the same pattern to compute final stats and replace the scene.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.core;
using SFB.memory;
using SFB.tools;
using SFB.files;
using SFB.layout;
using SFB.textures;
using SFB.anim;
using SFB.geom;
using SFB.audio;
using Haunter.people;
using Haunter.hud;
using Haunter.buildings;
using Haunter.ghosts;
using Sce.PlayStation.Core.Graphics;

namespace HauntTheHouse
{
	/// <summary>
	/// Scene whose heavy loading happens in Load rather than the constructor, with hasLoaded
	/// reporting when it is finished.
	/// </summary>
	public class LoadableScene : Scene
	{
		/// <summary>
		/// Volatile because Load writes it and the update thread reads it, so the write must become
		/// visible across threads.
		/// </summary>
		public volatile bool hasLoaded = false; // update thread should check if ready

		public LoadableScene ()
		{
		}
		
		public virtual void Load(object p)
		{
		}
	}
	
	public partial class TownScene : LoadableScene
	{
		public Vector2 screenSize;
		public float screenScale;

		// game components
		public HUD hud;
		public GameCam camera;
		public Node townContainer;
		
		public SpriteUV starySky;
		protected ColourRect ground;

		public Building currentBuilding;
		
		public bool isSwitchingBuilding;
		
		Iris _iris;
		
		Building _tempBuilding;
		int _tempStartPos;
		bool _tempFromStartup;
		bool _tempFarLeft;
		bool _tempFarRight;

		bool _updateEnabled;
		
		public TownScene ()
		{		
		}

		public override void Load (object p)
		{
			// file loading
			MemoryManager.TraceMemory ("TownScene Starting");
			
			// generic items
			FileManager.fileSource.LoadPackage ("aPak/paks/datafiles.pak");
			FileManager.fileSource.CreateSounds ();
			MemoryManager.TraceMemory ("TownScene Data Files Loaded");
			
			// person, hud
			TextureManager.AddMap ("person", "people/library", false, false, false);
			TextureManager.AddMap ("hud", "hud/library", false, false, true);
			MemoryManager.TraceMemory ("TownScene People/HUD Loaded");
			
			// buildings			
			for (int a=0;a<10;a++) {
				// Copies the found flags of the first ten ghosts from GameStats into the ghost
				// manager before any building is built.
				GhostManager.instance.ghostList[a].found = GameStats.ghostsFoundLookup[a];
			}
			
			string b1bldg = "museum";
			BuildingStats b1stats = GameStats.museum;
			Rect b1rect = new Rect (-600f, -50f, 1200f, 900f);
			Vector2 b1hudBounds = new Vector2 (-455f,-320f);
			byte[] b1col = new byte[] { 0, 0, 0, 255 };
			string[] b1blackBoxes = {"instance1794"};
			
			string[] b1voices = { "Coward", "Ellen", "Nerd", "Ellen" };
			string[] b1specials = { "pharaoh", "thief" };
			BuildingManager.museum = new Building (b1bldg, b1stats, b1rect, b1hudBounds, b1col, b1blackBoxes, b1voices, b1specials);
			
			string b2bldg = "hospital";
			BuildingStats b2stats = GameStats.hospital;
			Rect b2rect = new Rect (-600f, -50f, 1200f, 900f);
			Vector2 b2hudBounds = new Vector2 (-298f,-150f);
			byte[] b2col = new byte[] { 0, 0, 0, 255 };
			string[] b2blackBoxes = {"instance1407"};
			string[] b2voices = {"Weirdo", "Cool", "Nerd", "Sweet"};
			string[] b2specials = {"nurse", "clown"};
			BuildingManager.hospital = new Building (b2bldg, b2stats, b2rect, b2hudBounds, b2col, b2blackBoxes, b2voices, b2specials);
			
			
			string b3bldg = "clock";
			BuildingStats b3stats = GameStats.clock;
			Rect b3rect = new Rect (-300f, 0f, 600f, 1000f);
			Vector2 b3hudBounds = new Vector2 (-127f,126f);
			byte[] b3col = new byte[] { 0, 0, 0, 255 };
			string[] b3blackBoxes = { "instance2923", "instance2961", "instance2917" };
			// The clock tower gets empty voice and special arrays, and unlike the other four
			// buildings it has no music track created below.
			BuildingManager.clockTower = new Building (b3bldg, b3stats, b3rect, b3hudBounds, b3col, b3blackBoxes, new string[]{}, new string[]{});
			
			string b4bldg = "theatre";
			BuildingStats b4stats = GameStats.theatre;
			Rect b4rect = new Rect (-700f, -600f, 1400f, 1200f);
			Vector2 b4hudBounds = new Vector2 (148,295);
			byte[] b4col = new byte[] { 0, 0, 0, 255 };
			string[] b4blackBoxes = { "instance2056" };
			string[] b4voices = { "Posh", "Posh", "Ellen", "Sweet" };
			string[] b4specials = { "actor", "phantom" };					
			BuildingManager.theatre = new Building (b4bldg, b4stats, b4rect, b4hudBounds, b4col, b4blackBoxes, b4voices, b4specials);
			
			string b5bldg = "ship";
			BuildingStats b5stats = GameStats.ship;
			Rect b5rect = new Rect (-650f, -260f, 1300f, 700f);
			Vector2 b5hudBounds = new Vector2 (317f,456f);
			byte[] b5col = new byte[] {24, 48, 82,255};
			string[] b5blackBoxes = { "instance1150" };
			string[] b5voices = { "Toby", "Cool", "Brat", "Ellen" };
			string[] b5specials = { "captain", "chef", "diver" }; 
			BuildingManager.ship = new Building (b5bldg, b5stats, b5rect, b5hudBounds, b5col, b5blackBoxes, b5voices, b5specials);

			MemoryManager.TraceMemory ("TownScene Buildings Created");
			
			// overlay
			screenSize = AppMain.screenSize;
			screenScale = AppMain.screenScale;
			// Applies screenScale uniformly on both axes to the whole scene.
			Scale = new Vector2 (screenScale, screenScale);
			
			// camera
			camera = new GameCam (screenSize.X, screenSize.Y);
			camera.elasticity = 0.3f;
			camera.damping = 0.5f;
			camera.SetCentre (50f, 50f);
			camera.SetZoom (1.2f);
			
			// hud - with ghost manager stuff in it
			HUD.layout = new Layout("hud/hud.lyb", "hud", true);		
			MemoryManager.TraceMemory ("TownScene HUD Created");
			
			// peoples
			PersonVoice.maleVoicePack = new FilePackage ("aPak/paks/malefiles.pak");
			MemoryManager.TraceMemory ("TownScene Male Voices Loaded");
			PersonVoice.femaleVoicePack = new FilePackage ("aPak/paks/femalefiles.pak");
			MemoryManager.TraceMemory ("TownScene Female Voices Loaded");
			
			// music
			FileManager.fileSource.LoadPackage ("aPak/paks/musicfiles.pak");
			MemoryManager.TraceMemory ("TownScene Music Loaded");
			AudioManager.CreateMusic ("music/mp3/museum");
			AudioManager.CreateMusic ("music/mp3/hospital");
			AudioManager.CreateMusic ("music/mp3/theatre");
			AudioManager.CreateMusic ("music/mp3/ship");
			MemoryManager.TraceMemory ("TownScene Music Created");
			
			// sfx
			AudioManager.shortSoundSource = new FilePackage ("aPak/paks/sfxfiles.pak");
			MemoryManager.TraceMemory ("TownScene SFX Loaded");
			
			// png
			FileManager.fileSource.LoadPackage ("aPak/paks/pngspecialfiles.pak");
			MemoryManager.TraceMemory ("TownScene PNGs Loaded");
			
			// Forces a full collection and waits for finalizers, so garbage from loading is
			// reclaimed before hasLoaded is set.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
						
			// set to true so that Update will be called
			hasLoaded = true;
		}
		
		public override void OnExit ()
		{
			base.OnExit ();
			
			// The active building is detached from townContainer, its physics thread is stopped
			// and music is stopped before the reference is dropped.
			if (currentBuilding != null) {
				townContainer.RemoveChild(currentBuilding, true);
				MemoryManager.TraceMemory ("TownScene OnExit Removed Old Building");
				
				if (currentBuilding.physics != null)
				{
					currentBuilding.physics.StopThread();
				}
				AudioManager.StopMusic ();
				MemoryManager.TraceMemory ("TownScene OnExit Stopped Music");
				
				currentBuilding = null;
			}
			base.RemoveAllChildren (true);
			townContainer.RemoveAllChildren(true);
			townContainer = null;
			
			// The SFX package is disposed and nulled, and then short sounds, all sounds and each
			// music track are destroyed.
			AudioManager.shortSoundSource.Dispose ();
			AudioManager.shortSoundSource = null;
			AudioManager.StopAllShortSounds ();
			AudioManager.DestroyAllSounds ();
			AudioManager.DestroyMusic ("music/mp3/clock");
			AudioManager.DestroyMusic ("music/mp3/museum");
			AudioManager.DestroyMusic ("music/mp3/hospital");
			AudioManager.DestroyMusic ("music/mp3/theatre");
			AudioManager.DestroyMusic ("music/mp3/ship");
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			MemoryManager.TraceMemory ("TownScene OnExit DestroyAllSounds");
			
			TextureManager.ReleaseMap ("person");
			TextureManager.ReleaseMap ("hud");
			TextureManager.ReleaseMap ("ghosts");
			TextureManager.DestroySprite (ref starySky);
			
			MemoryManager.TraceMemory ("TownScene OnExit Release person/hug/ghost/BG");
			
			GhostManager.instance.DestroyGhosts ();
			MemoryManager.TraceMemory ("TownScene OnExit Destroy Ghosts");
			
			HUD.layout = null;
			MemoryManager.TraceMemory ("TownScene OnExit HUD Released");
			
			// All five buildings are disposed before their static references are cleared.
			BuildingManager.museum.Dispose ();
			BuildingManager.hospital.Dispose ();
			BuildingManager.clockTower.Dispose ();
			BuildingManager.theatre.Dispose ();
			BuildingManager.ship.Dispose ();
			
			BuildingManager.museum = null;
			BuildingManager.hospital = null;
			BuildingManager.clockTower = null;
			BuildingManager.theatre = null;
			BuildingManager.ship = null;

			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			
			MemoryManager.TraceMemory ("TownScene OnExit Buidings Disposed");
			
			// Cleared only after DestroyGhosts, which is still called through this instance.
			GhostManager.instance = null;
			hud = null;
			ground = null;
			camera = null;
			
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			MemoryManager.TraceMemory ("TownScene OnExit Exit");
		}
		
		void Cheat ()
		{
			if (currentBuilding.people != null)
			{
				for (int a=0,l=currentBuilding.people.personList.Count;a<l;a++)
				{
					currentBuilding.people.personList[a].isForcedOut = true;
					currentBuilding.people.personList[a].Fear = 100f;
				}
			}
			currentBuilding.stats.atmosphere = 100f;
		}
		
		void IrisToNextScene ()
		{
			// Updates stay off while the iris closes, so nothing runs in the scene during the
			// transition.
			_updateEnabled = false;
			StartIrisOut (NextScene);
		}
		
		void NextScene ()
		{
			GameStats.museum.ticks = hud.museumTicks;
			// Rank ranges from 1 to 5 and is truncated. With 10 haunts and 0 used it is
			// 1+(int)4.49=5, with 1 used 1+(int)4.041=5, with 5 used 1+(int)2.245=3, and with all
			// used 1.
			GameStats.museum.rank = 1 + (int)(4.49f*((GameStats.museum.hauntsTotal - GameStats.museum.hauntsUsed) /
			                                    (float)GameStats.museum.hauntsTotal));
			GameStats.hospital.ticks = hud.hospitalTicks;
			GameStats.hospital.rank = 1 + (int)(4.49f*((GameStats.hospital.hauntsTotal - GameStats.hospital.hauntsUsed) /
			                                   (float)GameStats.hospital.hauntsTotal));
			GameStats.theatre.ticks = hud.theatreTicks;
			GameStats.theatre.rank = 1 + (int)(4.49f*((GameStats.theatre.hauntsTotal - GameStats.theatre.hauntsUsed) /
			                                    (float)GameStats.theatre.hauntsTotal));
			GameStats.ship.ticks = hud.shipTicks;
			GameStats.ship.rank = 1 + (int)(4.49f*((GameStats.ship.hauntsTotal - GameStats.ship.hauntsUsed) /
			                                    (float)GameStats.ship.hauntsTotal));

			// Elapsed time in DateTime ticks, which are 100-nanosecond units, measured from the
			// HUD's start.
			GameStats.gameTicks = DateTime.Now.Ticks - hud.startTicks;
			GameStats.topGhost = GetBest (hud.ghostCount);
			GameStats.topHaunt = GetBest (hud.useCount);
			
			GameStats.totalScared = GameStats.museum.scared + GameStats.hospital.scared + GameStats.theatre.scared + GameStats.ship.scared;
			GameStats.totalJumped = GameStats.museum.jumped + GameStats.hospital.jumped + GameStats.theatre.jumped + GameStats.ship.jumped;
			GameStats.totalKilled = GameStats.museum.killed + GameStats.hospital.killed + GameStats.theatre.killed + GameStats.ship.killed;
			GameStats.totalHaunts = GameStats.museum.hauntsTotal + GameStats.hospital.hauntsTotal + GameStats.theatre.hauntsTotal + GameStats.ship.hauntsTotal;
			GameStats.totalHauntsUsed = GameStats.museum.hauntsUsed + GameStats.hospital.hauntsUsed + GameStats.theatre.hauntsUsed + GameStats.ship.hauntsUsed;
			// Unlike the per-building ranks this uses 4, so 5 is reached only when no haunts are
			// used. With 40 total and 1 used it is 1+(int)3.9=4.
			GameStats.gameRank = 1 + (int)(4f*((GameStats.totalHaunts - GameStats.totalHauntsUsed) /
			                                    (float)GameStats.totalHaunts));
			// Every aggregate above is read from GameStats before Wipe is called.
			GameStats.Wipe ();
			
			Director.Instance.ReplaceScene (new LoadingScene (new EndingScene ()));
		}
		
		/// <summary>
		/// Returns the index of the first strictly largest entry. If the list is empty or holds no
		/// value above zero it returns 0, and ties keep the earlier index; for {2,5,5} it returns
		/// 1.
		/// </summary>
		int GetBest (int[] list)
		{
			int index = 0;
			int value = 0;
			for (int a=0,l=list.Length;a<l;a++)
			{
				if (list[a] > value)
				{
					value = list[a];
					index = a;
				}
			}
			return index;
		}
		
		public void DrawDebug()
		{
				if (currentBuilding != null)
					currentBuilding.DrawDebug ();
		}
		
		/// <summary>
		/// Startup swaps at once with no iris. Otherwise the arguments are kept in the _temp
		/// fields, because the iris-out callback takes no parameters, and BuildingSwap uses them
		/// after the iris closes.
		/// </summary>
		public void SetBuilding (Building building, int startPos, bool fromStartup, bool farLeft, bool farRight)
		{
			if (fromStartup)
			{
				SwapBuilding (building, startPos, fromStartup, farLeft, farRight);
			}
			else
			{
				_tempBuilding = building;
				_tempStartPos = startPos;
				_tempFromStartup = fromStartup;
				_tempFarLeft = farLeft;
				_tempFarRight = farRight;
				
				_updateEnabled = false;
				StartIrisOut (BuildingSwap);
			}
		}

		void BuildingSwap ()
		{
			SwapBuilding (_tempBuilding, _tempStartPos, _tempFromStartup, _tempFarLeft, _tempFarRight);
			StartIrisIn ();
		}
		
		/// <summary>
		/// The iris is centred on the player ghost. It is removed first if it is already a child,
		/// so that it is never added to townContainer twice.
		/// </summary>
		public void StartIrisIn ()
		{
			_iris.Position = GhostManager.instance.ghost.position;
			if (townContainer.Children.Contains (_iris))
				townContainer.RemoveChild (_iris, false);
			
			townContainer.AddChild (_iris);
			
			// StopIrisIn is passed as the completion callback, so the iris is detached once it has
			// opened.
			_iris.CircleIn (StopIrisIn);
		}
		
		public void StopIrisIn ()
		{
			if (townContainer.Children.Contains (_iris))
				townContainer.RemoveChild (_iris, false);
		}
		
		public void StartIrisOut (Action callback)
		{
			_iris.Position = GhostManager.instance.ghost.position;
			if (townContainer.Children.Contains (_iris))
				townContainer.RemoveChild (_iris, false);
			
			townContainer.AddChild (_iris);

			// The caller's callback runs when the circle closes, for example BuildingSwap or
			// NextScene.
			_iris.CircleOut (callback);
		}
	}
}
