/*
 * xUnit checks of the title screen and of GameStats saving. Both tests call GameStats.Reset first
 * so that state left by earlier tests cannot leak in. The Game helper drives the scenes by
 * pressing buttons and running frames.
 */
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

			// with a save present, Circle brings up the warning, and Triangle dismisses it without
			// leaving the title scene.
			Game.Press(GamePadButtons.Circle);
			Assert.True(title.warning.Visible);
			Game.Press(GamePadButtons.Triangle);
			Assert.False(title.warning.Visible);
			Assert.Same(title, Director.Instance.CurrentScene);

			// Circle then Cross confirms the new game; ghostsFound dropping from the saved 5 to 1
			// shows that the save's state was replaced.
			Game.Press(GamePadButtons.Circle);
			Game.Press(GamePadButtons.Cross);
			Game.RunUntil<IntroScene>();
			Assert.Equal(1, GameStats.ghostsFound);
		}

		[Fact]
		public void WhatGameStatsSavesIsWhatItLoads()
		{
			GameStats.Reset();
			GameStats.ghostsFound = 4;
			GameStats.currentGhost = 7;
			GameStats.ghostsFoundLookup[7] = true;
			GameStats.hospital.people = 0;
			GameStats.theatre.jumped = 3;
			GameStats.ship.special = 1;
			// this value is above the int range, so it checks that all 64 bits of ticks survive
			// the round trip.
			GameStats.ship.ticks = 1234567890123L;
			GameStats.ship.atmosphere = 42.5f;
			GameStats.ship.hauntsUsedLookup[144, 3] = true;
			GameStats.museum.hauntsMovedLookup[9] = true;
			GameStats.Save();

			// Reset before Load, so every assert below passes only on loaded values and not on
			// what was still in memory.
			GameStats.Reset();
			GameStats.Load();

			Assert.Equal(4, GameStats.ghostsFound);
			Assert.Equal(7, GameStats.currentGhost);
			Assert.True(GameStats.ghostsFoundLookup[7]);
			// the unset neighbouring entries here and below show that only the entries that were
			// set come back true.
			Assert.False(GameStats.ghostsFoundLookup[6]);
			Assert.Equal(0, GameStats.hospital.people);
			Assert.Equal(3, GameStats.theatre.jumped);
			Assert.Equal(1, GameStats.ship.special);
			Assert.Equal(1234567890123L, GameStats.ship.ticks);
			Assert.Equal(42.5f, GameStats.ship.atmosphere);
			Assert.True(GameStats.ship.hauntsUsedLookup[144, 3]);
			Assert.False(GameStats.ship.hauntsUsedLookup[144, 2]);
			Assert.True(GameStats.museum.hauntsMovedLookup[9]);
		}
	}
}
