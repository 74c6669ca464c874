/*
 * Plays the ending's results one building at a time: ShowMuseum creates the tweens and the boy's
 * face, adds them and the score layout, and starts the chain museum, hospital, theatre, ship,
 * clock. Each step calls ShowResults with the next step as its continuation. ShowResults slides in
 * the building's picture, fills the score layout from that building's stats and raises the boy's
 * face. It then queues a timed sequence that changes his look by rank, wipes the blur across and
 * calls the next step. ShowClock removes the score and face, lets the clock fall into place and
 * calls Finish after RESULTS_TIME. ShowMuseum must run first, since the later steps reuse its
 * tweens and sprites.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.textures;

namespace HauntTheHouse
{
    // the ending's results: each haunted building in turn with its results, then the clock tower
    public partial class EndingScene
    {
        /// <summary>
        /// Seconds a building's results stay up after the boy's reactions, and the clock's wait
        /// before Finish.
        /// </summary>
        const float RESULTS_TIME = 3.0f;
        /// <summary>
        /// Seconds between starting the blur and calling the next step.
        /// </summary>
        const float BLUR_TIME = 0.45f;

        /// <summary>
        /// Starts false, so the first wipe is BlurLeft and later wipes alternate.
        /// </summary>
        bool _blurLeft;

        private void ShowMuseum()
        {
            _tween1 = new DTween(Ease1);
            _tween2 = new DTween(Ease2);
            _tween3 = new DTween(Ease3);

            _boyFace = new TextureSprite("boyface", "boyface1");
            _boyFace.Position = new Vector2(-440, -260);

            endingContainer.AddChild(_scoreLayout, 1);
            endingContainer.AddChild(_boyFace, 2);

            // The building number goes to the layout's $building variable, and each step passes
            // its successor as next.
            ShowResults("museum", 1, GameStats.museum, ShowHospital);
        }

        private void ShowHospital()
        {
            ShowResults("hospital", 2, GameStats.hospital, ShowTheatre);
        }

        private void ShowTheatre()
        {
            ShowResults("theatre", 3, GameStats.theatre, ShowShip);
        }

        private void ShowShip()
        {
            ShowResults("ship", 4, GameStats.ship, ShowClock);
        }

        private void ShowResults(string buildingName, int building, BuildingStats stats, Action next)
        {
            ShowPicture(buildingName);

            _scoreLayout.SetVariable("$building", building);
            _scoreLayout.SetVariable("$rank", stats.rank);
            _scoreLayout.SetNumber("$mins", 2, TicksToMins(stats.ticks), false);
            _scoreLayout.SetNumber("$secs", 2, TicksToSecs(stats.ticks), false);
            _scoreLayout.SetNumber("$scared", 2, stats.scared, false);
            _scoreLayout.SetNumber("$jumped", 2, stats.jumped, false);
            _scoreLayout.SetNumber("$killed", 2, stats.killed, false);

            // Starts 300 below and slides to the centre over 0.9 s.
            _scoreLayout.Position = new Vector2(0, -300);
            MoveTo slide = new MoveTo(Vector2.Zero, 0.9f);
            slide.Tween = _tween2;
            _scoreLayout.RunAction(slide);

            // the boy looks at the results, happier the better the rank (1 is the best)
            _boyFace.SetTexturePosition("boyface1");
            _boyFace.Position = new Vector2(-440, -360);
            MoveTo rise = new MoveTo(new Vector2(-440, -260), 0.9f);
            rise.Tween = _tween3;
            _boyFace.RunAction(rise);

            Sequence sequence = new Sequence();
            sequence.Add(new DelayTime(1.0f));
            sequence.Add(new CallFunc(LookRight));
            // Rank 3 or better adds the half-happy look, and rank 1 adds both looks in turn. A
            // rank 1 building takes 1 + 0.5 + 0.5 + 3 + 0.45 = 5.45 s before next runs.
            if (stats.rank <= 3)
            {
                sequence.Add(new DelayTime(0.5f));
                sequence.Add(new CallFunc(LookHalfHappy));
            }
            if (stats.rank <= 1)
            {
                sequence.Add(new DelayTime(0.5f));
                sequence.Add(new CallFunc(LookHappy));
            }
            sequence.Add(new DelayTime(RESULTS_TIME));
            sequence.Add(new CallFunc(Blur));
            sequence.Add(new DelayTime(BLUR_TIME));
            sequence.Add(new CallFunc(next));
            RunAction(sequence);
        }

        private void ShowClock()
        {
            endingContainer.RemoveChild(_scoreLayout, false);
            endingContainer.RemoveChild(_boyFace, true);

            _clockSprite = new TextureSprite("ending", "clock");
            // Centred horizontally and starting at y 300, it falls until centred vertically.
            _clockSprite.Position = new Vector2(-((TextureSprite)_clockSprite).OriginalSize.X * 0.5f, 300);
            endingContainer.AddChild(_clockSprite, 0);

            MoveTo fall = new MoveTo(new Vector2(_clockSprite.Position.X, -((TextureSprite)_clockSprite).OriginalSize.Y * 0.5f), 0.9f);
            fall.Tween = _tween1;
            _clockSprite.RunAction(fall);

            Sequence sequence = new Sequence();
            sequence.Add(new DelayTime(RESULTS_TIME));
            sequence.Add(new CallFunc(Finish));
            RunAction(sequence);
        }

        // the building's picture slides in from the right
        private void ShowPicture(string name)
        {
            // The previous building's picture is removed before the new one is added.
            if (_sceneSprite != null)
            {
                endingContainer.RemoveChild(_sceneSprite, true);
            }

            TextureSprite picture = new TextureSprite("ending", name);
            // Enters from x 480 and slides left until centred, keeping its vertical centring.
            picture.Position = new Vector2(480, -picture.OriginalSize.Y * 0.5f);
            endingContainer.AddChild(picture, 0);

            MoveTo slide = new MoveTo(new Vector2(-picture.OriginalSize.X * 0.5f, picture.Position.Y), 0.9f);
            slide.Tween = _tween1;
            picture.RunAction(slide);

            _sceneSprite = picture;
        }

        // the blur bar wipes across the screen, one way then the other
        private void Blur()
        {
            if (_blurLeft)
            {
                BlurRight();
            }
            else
            {
                BlurLeft();
            }
            // Flips after each wipe, so consecutive buildings wipe in opposite directions.
            _blurLeft = !_blurLeft;
        }
    }
}
