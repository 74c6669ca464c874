using System.Collections.Generic;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Haunter.buildings;
using Haunter.ghosts;
using Haunter.hauntables;
using Haunter.people;
using SFB.layered;

namespace HauntTheHouse.Tests
{
	public class HauntingTests
	{
		static Hauntable Find(Building building, int id)
		{
			return building.hauntables.hauntableList.Find(h => h.hauntableID == id);
		}

		// floats the controlled ghost over the hauntable and possesses it
		static void Possess(Hauntable hauntable)
		{
			Game.Frame();
			Town.Ghost.position = hauntable.position;
			Town.Ghost.velocity = Vector2.Zero;
			Game.Frames(2);
			Game.Press(GamePadButtons.Cross);
			Game.Frames(10);
		}

		// how far the tail's tip is from where it starts at the ghost
		static Vector2 TailReach()
		{
			TextureSpriteLayer tail = BuildingManager.clockTower.ghostSpriteList.layerList[0];
			Vector2 head = tail.sprites[0].Quad.T + tail.sprites[0].Quad.S * 0.5f;
			Vector2 tip = tail.sprites[tail.sprites.Count - 1].Quad.T + tail.sprites[tail.sprites.Count - 1].Quad.S * 0.5f;
			return tip - head;
		}

		[Fact]
		public void GhostsTailFollowsItShrinksIntoAPossessedObjectAndComesBack()
		{
			Town.ContinueNewGame();
			Hauntable clock = BuildingManager.clockTower.hauntables.hauntableList[0];

			Game.Frames(40, GamePadButtons.Right);
			Assert.True(TailReach().X < -40);

			Possess(clock);
			Game.Frames(40);
			Assert.True(clock.isHaunted);
			Assert.True(Town.Ghost.haunting);
			Assert.False(Town.Ghost.faceLayer.visible);
			Assert.True(TailReach().Length() < 1);

			Game.Press(GamePadButtons.Cross);
			Assert.False(clock.isHaunted);
			Assert.False(Town.Ghost.haunting);
			Assert.True(Town.Ghost.faceLayer.visible);
			Game.Frames(40, GamePadButtons.Left);
			Assert.True(TailReach().X > 40);
		}

		[Fact]
		public void HauntingScaresThePeopleInTheRoom()
		{
			TownScene town = Town.ContinueNewGame();
			town.SetBuilding(BuildingManager.museum, 0, true, true, false);
			Building museum = BuildingManager.museum;
			Person person = museum.people.personList.Find(p => p.RoomID > 0 && museum.hauntables.hauntablesByRoomLookup[p.RoomID].Exists(h => h.moveType == 0));
			Hauntable hauntable = museum.hauntables.hauntablesByRoomLookup[person.RoomID].Find(h => h.moveType == 0);
			museum.stats.atmosphere = 100;

			Possess(hauntable);
			List<Person> inRoom = museum.people.GetPeopleInRoom(hauntable.roomID);
			Game.Press(GamePadButtons.Circle);

			Assert.Contains(inRoom, p => p.Fear > 0);
			Assert.Equal(1, museum.stats.hauntsUsed);
		}

		[Fact]
		public void UsingTheLastPowerOfASpecialsTriggerFreesItsGhost()
		{
			TownScene town = Town.ContinueNewGame();
			town.SetBuilding(BuildingManager.museum, 0, true, true, false);
			Building museum = BuildingManager.museum;
			Ghost pharaoh = GhostManager.instance.ghostLookup[Ghost.GHOST_PHARAOH];
			museum.stats.atmosphere = 100;

			Possess(Find(museum, pharaoh.hauntableTrigger));
			foreach (GamePadButtons power in new[] { GamePadButtons.Circle, GamePadButtons.Triangle, GamePadButtons.Square })
			{
				Game.Press(power);
				Game.Frames(130);
			}
			Game.Frames(120);

			Assert.True(pharaoh.found);
			Assert.Equal(2, GameStats.ghostsFound);
			Assert.True(GameStats.ghostsFoundLookup[pharaoh.ghostID]);
			Assert.Equal(1, museum.stats.killed);
			Assert.Equal(1, museum.stats.special);
			Assert.True(GameStats.HasSave());
		}
	}
}
