/*
 * Plays the ending sequence. Load must run before OnEnter: it opens the ending package, registers
 * the boy-face and ending texture maps, builds the score layout and creates the ending music.
 * OnEnter then loads those textures and the layout, places the side strips and a sliding blur bar,
 * starts the music once without looping and shows the ending content. OnExit removes the children
 * and frees the music and both maps. Finish hands control to a loading scene for the final scene.
 */
using System;
using Sce.PlayStation.Core;
using SFB.textures;
using SFB.tools;
using SFB.files;
using SFB.layout;
using SFB.memory;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Audio;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

using SFB.audio;

namespace HauntTheHouse
{
    public partial class EndingScene : LoadableScene
    {
        #region Private Vars

        /// <summary>
        /// Holds the ending content; Finish clears its children before the scene is replaced.
        /// </summary>
        Node endingContainer;

        Layout _scoreLayout;

        TextureMap _map;

        SpriteUV _sceneSprite;
        SpriteUV _clockSprite;

        ColourRect _blackBarLeft;
        ColourRect _blackBarRight;

        TextureSprite _boyFace;       
        
        /// <summary>
        /// Rests at x=600 when off to the right; BlurLeft and BlurRight slide it between there and
        /// x=-2600.
        /// </summary>
        BlurBar _blurBar;

        #endregion

        #region Public Vars

        public Vector2 screenSize;
        public float screenScale;

        #endregion

        public EndingScene() : base()
        {

        }

        #region Preloading

        public override void Load(object p)
        {
            MemoryManager.TraceMemory("EndingScene Starting");
            // The package is loaded first because the maps, layout and music below are read from
            // it.
            FileManager.fileSource.LoadPackage("aPak/paks/endingfiles.pak");

            TextureManager.AddMap("boyface", "ending/scenes/boyface", false, false, false);

            _map = TextureManager.AddMap("ending", "ending/library", false, false, true);

            _scoreLayout = new Layout("ending/end.lyb", "ending", true);

            AudioManager.CreateMusic("music/mp3/ending");

            // Collects and waits for finalizers so memory freed during loading is reclaimed before
            // the scene is entered.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Set last, so the flag only turns true once every resource above has been created.
            hasLoaded = true;
        }

        

        #endregion

        #region Scene Setup

        public override void OnEnter()
        {
            base.OnEnter();
            Camera.SetViewFromViewport();

            screenSize = AppMain.screenSize;
            screenScale = AppMain.screenScale;

            Scale = new Vector2(AppMain.screenScale, AppMain.screenScale);
            // A uniform scale plus an offset of half the scaled screen size puts the scene's local
            // origin at the screen centre, which is why the coordinates below are negative on the
            // left and positive on the right.
            Position = AppMain.screenSize * 0.5f * AppMain.screenScale;

            TextureManager.GetMap("boyface").LoadTexture();
            TextureManager.GetMap("ending").LoadTexture(true);


            _scoreLayout.Load();
            

            endingContainer = new Node();
            this.AddChild(endingContainer);


            
            // Two black strips 32 wide and 600 tall; with the positions below they cover x
            // -496..-464 and 464..496, and y -300..300, in local units.
            _blackBarLeft = new ColourRect(new byte[] { 0, 0, 0, 255 }, 32, 600);
            _blackBarRight = new ColourRect(new byte[] { 0, 0, 0, 255 }, 32, 600);

            _blackBarLeft.Position = new Vector2(-496, -300);
            _blackBarRight.Position = new Vector2(464, -300);

            this.AddChild(_blackBarLeft);
            this.AddChild(_blackBarRight);

            // Starts at x=600, just past the right-hand strip.
            _blurBar = new BlurBar(Colors.Black, 2000, 600, 3);
            _blurBar.Position = new Vector2(600, -300);
            this.AddChild(_blurBar);
            

            // Cleared before PlayMusic because the new player's Loop flag is read from it at that
            // moment; the static flag also stays false for any later music.
            AudioManager.loopMusic = false;
            AudioManager.PlayMusic("music/mp3/ending");
            
            //Show Ending Message
            ShowMuseum();

            //Black Bars
            this.AddChild(AppMain.blackBars, 100);
            // Position divided by the scale is half the screen size, so the scene offset plus
            // scale times this local position comes to zero and the shared bars' origin lands on
            // the screen origin.
            AppMain.blackBars.Position = -this.Position/this.Scale.X; 

            //Schedule Update
            this.ScheduleUpdate(0);

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public override void OnExit()
        {
            // Children are removed before the maps are released, so nothing left in the scene
            // still draws from them.
            this.RemoveAllChildren(true);            
            this.UnscheduleUpdate();

            AudioManager.StopMusic();
            // StopMusic above has already ended playback; this frees the loaded track and reports
            // its bytes as unloaded.
            AudioManager.DestroyMusic("music/mp3/ending");
            

            _map = null;
            

            TextureManager.ReleaseMap("boyface");
            TextureManager.ReleaseMap("ending");

            
            base.OnExit();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region Update

        public override void Update(float dt)
        {

            base.Update(dt);
        }

        private void BlurRight()
        {
            // Slides the bar back over 0.9 seconds to its starting x=600.
            _blurBar.RunAction(new MoveTo(new Vector2(600, -300), 0.9f));
        }

        private void BlurLeft()
        {
            // Slides the 2000-wide bar left over 0.9 seconds to x=-2600, so its right edge ends at
            // -600, past the left-hand strip.
            _blurBar.RunAction(new MoveTo(new Vector2(-2600, -300), 0.9f));
        }

        private static Sce.PlayStation.HighLevel.GameEngine2D.DTween _tween1;

        private int TicksToMins(long ticks)
        {
            // Whole minutes, truncated: 754,000,000 ticks (75.4 s) divided by 600,000,000 ticks
            // per minute gives 1.
            int mins = (int)(ticks / System.TimeSpan.TicksPerMinute);
            return mins;
        }


        private int TicksToSecs(long ticks)
        {
            // Seconds within the minute: for 754,000,000 ticks the total is 75 seconds, and
            // subtracting 1 × 60 leaves 15.
            int mins = (int)(ticks / System.TimeSpan.TicksPerMinute);
            int secs = (int)(ticks / System.TimeSpan.TicksPerSecond);
            secs -= mins * 60;
            return secs;
        }

        private void LookRight()
        {
            // Switches the face sprite to another named region of the boy-face map; the two
            // methods below do the same for other faces.
            _boyFace.SetTexturePosition("boyface2");            
        }

        private void LookHalfHappy()
        {
            _boyFace.SetTexturePosition("boyface3");            
        }

        private void LookHappy()
        {
            _boyFace.SetTexturePosition("boyface4");            
        }

        private void Finish()
        {
            // The container is emptied and the scene sprite freed before the scene is replaced.
            endingContainer.RemoveAllChildren(true);
            TextureManager.DestroySprite(ref _sceneSprite);
            NextScene();
        }

        private void NextScene()
        {
            Director.Instance.ReplaceScene(new LoadingScene(new FinalScene()));
        }

        #endregion

        #region

        private static Sce.PlayStation.HighLevel.GameEngine2D.DTween _tween2;

        /// <summary>
        /// Quartic ease-in-out; Ease2 and Ease3 return the same curve.
        /// </summary>
        private static float Ease1(float t)
        {
            return Math.PowEaseInOut(t, 4);
        }

        private static Sce.PlayStation.HighLevel.GameEngine2D.DTween _tween3;

        private static float Ease2(float t)
        {
            return Math.PowEaseInOut(t, 4);
        }

        private static float Ease3(float t)
        {
            return Math.PowEaseInOut(t, 4);
        }

        #endregion
    }
}
