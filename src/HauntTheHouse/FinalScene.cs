/*
 * Shows the end-of-game summary screen. Load must run before OnEnter because it fetches the final
 * package, registers the texture map, builds the layout and creates the menu music. OnEnter then
 * fills the layout's variables and padded numbers from the GameStats totals, adds it and starts
 * the music. Update waits for Cross and replaces the scene with the title screen. OnExit stops and
 * destroys the music and releases the textures.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.memory;
using SFB.files;
using SFB.textures;
using SFB.anim;
using SFB.audio;
using SFB.layout;
using SFB.tools;

namespace HauntTheHouse
{
	public class FinalScene : LoadableScene
	{
		Layout _layout;
		
		public FinalScene()
		{
		}
		
		public override void Load(object p)
		{
			MemoryManager.TraceMemory("FinalScene Starting");
			FileManager.fileSource.LoadPackage("aPak/paks/finalfiles.pak");
		
			TextureManager.AddMap("final", "final/library", false, false, true);
			
			_layout = new Layout("final/final.lyb","final",true);
			
			AudioManager.CreateMusic("music/mp3/menu");
			hasLoaded = true;
		}
		
		public override void OnEnter()
		{	
			// setup graphics
			base.OnEnter();
			
			Camera.SetViewFromViewport();
			
			this.Scale	  =  new Vector2(AppMain.screenScale, AppMain.screenScale);
    		this.Position =  AppMain.screenSize * 0.5f * AppMain.screenScale;

			TextureManager.GetMap("final").LoadTexture(true);
			
			_layout.Load();
			_layout.SetVariable("$ghostFace", GameStats.topGhost);
			_layout.SetVariable("$haunt", GameStats.topHaunt);
			_layout.SetVariable("$rank", GameStats.gameRank);
			_layout.SetNumber("$scared", 2, GameStats.totalScared, false);
			_layout.SetNumber("$suicide", 2, GameStats.totalJumped, false);
			_layout.SetNumber("$killed", 2, GameStats.totalKilled, false);
			// Minutes and seconds are split from the same tick total. For example, 7,540,000,000
			// ticks are 754 seconds, which gives 12 minutes and 34 seconds.
			_layout.SetNumber("$mins", 3, this.TicksToMins(GameStats.gameTicks), false);
			_layout.SetNumber("$secs", 2, this.TicksToSecs(GameStats.gameTicks), false);
			_layout.SetNumber("$spook", 3, GameStats.totalHauntsUsed, false);
			_layout.SetNumber("$outof", 3, GameStats.totalHaunts, false);
		
			AddChild(_layout);
			
			AudioManager.PlayMusic("music/mp3/menu");
			
			MemoryManager.TraceMemory("FinalScene Loaded");
			
			AddChild(AppMain.blackBars);
			// The scene is scaled and offset to the screen centre, so dividing the negated offset
			// by the scale moves the bars back to the screen origin in local space.
			AppMain.blackBars.Position = -this.Position / this.Scale.X;
			
			ScheduleUpdate(0);
		}
		
		public override void OnExit()
		{
			base.OnExit();
			RemoveAllChildren(true);
			
			AudioManager.StopMusic();
			AudioManager.DestroyMusic("music/mp3/menu");
			
			TextureManager.ReleaseMap("final");
			
			TextureManager.ReleaseAll();
		}
		
		private int TicksToMins(long ticks)
		{
			// 10,000,000 ticks per second times 60 is 600,000,000, which still fits in an int.
			int ticksPerMin = 10000000 * 60;
			
			int mins = (int)(ticks / ticksPerMin);
			return mins;
		}
		
		private int TicksToSecs(long ticks)
		{
			int ticksPerMin = 10000000 * 60;
			
			int mins = (int)(ticks / ticksPerMin);
			int secs = (int)(ticks / 10000000);
			
			// Drops the whole minutes so only 0..59 remain: 754 seconds minus 12 * 60 leaves 34.
			secs -= mins * 60;
			return secs;
		}
		
		public override void Update(float dt)
		{	
			base.Update(dt);
			
			if (Input2.GamePad0.Cross.Press)
			{
				NextScene();
			}
		}
		
		public void NextScene() 
		{
			Director.Instance.ReplaceScene(new TitleScene());
		}
	}
}
