/*
 * Plays the intro credits animation with a cycling sparkle overlay, then moves to the tutorial
 * through a loading scene. Load fetches the intro package, registers the texture map and builds
 * the FlAn animation. OnEnter loads the texture, binds a FlAnSprite to that animation on the
 * "credits" sequence and adds the flicker sprite. Each Update advances and renders one frame and
 * leaves when the playhead reaches 563 or Triangle is pressed. OnExit drops its references,
 * releases the map and forces a garbage collection.
 */
using System;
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
using SFB.tools;

namespace HauntTheHouse
{
	public class IntroScene : LoadableScene
	{
		TextureSprite _flicker;
		FlAn _anim;
		FlAnSprite _animSprite;
		
		int _flickerPos = 1;
		
		public IntroScene()
		{
		}
		
		public override void Load(object p)
		{
			MemoryManager.TraceMemory("IntroScene Starting");
			FileManager.fileSource.LoadPackage("aPak/paks/introfiles.pak");
			
			MemoryManager.TraceMemory("IntroScene Intro Files Loaded");
				
			TextureManager.AddMap("intro", "intro/library", false, false, false);
			
			MemoryManager.TraceMemory("IntroScene Intro Texture Created");
			
			_anim = new FlAn("intro/introAnims.flan", true, 3);
			
			MemoryManager.TraceMemory("IntroScene Intro Anim Created");
			
			hasLoaded = true;
		}
		
		public override void OnEnter()
		{	
			// setup graphics
			base.OnEnter();
			
			Camera.SetViewFromViewport();
				
			this.Scale	  =  new Vector2(AppMain.screenScale, AppMain.screenScale);
    		this.Position =  AppMain.screenSize * 0.5f * AppMain.screenScale;
			
			TextureManager.GetMap("intro").LoadTexture();
			MemoryManager.TraceMemory("IntroScene Intro Texture Loaded");
			
			_animSprite = new FlAnSprite("intro");
			_animSprite.SetAnimation(_anim);
			_animSprite.SetSequence("credits");
			
			AddChild(_animSprite);
			
			MemoryManager.TraceMemory("IntroScene Intro Anim Sprite Created");
			
			_flicker = new TextureSprite("intro","flicker1");
			// At double scale, placing the sprite at minus its original size makes it span from
			// -size to +size, centred on the scene origin.
			_flicker.Position = -_flicker.OriginalSize;
			_flicker.Scale = new Vector2(2.0f, 2.0f);
			
			AddChild(_flicker);
			
			MemoryManager.TraceMemory("IntroScene Intro Flicker Created");	
			
			MemoryManager.TraceMemory("IntroScene Disposed");
			
			ScheduleUpdate(0);
		}
		
		public override void OnExit()
		{
			base.OnExit();
			UnscheduleUpdate();
			RemoveAllChildren(true);
			
			this._anim = null;
			this._animSprite = null;
			this._flicker = null;
		
			AudioManager.DestroyMusic("music/mp3/menu");
			
			MemoryManager.TraceMemory("IntroScene Music Destroyed");
					
			TextureManager.ReleaseMap("intro");
			
			MemoryManager.TraceMemory("IntroScene Intro Texture Released");
			
			// Collects the just-released animation and sprites and runs their finalizers before
			// the next scene loads its own assets.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			
			MemoryManager.TraceMemory("IntroScene Exit");
		}	
		
		public override void Update(float dt)
		{	
			base.Update(dt);
			
			_animSprite.NextFrame();
			_animSprite.RenderFrame();
			
			// end intro credits when call ends in anim
			if (_animSprite.Player.mainPlayhead.frame == 563)
			{
				this.NextScene();
				return;
			} 
			
				//sparkley flicker
			if (AnimationAccumulator.shouldUpdate == true)
			{
				// Cycles 1, 2, 3, 1 through the "flicker" textures, stepping only on updates where
				// the animation accumulator allows.
				_flickerPos++;
				if (_flickerPos > 3) _flickerPos = 1;
				_flicker.SetTexturePosition("flicker" + _flickerPos);
			}
			
			
			if (Input2.GamePad0.Triangle.Press == true)
			{
				NextScene();
			}
		}
		
		private void NextScene()
		{			
			// The tutorial is wrapped in a LoadingScene, which is expected to call its Load before
			// showing it.
			Director.Instance.ReplaceScene(new LoadingScene(new TutorialScene(false)));
		}	
	}
}
