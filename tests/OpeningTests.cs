/*
 * Drives a new game from the title scene frame by frame through Game, checking which scene runs
 * and which step the tutorial is on. NewGame wipes and resets the saved stats first, so Cross on
 * the title starts a game with no save. Scenes after a LoadingScene are loaded on a worker thread,
 * so the tests wait with sleeps and SpinWait as well as frames.
 */
using System.Threading;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Haunter.ghosts;

namespace HauntTheHouse.Tests
{
	// the scenes a new game goes through before the town
	public class OpeningTests
	{
		static void NewGame()
		{
			GameStats.Wipe();
			GameStats.Reset();
			Game.Start(new TitleScene());
			Game.Press(GamePadButtons.Cross);
		}

		[Fact]
		public void WithNoSaveCrossLoadsTheIntroOnAWorkerThreadBehindTheLoadingScene()
		{
			NewGame();
			LoadingScene loading = Game.RunUntil<LoadingScene>();
			IntroScene intro = Town.Get<IntroScene>(loading, "_nextScene");

			Game.Frames(5);
			Thread.Sleep(100);
			// Five frames and a 100 ms wait leave the intro unloaded, so loading does not begin
			// until a later frame. The next frame starts it, and the loading scene stays current
			// until the frame after loading ends.
			Assert.False(intro.hasLoaded);
			Game.Frame();
			Assert.True(SpinWait.SpinUntil(() => intro.hasLoaded, 10000));
			Assert.Same(loading, Director.Instance.CurrentScene);

			Game.Frame();
			Assert.Same(intro, Director.Instance.CurrentScene);
		}

		[Fact]
		public void IntroCreditsRunToTheirEndThenGoToTheTutorial()
		{
			NewGame();
			Game.RunUntil<IntroScene>();

			int frames = 0;
			while (Director.Instance.CurrentScene is IntroScene && frames < 2000)
			{
				Game.Frame();
				frames++;
			}

			// The loop stops at 2000 frames, so an intro that never ends gives 2000 and fails the
			// range check as well as the type check.
			Assert.InRange(frames, 1000, 1999);
			Assert.IsType<LoadingScene>(Director.Instance.CurrentScene);
			// the intro destroyed the title's music as it played, and so stopped it
			Assert.Null(Game.Music);
			Game.RunUntil<TutorialScene>();
		}

		static int Step(TutorialScene tutorial)
		{
			return Town.Get<int>(tutorial, "_currentFrame");
		}

		[Fact]
		public void TutorialStepsBackAndForthHoldsStepFiveUntilTheGhostPossessesAndEndsInTheTown()
		{
			NewGame();
			Game.RunUntil<IntroScene>();
			Game.Press(GamePadButtons.Triangle);
			TutorialScene tutorial = Game.RunUntil<TutorialScene>();
			// Waits up to 300 frames for the tutorial to leave step 0. The ghost's position at
			// that point is kept as the spot over the bell used for the possession below.
			for (int i = 0; i < 300 && Step(tutorial) == 0; i++)
			{
				Game.Frame();
			}
			Ghost ghost = GhostManager.instance.ghost;
			Vector2 overBell = ghost.position;

			for (int step = 2; step <= 5; step++)
			{
				Game.Press(GamePadButtons.Cross);
				Assert.Equal(step, Step(tutorial));
			}
			// Triangle steps back one, from 5 to 4, and Cross returns to 5. Step 5 holds while the
			// ghost is 300 units away: Cross there neither possesses nor advances. Only over the
			// bell does Cross possess and move to step 6.
			Game.Press(GamePadButtons.Triangle);
			Assert.Equal(4, Step(tutorial));
			Game.Press(GamePadButtons.Cross);

			ghost.position = overBell + new Vector2(0, 300);
			Game.Frames(2);
			Game.Press(GamePadButtons.Cross);
			Assert.Equal(5, Step(tutorial));
			Assert.False(ghost.haunting);

			ghost.position = overBell;
			ghost.velocity = Vector2.Zero;
			Game.Frames(2);
			Game.Press(GamePadButtons.Cross);
			Assert.True(ghost.haunting);
			Assert.Equal(6, Step(tutorial));
			for (int step = 7; step <= 14; step++)
			{
				Game.Press(GamePadButtons.Cross);
				Assert.Equal(step, Step(tutorial));
			}
			Game.Press(GamePadButtons.Cross);
			Game.RunUntil<TownScene>();
		}
	}
}
