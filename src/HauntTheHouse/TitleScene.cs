/*
 * Runs the title menu. On entry it scales the scene to a 960-unit-wide design space and centres
 * its origin on the screen. It then loads the title textures and shows either a start prompt or
 * continue and restart prompts, depending on whether a save exists. Update reads the gamepad as a
 * three-state choice: warning shown, save present, or no save. Confirming a choice calls IrisOut,
 * which stops updates and plays a circle transition that calls NextScene. NextScene resets or
 * loads the stats before switching to the intro or the tutorial through a LoadingScene.
 */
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

		public override void OnEnter() {
			base.OnEnter();

			Camera.SetViewFromViewport();

			screenSize = new Vector2(Director.Instance.GL.Context.Screen.Width, Director.Instance.GL.Context.Screen.Height);
			// Maps the real width onto a 960-unit design; a 1920-pixel-wide screen gives 2, and
			// dividing screenSize by it leaves 960 by half the height in design units.
			screenScale = screenSize.X / 960;
			screenSize /= screenScale;

			Scale = new Vector2(screenScale, screenScale);
			// Puts the scene origin at the real screen centre, so children positioned at minus
			// half their size appear centred.
			Position = screenSize * 0.5f * screenScale;

			FileManager.fileSource.LoadPackage("aPak/paks/titlefiles.pak");

			TextureManager.AddMap("title", "title/library", false, true, false);
			TextureManager.AddMap("loading", "loading/library", false, true, false);

			// Read once on entry; it fixes both which prompts are added and which branch of Update
			// handles input.
			hasSave = GameStats.HasSave();

			TextureSprite title = new TextureSprite("title", "titleBg");
			title.Position = -title.OriginalSize * 0.5f;
			AddChild(title);

			if (hasSave) {
				// The y values are offsets from the scene centre in design units.
				AddPrompt("pressContinue", -150f);
				AddPrompt("pressRestart", -200f);
			} else {
				AddPrompt("pressStart", -150f);
			}

			TextureSprite warningMsg = new TextureSprite("title", "warningMsg");
			warningMsg.Position = -warningMsg.OriginalSize * 0.5f;
			// Stays hidden until Circle is pressed while a save exists.
			warningMsg.Visible = false;
			warning = warningMsg;
			AddChild(warning);

			AudioManager.CreateMusic("music/mp3/menu");
			AudioManager.PlayMusic("music/mp3/menu");

			ScheduleUpdate();
		}

		void AddPrompt(string name, float y) {
			TextureSprite prompt = new TextureSprite("title", name);
			prompt.Position = new Vector2(-prompt.OriginalSize.X * 0.5f, y);
			AddChild(prompt);
		}

		public override void OnExit() {
			base.OnExit();

			RemoveAllChildren(true);

			MemoryManager.TraceMemory("TitleScene OnExit");

			TextureManager.ReleaseMap("title");
			
			warning = null;

			// Collecting and then waiting for finalizers between the two memory traces lets the
			// second trace reflect what the exit freed.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();

			MemoryManager.TraceMemory("TitleScene Exit");
		}
		
		public override void Update(float dt) {
			base.Update(dt);

			// The warning state is tested first, so while it is up Cross means "confirm restart"
			// rather than "continue".
			if (isWarning) {
				// Cross confirms the restart and starts a new game even though a save exists;
				// Triangle just dismisses the warning.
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
			// Stopping updates first stops further button presses from starting a second
			// transition.
			UnscheduleUpdate();
			Iris iris = new Iris();
			iris.Position = new Vector2(-105f, 20f);
			AddChild(iris);
			// NextScene is handed to CircleOut as its callback.
			iris.CircleOut(NextScene);
		}
		
		public void NextScene() {
			// A new game resets the stats before the intro, while continuing loads the saved stats
			// before the tutorial scene.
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
