using Xunit;
using HauntTheHouse;
using Haunter.buildings;
using Haunter.ghosts;
using Sce.PlayStation.Core.Input;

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

			Assert.Same(BuildingManager.clockTower, town.currentBuilding);
			Assert.Equal(Ghost.GHOST_THIEF, Town.Ghost.ghostType);
			Assert.Same(BuildingManager.clockTower, Town.Ghost.building);
			Assert.Same(BuildingManager.museum, GhostManager.instance.ghostLookup[Ghost.GHOST_PHARAOH].building);
		}
	}
}
