using Xunit;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace HauntTheHouse.Tests
{
	public class TitleTests
	{
		[Fact]
		public void StartingAgainOverASaveAsksFirstThenBeginsANewGame()
		{
			GameStats.Reset();
			GameStats.ghostsFound = 5;
			GameStats.Save();
			Game.Start(new TitleScene());
			TitleScene title = (TitleScene)Director.Instance.CurrentScene;

			Game.Press(GamePadButtons.Circle);
			Assert.True(title.warning.Visible);
			Game.Press(GamePadButtons.Triangle);
			Assert.False(title.warning.Visible);
			Assert.Same(title, Director.Instance.CurrentScene);

			Game.Press(GamePadButtons.Circle);
			Game.Press(GamePadButtons.Cross);
			Game.RunUntil<IntroScene>();
			Assert.Equal(1, GameStats.ghostsFound);
		}
	}
}
