/*
 * Runs the tutorial scene. Load reads the tutorial package, sounds, music, fourteen voice-line
 * names, texture maps, the ghost roster, an empty building and the numbered layout frames. OnEnter
 * then places the "boy" ghost, builds the sprite stack and opens an iris whose completion calls
 * SetFrame(1). On each Update, Cross steps the frame forward and Triangle steps it back. SetFrame
 * swaps the visible layout, plays the matching voice line, and sets ghost controls, hauntables,
 * vignette alpha and building atmosphere for that step. Moving past frame 14 closes the iris on
 * the ghost and replaces the scene with a loading scene for the town; with skipTutorial set, no
 * tutorial visuals are built and the first Update moves straight on.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Haunter.buildings;
using SFB.audio;
using SFB.textures;
using SFB.files;
using SFB.memory;
using SFB.layout;
using Haunter.ghosts;
using System.Threading;
using System;
using SFB.geom;
using System.Collections.Generic;
using Sce.PlayStation.Core.Input;

namespace HauntTheHouse
{
    public class TutorialScene : LoadableScene
    {
        /// <summary>
        /// Layouts keyed by frame number, read from tut.lyb in Load. SetFrame indexes this by
        /// frames 1 to 14, so each of those keys must be present or the dictionary lookup throws.
        /// </summary>
        private Dictionary<int, Layout> _layoutFrames;

        private TextureSprite _background;
        private TextureSprite _tent;
        private TextureSprite _vignette;
        /// <summary>
        /// Parent for the one visible layout, so frames can be swapped without touching the sprites
        /// added before it.
        /// </summary>
        private Node _layoutNode;

        /// <summary>
        /// Zero until the opening iris finishes, which keeps Update from reacting to buttons. It is
        /// 1 to 14 for live steps and 15 once the exit iris starts.
        /// </summary>
        private int _currentFrame;
        /// <summary>
        /// Layout loaded for the current frame; SetFrame removes and unloads it before loading the
        /// next one.
        /// </summary>
        private Layout _currentLayout;

        /// <summary>
        /// Building the ghost moves in during the tutorial. It is created in Load, and OnExit
        /// disposes it and sets it to null, which DrawDebug checks for.
        /// </summary>
        public Building tutBuilding;

        /// <summary>
        /// Sound names line1 to line14; index i holds the line for frame i + 1.
        /// </summary>
        private List<string> _voices;
        /// <summary>
        /// Voice now playing, stopped before the next one starts so lines never overlap.
        /// </summary>
        private string _currentVoice;

        /// <summary>
        /// Created by StartIrisIn and reused by StartIrisOut, so the exit iris depends on the intro
        /// having run.
        /// </summary>
        private Iris _iris;
        /// <summary>
        /// When true, OnEnter builds no tutorial visuals and Update leaves for the town on its
        /// first call.
        /// </summary>
        private bool _skipTutorial;

        public TutorialScene(bool skipTutorial)
        {
            _skipTutorial = skipTutorial;
        }

        /// <summary>
        /// Runs before OnEnter and sets hasLoaded when done. It only creates data: the tutorial map
        /// is added here, but its texture is loaded in OnEnter. Each step is followed by a memory
        /// trace labelled with what was just created.
        /// </summary>
        public override void Load(object p)
        {
            // files
            MemoryManager.TraceMemory("TutorialScene Starting");
            FileManager.fileSource.LoadPackage("aPak/paks/tutorialfiles.pak");
            MemoryManager.TraceMemory("TutorialScene Tutorial Files Loaded");

            // audio
            FileManager.fileSource.CreateSounds();
            MemoryManager.TraceMemory("TutorialScene Sounds Loaded");
			AudioManager.CreateMusic("music/mp3/clock");
			MemoryManager.TraceMemory("TutorialScene Music Loaded");

            // voices
            _voices = new List<string>();
            // Fourteen names, one per live frame. PlayLine indexes this list by frame minus one,
            // so frame 14 reads index 13.
            for (int i = 0; i < 14; ++i)
            {
                string voice = "voices/tutorial/line" + (i + 1);
                _voices.Add(voice);
            }
            MemoryManager.TraceMemory("TutorialScene Voices Created");

            // textures
            TextureManager.AddMap("ghosts", "ghost/ghost");
            TextureManager.AddMap("tutorial", "tutorial/library", false, false, true);
            MemoryManager.TraceMemory("TutorialScene Ghost/Tutorial Textures Created");

            // ghost manager
            GhostManager.instance = new GhostManager();
            GhostManager.instance.CreateGhosts();
            MemoryManager.TraceMemory("TutorialScene Ghost Data Created");

            // building
            tutBuilding = new Building("tutorial", new BuildingStats(0, 0), new Rect(0.0f, 0.0f, 0.0f, 0.0f), Vector2.Zero, new byte[4], new string[0], new string[0], new string[0]);
            MemoryManager.TraceMemory("TutorialScene Building Created");

            // layout
            _layoutFrames = Layout.CreateLayoutList("tutorial/tut.lyb", "tutorial");
            MemoryManager.TraceMemory("TutorialScene Layouts Created");

            // loaded
            hasLoaded = true;
        }

        /// <summary>
        /// Runs after Load. It sets up the camera, scale and centring, then places the boy ghost
        /// whether or not the tutorial is skipped. Only the non-skip path builds the scene graph
        /// and starts the intro iris. ScheduleUpdate at the end is what makes Update run at all.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            MemoryManager.TraceMemory("TutorialScene OnEnter");

			Camera.SetViewFromViewport();

            Ghost.radialLock = true;

            // The scene is scaled by screenScale and moved to the scaled screen centre, so
            // children placed around the origin appear centred. For example, a screenSize of (960,
            // 544) at scale 1 puts the origin at (480, 272).
            Scale = new Vector2(AppMain.screenScale, AppMain.screenScale);
            Position = AppMain.screenSize * 0.5f * AppMain.screenScale;

            // ghosts
            GhostManager.instance.Load();
            GhostManager.instance.SetGhost("boy");
			GhostManager.instance.ghost.position = new Vector2(100.0f, 20.0f);
			GhostManager.instance.ghost.velocity = Vector2.Zero;
            GhostManager.instance.ghost.GroupTail();
            GhostManager.instance.ghost.RoomID = 1;
            // found is the same flag BuildingSpecials checks to decide whether a ghost still needs
            // rescuing.
            GhostManager.instance.ghost.found = true;
            MemoryManager.TraceMemory("TutorialScene Ghosts Loaded");

            if (_skipTutorial == false)
            {
                // building
                TextureManager.GetMap("tutorial").LoadTexture(true);
                MemoryManager.TraceMemory("TutorialScene Tutorial Texture Loaded");
                tutBuilding.LoadPermanentTextures();
                _background = new TextureSprite("tutorial", "tut_bg");
                _tent = new TextureSprite("tutorial", "tut_tent");
                _vignette = new TextureSprite("tutorial", "tut_vig");
                // The background and vignette are centred on the origin by shifting them back half
                // their size. The tent sits at (540, 240) from the background's corner, so it
                // moves with the background.
                _background.Position = -_background.OriginalSize * 0.5f;
                _tent.Position = _background.Position + new Vector2(540.0f, 240.0f);
                _vignette.Position = -_vignette.OriginalSize * 0.5f;

                _layoutNode = new Node();

                // Add order sets draw order: background, then building, then tent over the
                // building, then vignette over those, with the layout on top.
                AddChild(_background);
                AddChild(tutBuilding);
                AddChild(_tent);
                AddChild(_vignette);
                AddChild(_layoutNode);

                MemoryManager.TraceMemory("TutorialScene Building Textures Loaded");
                // Gives the ghost manager this building, whose stats and hauntables SetFrame
                // changes per step.
                GhostManager.instance.SetBuilding(tutBuilding);
				
				// With threaded physics, the building's physics loop runs on a pool thread from
				// here on; OnExit calls StopThread to end it.
				if (AppMain.threadPhysics == true)
				{
					tutBuilding.physics.running = true;
                	ThreadPool.QueueUserWorkItem(tutBuilding.physics.RunThread);
				}

				AudioManager.PlayMusic("music/mp3/clock", 0.5f);
                MemoryManager.TraceMemory("TutorialScene Loaded");

                // blackBars is added at z 100. Dividing -Position by the scale cancels the
                // centring offset, putting the bars back at the screen origin in scene space.
                AddChild(AppMain.blackBars, 100);
                AppMain.blackBars.Position = -Position / Scale.X;

                // Controls stay off during the iris. Frame 1 keeps them off, and frame 2 turns
                // them on.
                GhostManager.instance.ghost.controlsEnabled = false;
                StartIrisIn();
            }
            else
            {
                AudioManager.PlayMusic("music/mp3/clock", 1.0f);
            }

            ScheduleUpdate(0);
        }

        /// <summary>
        /// Tears down in order: children first, then the physics thread is stopped before the
        /// building is disposed. After that come the layout, voices, the two effects and the
        /// texture map. Finally it forces a collection and waits on finalizers, so the last memory
        /// trace shows the freed state.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            RemoveAllChildren(true);

            // dispose of building, ready for exit

            tutBuilding.physics.StopThread();
            tutBuilding.Dispose();
            tutBuilding = null;
            MemoryManager.TraceMemory("TutorialScene Building Disposed");

            if (_currentLayout != null)
            {
                _currentLayout.Unload();
            }
            MemoryManager.TraceMemory("TutorialScene Layout Unloaded");

            _layoutFrames = null;
            _currentLayout = null;
            _background = null;
            _tent = null;
            _vignette = null;
            MemoryManager.TraceMemory("TutorialScene Layouts Dereferenced");

            // Destroys every voice name created in Load.
            for (int i = 0, l = _voices.Count; i < l; i++) 
            {
				AudioManager.DestroySound(_voices[i]);
            }
            _voices = null;
            MemoryManager.TraceMemory("TutorialScene Voices Destroyed");

            // sfx
            AudioManager.DestroySound("sfx/hauntables mono/BELL RING");
            AudioManager.DestroySound("sfx/hauntables mono/ROPE CREAK");
            MemoryManager.TraceMemory("TutorialScene SFX Destroyed");

			TextureManager.ReleaseMap("tutorial");
			MemoryManager.TraceMemory("TutorialScene Texture Released");

			// flush garbage
			GC.Collect();
			GC.WaitForPendingFinalizers();

			MemoryManager.TraceMemory("TutorialScene Exit");
        }
		
		/// <summary>
		/// The skip check comes first, so a skipped tutorial hands over before updating the
		/// building.
		/// </summary>
		public override void Update(float dt)
		{
			base.Update(dt);

            // super skip
            if (_skipTutorial == true)
            {
                NextScene();
                return;
            }

			// update building physics
			tutBuilding.Update(dt);

            // do nothing if its not in an active frame
            if (_currentFrame == 0)
            {
                return;
            }

			// next button
			if (Input2.GamePad0.Cross.Press == true)
			{
				switch (_currentFrame)
				{
					case 1:
					{
						SetFrame(2, false);
						break;
					}

					case 2:
					{
						SetFrame(3, false);
						break;
					}

					case 3:
					{
						SetFrame(4, false);
						break;
					}

					case 4:
					{
						SetFrame(5, false);
						break;
					}

					case 5:
					{
                        // hauntables require you to reach the trigger level before pressing cross
                        if (GhostManager.instance.ghost.haunting == false)
                        {
                            break;
                        }

						SetFrame(6, false);
						break;
					}

					case 6:
					{
						SetFrame(7, false);
						break;
					}

					case 7:
					{
						SetFrame(8, false);
						break;
					}

					case 8:
					{
						SetFrame(9, false);
						break;
					}

					case 9:
					{
						SetFrame(10, false);
						break;
					}

					case 10:
					{
						SetFrame(11, false);
						break;
					}

					case 11:
					{
						SetFrame(12, false);
						break;
					}

					case 12:
					{
						SetFrame(13, false);
						break;
					}

					case 13:
					{
						SetFrame(14, false);
						break;
					}

					case 14:
					{
						SetFrame(15, false);
						break;
					}
				}

				return;
			}

			// back button
			if (Input2.GamePad0.Triangle.Press == true)
			{
				switch (_currentFrame)
				{
					case 1:
					{
						break;
					}

					case 2:
					{
						SetFrame(1, true);
						break;
					}

					case 3:
					{
						SetFrame(2, true);
						break;
					}

					case 4:
					{
						SetFrame(3, true);
						break;
					}

					case 5:
					{
						SetFrame(4, true);
						break;
					}

					case 6:
					{
						SetFrame(5, true);
						break;
					}

					case 7:
					{
						SetFrame(6, true);
						break;
					}

					case 8:
					{
						SetFrame(7, true);
						break;
					}

					case 9:
					{
						SetFrame(8, true);
						break;
					}

					case 10:
					{
						SetFrame(9, true);
						break;
					}

					case 11:
					{
						SetFrame(10, true);
						break;
					}

					case 12:
					{
						SetFrame(11, true);
						break;
					}

					case 13:
					{
						SetFrame(12, true);
						break;
					}

					case 14:
					{
						SetFrame(13, true);
						break;
					}
				}

				return;
			}
		}
				
		/// <summary>
		/// Swaps the layout, plays the voice line and applies the per-frame settings; frame 15
		/// instead starts the exit iris. Every frame sets all of its values, so stepping back
		/// restores the earlier state. Controls come on at frame 2. The vignette goes from full
		/// alpha to 0.66 at frame 4, 0.33 at 5 and 0 from 6. Hauntables are on for frames 5 to 9,
		/// leaving is allowed only at 9, and atmosphere rises from 10 to 30 at frame 8.
		/// </summary>
		private void SetFrame(int frame, bool back)
		{
			// The Parent check lets the first call, with nothing shown yet, skip the unload.
			if (_currentLayout != null && _currentLayout.Parent != null)
			{
				_layoutNode.RemoveChild(_currentLayout, false);
				_currentLayout.Unload();
			}
			
			_currentFrame = frame;
			// Frame 15 has no layout or voice. The old layout was already removed above, so the
			// exit iris plays with no overlay.
			if (_currentFrame != 15)
			{
                _currentLayout = _layoutFrames[frame];
                _currentLayout.Load();
				_layoutNode.AddChild(_currentLayout, 0);

				// PlayLine(frame) uses voices index frame - 1, so frame 3 plays line3.
				PlayLine(_currentFrame);
			}

			switch (_currentFrame)
			{
				case 1:
				{
					GhostManager.instance.ghost.controlsEnabled = false;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
                    // Hidden because Triangle does nothing on frame 1.
                    _currentLayout.SetVisible("backBtn", false);
                    _vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 2:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 3:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
                    GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
                    _currentLayout.SetVisible("backBtn", true);
                    _vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 4:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
                    tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.66f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 5:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
                    GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = true;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.33f);
					tutBuilding.stats.atmosphere = 10.0f;

					// PopAction runs only when arriving from frame 6 by Triangle, not when
					// advancing from frame 4.
					if (back == true)
					{
						GhostManager.instance.ghost.PopAction();
					}

					break;
				}

				case 6:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = true;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 7:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = true;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 10.0f;
					break;
				}

				case 8:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = true;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 9:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = true;
					tutBuilding.hauntables.enabled = true;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 10:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 11:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 12:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 13:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 14:
				{
					GhostManager.instance.ghost.controlsEnabled = true;
					GhostManager.instance.ghost.leavingEnabled = false;
					tutBuilding.hauntables.enabled = false;
					_currentLayout.SetVisible("backBtn", true);
					_vignette.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					tutBuilding.stats.atmosphere = 30.0f;
					break;
				}

				case 15:
				{
					// StartIrisOut stops updates, so no button is read after this.
					StartIrisOut();
					break;
				}
			}			
		}

        /// <summary>
        /// Stops the previous line first, so a quick Cross press cuts it off. line must be 1 to 14,
        /// or the list index throws.
        /// </summary>
        private void PlayLine(int line)
        {
			if (_currentVoice != null)
			{
				AudioManager.StopSound(_currentVoice);
			}

			_currentVoice = _voices[line - 1];
			AudioManager.PlaySound(_currentVoice, false, 1.0f);
        }
		
		/// <summary>
		/// The null check covers calls after OnExit has disposed and cleared the building.
		/// </summary>
		public void DrawDebug()
		{
			if (tutBuilding != null)
			{
				tutBuilding.DrawDebug();
			}
		}

		/// <summary>
		/// Adds a fresh iris at the origin after the other children. When CircleIn completes, it
		/// calls StopIrisIn, which opens frame 1.
		/// </summary>
		public void StartIrisIn()
		{
			_iris = new Iris();
			_iris.Position = new Vector2(0.0f, 0.0f);
			AddChild(_iris);

			_iris.CircleIn(StopIrisIn);
		}

		public void StopIrisIn()
		{
            SetFrame(1, false);
        }

		/// <summary>
		/// Unscheduling stops Update, so no more input is read and the building no longer updates
		/// through it. The iris is moved to the ghost, removed and re-added to become the last
		/// child, and when CircleOut completes, StopIrisOut changes scene.
		/// </summary>
		public void StartIrisOut()
		{
			UnscheduleUpdate();

			_iris.Position = GhostManager.instance.ghost.position;
			RemoveChild(_iris, false);
			AddChild(_iris);

			_iris.CircleOut(StopIrisOut);
		}

		public void StopIrisOut()
		{
			NextScene();
		}

		/// <summary>
		/// Replaces this scene with a loading scene wrapping a new TownScene; the tutorial's
		/// resources are freed in OnExit.
		/// </summary>
		private void NextScene()
		{
            Director.Instance.ReplaceScene(new LoadingScene(new TownScene()));
		}
    }
}
