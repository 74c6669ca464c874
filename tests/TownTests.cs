/*
 * tests of the town that start from a saved state through the Town helpers. They cover where a
 * continued save puts the current ghost, moving between buildings by holding a direction, and
 * taking control of other ghosts with Cross or L. They also follow a cleared game through the
 * ending and final scenes back to the title and its music.
 */
using System.Collections.Generic;
using Xunit;
using HauntTheHouse;
using Haunter.buildings;
using Haunter.ghosts;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using SFB.audio;

namespace HauntTheHouse.Tests
{
	public class TownTests
	{
		[Fact]
		public void SavedGameContinuesStraightIntoTheClockTower()
		{
			GameStats.Reset();
			GameStats.ghostsFoundLookup[3] = true;
			GameStats.ghostsFound = 2;
			GameStats.currentGhost = 3;
			TownScene town = Town.Continue();

			// currentGhost 3 is the thief, so continuing puts both the town and the ghost in the
			// clock tower; the pharaoh meanwhile stays in the museum.
			Assert.Same(BuildingManager.clockTower, town.currentBuilding);
			Assert.Equal(Ghost.GHOST_THIEF, Town.Ghost.ghostType);
			Assert.Same(BuildingManager.clockTower, Town.Ghost.building);
			Assert.Same(BuildingManager.museum, GhostManager.instance.ghostLookup[Ghost.GHOST_PHARAOH].building);
		}

		// the buildings the town shows while the ghost floats one way for a while
		static List<string> Float(TownScene town, GamePadButtons direction, int frames)
		{
			// a name is added only when it differs from the last one, so clock, clock, hospital is
			// recorded as clock, hospital.
			List<string> shown = new List<string> { town.currentBuilding.buildingName };
			for (int i = 0; i < frames; i++)
			{
				Game.Frame(direction);
				if (town.currentBuilding.buildingName != shown[shown.Count - 1])
				{
					shown.Add(town.currentBuilding.buildingName);
				}
			}
			return shown;
		}

		[Fact]
		public void GhostFloatsFromTheClockTowerToTheMuseumAndTheShipAndNoFurther()
		{
			TownScene town = Town.ContinueNewGame();

			// heading left stops at the museum, and heading right goes all the way across but ends
			// at the ship, so these are the two ends.
			Assert.Equal(new[] { "clock", "hospital", "museum" }, Float(town, GamePadButtons.Left, 600));
			Assert.Equal(new[] { "museum", "hospital", "clock", "theatre", "ship" }, Float(town, GamePadButtons.Right, 1200));
			Assert.Same(BuildingManager.ship, Town.Ghost.building);
		}

		[Fact]
		public void CrossNearAFoundGhostInTheClockTowerTakesControlOfItAndSavesAndMoansWithNothingNear()
		{
			GameStats.Reset();
			GameStats.ghostsFoundLookup[3] = true;
			GameStats.ghostsFound = 2;
			Town.Continue();
			Ghost boy = Town.Ghost;
			Ghost thief = GhostManager.instance.ghostLookup[Ghost.GHOST_THIEF];
			// wiping before the presses means the final Load can only find a save made by taking
			// control.
			GameStats.Wipe();

			// 200 units below the thief's clock position counts as nothing near, so Cross makes
			// the boy moan and he stays in control.
			boy.position = thief.clockPosition + new Vector2(0, 200);
			Game.Frames(2);
			Game.Press(GamePadButtons.Cross);
			Assert.True(Town.Get<bool>(boy, "_isMoaning"));
			Assert.Same(boy, Town.Ghost);

			Game.Frames(30);
			boy.position = thief.position;
			// the velocity is zeroed so that the boy does not drift off the thief during the two
			// frames before Cross.
			boy.velocity = Vector2.Zero;
			Game.Frames(2);
			Game.Press(GamePadButtons.Cross);

			Assert.Same(thief, Town.Ghost);
			GameStats.Reset();
			GameStats.Load();
			Assert.Equal(thief.ghostID, GameStats.currentGhost);
		}

		[Fact]
		public void TakingControlOfAGhostWaitingInAnotherBuildingGoesThere()
		{
			TownScene town = Town.ContinueNewGame();
			Game.Frames(30);

			// past the clock tower's right edge, in its own building
			GhostManager.instance.ghostLookup[Ghost.GHOST_NURSE].position = new Vector2(1000, 0);
			Game.Press(GamePadButtons.L);
			// the 80 frames let the switch finish, which isSwitchingGhost being false confirms.
			Game.Frames(80);

			Assert.Equal(Ghost.GHOST_NURSE, Town.Ghost.ghostType);
			Assert.Same(BuildingManager.hospital, town.currentBuilding);
			Assert.Same(BuildingManager.hospital, Town.Ghost.building);
			Assert.False(GhostManager.instance.isSwitchingGhost);
		}

		[Fact]
		public void ClearedGameGoesThroughTheEndingAndFinalScenesBackToTheTitle()
		{
			GameStats.Reset();
			// all four buildings at (0, 0) and all ten ghosts found make continuing lead straight
			// into the ending.
			GameStats.museum = new BuildingStats(0, 0);
			GameStats.hospital = new BuildingStats(0, 0);
			GameStats.theatre = new BuildingStats(0, 0);
			GameStats.ship = new BuildingStats(0, 0);
			for (int i = 0; i < 10; i++)
			{
				GameStats.ghostsFoundLookup[i] = true;
			}
			GameStats.ghostsFound = 10;
			Town.Continue();

			Game.RunUntil<EndingScene>();
			// by the time the ending scene runs, the save is already gone.
			Assert.False(GameStats.HasSave());
			Game.RunUntil<FinalScene>();
			Game.Press(GamePadButtons.Cross);
			Game.RunUntil<TitleScene>(1);

			// the final scene stopped the title's music and the title plays it again; a destroyed track plays once made again
			Assert.NotNull(Game.Music);
			AudioManager.SetMusicVolume(1);
			Assert.Equal(0.8f, Game.Music.Volume);
			AudioManager.DestroyMusic("music/mp3/menu");
			AudioManager.PlayMusic("music/mp3/menu");
			Assert.Null(Game.Music);
			AudioManager.CreateMusic("music/mp3/menu");
			AudioManager.PlayMusic("music/mp3/menu");
			object menu = Game.Music;
			Assert.NotNull(menu);
			// playing the track that is already playing keeps the same music object.
			AudioManager.PlayMusic("music/mp3/menu");
			Assert.Same(menu, Game.Music);
		}
	}
}
