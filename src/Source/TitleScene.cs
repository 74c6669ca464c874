using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using SFB.audio;
using SFB.textures;
using SFB.files;
using SFB.tools;
using SFB.memory;

using Haunter.hud;

namespace HauntTheHouse {
	public class TitleScene : Scene {
		public Vector2 screenSize;
		public float screenScale;
		
		public bool hasSave;
		public bool newGame;
		public bool isWarning;
		
		public Node warning;
		
		public TitleScene() {
		}

		public override void OnExit() {
			base.OnExit();

			RemoveAllChildren(true);

			MemoryManager.TraceMemory("TitleScene OnExit");

			TextureManager.ReleaseMap("title");
			
			warning = null;

			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();

			MemoryManager.TraceMemory("TitleScene Exit");
		}
		
		public override void Update(float dt) {
			base.Update(dt);

			if (isWarning) {
				if (Input2.GamePad0.Cross.Press) {
					HideWarning();
					newGame = true;
					IrisOut();
				} else if (Input2.GamePad0.Triangle.Press) {
					HideWarning();
				}
			} else if (hasSave) {
				if (Input2.GamePad0.Cross.Press) {
					newGame = false;
					IrisOut();
				} else if (Input2.GamePad0.Circle.Press) {
					ShowWarning();
				}
			} else if (Input2.GamePad0.Cross.Press) {
				newGame = true;
				IrisOut();
			}
		}
		
		public void ShowWarning() {
			isWarning = true;
			warning.Visible = true;
		}
		
		public void HideWarning() {
			isWarning = false;
			warning.Visible = false;
		}
		
		public void IrisOut() {
			UnscheduleUpdate();
			Iris iris = new Iris();
			iris.Position = new Vector2(-105f, 20f);
			AddChild(iris);
			iris.CircleOut(NextScene);
		}
		
		public void NextScene() {
			if (newGame) {
				GameStats.Reset();
				Director.Instance.ReplaceScene(new LoadingScene(new IntroScene()));
			} else {
				GameStats.Load();
				Director.Instance.ReplaceScene(new LoadingScene(new TutorialScene(true)));
			}
		}
	}
}
