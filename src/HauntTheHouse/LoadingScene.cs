/*
 * Shows an animated loading sprite while another scene loads in the background. OnEnter builds the
 * sprite and resets the counters. Update cycles the sprite's frames on the shared
 * AnimationAccumulator tick, and after five updates it queues the next scene's Load on the thread
 * pool. It switches to that scene once its hasLoaded flag is true, and OnExit drops children and
 * references and forces a collection.
 */
using System;
using System.Threading;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;

using SFB.audio;
using SFB.textures;
using SFB.memory;
using SFB.tools;

namespace HauntTheHouse
{
	public class LoadingScene : Scene
	{
		
		private TextureSprite _loadingText;
		private int loadingPos = 1;
		private int _loadCount = 0;
		
		private LoadableScene _nextScene;
		public LoadingScene(LoadableScene nextScene) {
			_nextScene = nextScene;
		}
		
		// When the loading scene is shown..
		public override void OnEnter()
		{
			base.OnEnter();
			
			Camera.SetViewFromViewport();

			// set the gl clear color
            Director.Instance.GL.Context.SetClearColor(0x00, 0x00, 0x00, 0xff);
			
			// Scaling the scene and moving it to the scaled half screen puts its origin at screen
			// centre; the sprite below is offset by half its size so it sits centred on that
			// origin.
			Scale = new Vector2(AppMain.screenScale, AppMain.screenScale);
			Position = AppMain.screenSize*0.5f*AppMain.screenScale;
				
			MemoryManager.TraceMemory("LoadingScene Starting");
						
			_loadingText = new TextureSprite("loading", "loading1");
			_loadingText.Position = -_loadingText.Size * 0.5f;
			AddChild(_loadingText);
			
			loadingPos = 1;
			
			_loadCount = 0;
			
			AnimationAccumulator.Reset();
			
			MemoryManager.TraceMemory("LoadingScene Loaded");
			MemoryManager.TraceMemory("LoadingScene Disposed");
			
			ScheduleUpdate(0);
		}
		
		// When the loading scene exits..
		public override void OnExit()
		{
			base.OnExit();
			
			UnscheduleUpdate();
			
			RemoveAllChildren(true);

			_loadingText = null;
			_nextScene = null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();
			
			MemoryManager.TraceMemory("LoadingScene Exit");
		}
		    
		
		public override void Update(float dt) {
			base.Update(dt);
			
			if (AnimationAccumulator.shouldUpdate)
			{
				// Frames run from loading1 to loading6, then wrap back to loading1.
				loadingPos++;
			
				if (loadingPos > 6) {
					loadingPos = 1;
				}
				
				_loadingText.SetTexturePosition("loading"+loadingPos);
			}
			
			if (_nextScene.hasLoaded) {
				Director.Instance.ReplaceScene(_nextScene);
			}
			
			// Five plain updates pass before loading starts. At 5 the count goes to 6 and stays
			// there, so Load is queued once per entry.
			if (_loadCount < 5) {
				_loadCount++;
			} else if (_loadCount == 5) {
				_loadCount++;
				
				ThreadPool.QueueUserWorkItem(new WaitCallback(_nextScene.Load));
				
				return;
			}
		}
	}
}
