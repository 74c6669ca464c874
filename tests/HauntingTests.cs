/*
 * Checks haunting through the game loop. Each test starts a new game through Town.ContinueNewGame,
 * or through Museum, which also moves the town to the museum building. It then floats the
 * controlled ghost onto a hauntable with Possess and presses pad buttons through Game, one frame
 * per call. Results are read from hauntable and ghost flags, the building's stats, GameStats and
 * HUD.layout variables. These are static game objects shared between tests, so the tests depend on
 * the assembly setting that turns off parallel test runs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Haunter.buildings;
using Haunter.ghosts;
using Haunter.hauntables;
using Haunter.hud;
using Haunter.people;
using SFB.audio;
using SFB.layered;
using SFB.memory;

namespace HauntTheHouse.Tests
{
	public class HauntingTests
	{
		/// <summary>
		/// List.Find gives null when no hauntable has this ID, so a wrong ID shows up as a null
		/// reference in the caller rather than here.
		/// </summary>
		static Hauntable Find(Building building, int id)
		{
			return building.hauntables.hauntableList.Find(h => h.hauntableID == id);
		}

		// floats the controlled ghost over the hauntable and possesses it
		static void Possess(Hauntable hauntable)
		{
			// One frame runs before the ghost is placed. Velocity is zeroed so the ghost does not
			// drift off the hauntable during the two frames before Cross, and the ten frames after
			// the press let the possession play out before the caller checks it.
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
			// The first layer of the clock tower's ghost sprite list is taken as the tail. Each
			// end point is a sprite's centre, its quad corner T plus half its size S, so a first
			// sprite at T (100, 50) with S (20, 20) gives a head of (110, 60).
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

			// Holding Right for 40 frames moves the ghost right, so the tip trails more than 40
			// units to the left of the head; holding Left after the release should leave it more
			// than 40 units to the right.
			Game.Frames(40, GamePadButtons.Right);
			Assert.True(TailReach().X < -40);

			Possess(clock);
			Game.Frames(40);
			Assert.True(clock.isHaunted);
			Assert.True(Town.Ghost.haunting);
			Assert.False(Town.Ghost.faceLayer.visible);
			// A reach under one unit means the tail has drawn in to the head sprite while the
			// clock is possessed.
			Assert.True(TailReach().Length() < 1);

			// A second Cross press leaves the clock, and the flags and the face come back at once,
			// before any more frames run.
			Game.Press(GamePadButtons.Cross);
			Assert.False(clock.isHaunted);
			Assert.False(Town.Ghost.haunting);
			Assert.True(Town.Ghost.faceLayer.visible);
			Game.Frames(40, GamePadButtons.Left);
			Assert.True(TailReach().X > 40);
		}

		static Building Museum()
		{
			TownScene town = Town.ContinueNewGame();
			town.SetBuilding(BuildingManager.museum, 0, true, true, false);
			return BuildingManager.museum;
		}

		[Fact]
		public void PowersWaitForTheAtmosphereThenScareThePeopleInTheRoomAndRaiseIt()
		{
			Building museum = Museum();
			// The person must be in a room with an ID above zero that holds a still hauntable
			// (moveType 0) with at least two powers. The next line runs the same match on that
			// room, so it gives the first such hauntable there. If the museum had no such pair,
			// Find would give null and the test would fail on a null reference.
			Person person = museum.people.personList.Find(p => p.RoomID > 0 && museum.hauntables.hauntablesByRoomLookup[p.RoomID].Exists(h => h.moveType == 0 && h.haunting.powers.Count > 1));
			Hauntable hauntable = museum.hauntables.hauntablesByRoomLookup[person.RoomID].Find(h => h.moveType == 0 && h.haunting.powers.Count > 1);
			float level = hauntable.haunting.powers[1].level;
			// Atmosphere is set one below the second power's level. The test expects Triangle to
			// use that power, so the first press must be refused, leaving hauntsUsed at 0.
			museum.stats.atmosphere = level - 1;

			Possess(hauntable);
			// The list is taken before the power fires, so it holds the people who were in the
			// room when the power was used.
			List<Person> inRoom = museum.people.GetPeopleInRoom(hauntable.roomID);
			Game.Press(GamePadButtons.Triangle);
			Assert.False(hauntable.isHaunting);
			Assert.Equal(0, museum.stats.hauntsUsed);

			// At exactly the power's level the press succeeds, so the check is inclusive: level
			// minus one fails and level passes.
			museum.stats.atmosphere = level;
			Game.Press(GamePadButtons.Triangle);
			Assert.True(hauntable.isHaunting);
			Assert.Contains(inRoom, p => p.Fear > 0);
			Assert.True(museum.stats.atmosphere > level);
			Assert.Equal(1, museum.stats.hauntsUsed);
		}

		[Fact]
		public void MoveKeysPushAPossessedMovableObject()
		{
			Building museum = Museum();
			Hauntable hauntable = museum.hauntables.hauntableList.Find(h => h.moveType > 0);
			Possess(hauntable);
			float x = hauntable.position.X;

			Game.Frames(30, GamePadButtons.Right);
			Assert.True(hauntable.position.X > x + 5);
			Assert.Equal(1, museum.stats.hauntsUsed);

			// the move sound's memory is given back when it stops
			Game.Frame();
			// The byte count is read from a private static field by reflection. Both values are
			// boxed and Assert.Equal compares them by value, so the last check shows that stopping
			// the sound puts the count back to exactly what it was.
			FieldInfo resourceBytes = typeof(MemoryManager).GetField("_resourceBytes", BindingFlags.Static | BindingFlags.NonPublic);
			object bytes = resourceBytes.GetValue(null);
			AudioManager.PlayShortSound(hauntable.moveSound, true, 1f);
			Assert.NotEqual(bytes, resourceBytes.GetValue(null));
			AudioManager.StopShortSound(hauntable.moveSound);
			Assert.Equal(bytes, resourceBytes.GetValue(null));
		}

		[Fact]
		public void PowersReadTheirDecimalsTheSameInEveryCulture()
		{
			XmlDocument power = new XmlDocument();
			// The level attribute is 12.5 written with a dot. de-DE uses a comma as its decimal
			// separator, so a parse that followed the current culture would not give 12.5 here:
			// float.Parse under de-DE reads the dot as a group separator and gives 125.
			power.LoadXml("<power id=\"1\" name=\"rattle\" sound=\"bell\" delay=\"0\" level=\"12.5\" strength=\"30\" volume=\"0.5\" length=\"30\"/>");
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(12.5f, new HauntPower(power.DocumentElement).level);
			}
			finally
			{
				// Culture is per thread, so restoring it in finally keeps a failed assertion from
				// leaving later tests running under de-DE.
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void HudShowsThePowersTheAtmosphereReachesAndMoveForMovableObjects()
		{
			TownScene town = Town.ContinueNewGame();
			Hauntable still = BuildingManager.museum.hauntables.hauntableList.Find(h => h.moveType == 0 && h.haunting.powers.Count == 3);
			Hauntable movable = BuildingManager.museum.hauntables.hauntableList.Find(h => h.moveType > 0);
			// With atmosphere one below the second power's level, $power2 shows 5. Raising
			// atmosphere to that level turns it into 3 without another call to OverHauntable, so
			// setting Atmosphere updates the powers shown for the hauntable the ghost is over.
			// $crossAction is 20 plus the ID, so ID 7 would give 27.
			town.hud.Atmosphere = still.haunting.powers[1].level - 1;

			town.hud.OverHauntable(still);
			Assert.Equal(5, HUD.layout.GetVariable("$power2"));
			Assert.Equal(20 + still.hauntableID, HUD.layout.GetVariable("$crossAction"));
			town.hud.Atmosphere = still.haunting.powers[1].level;
			Assert.Equal(3, HUD.layout.GetVariable("$power2"));

			// For a movable hauntable $power1 shows 4, and OutHauntable sets both power slots back
			// to 0.
			town.hud.OverHauntable(movable);
			Assert.Equal(4, HUD.layout.GetVariable("$power1"));
			town.hud.OutHauntable();
			Assert.Equal(0, HUD.layout.GetVariable("$power1"));
			Assert.Equal(0, HUD.layout.GetVariable("$power2"));
		}

		[Fact]
		public void UsingTheLastPowerOfASpecialsTriggerFreesItsGhost()
		{
			Building museum = Museum();
			Ghost pharaoh = GhostManager.instance.ghostLookup[Ghost.GHOST_PHARAOH];
			// Atmosphere 100 is expected to reach every power of the trigger. Each of the three
			// buttons fires one power, and the 130 frames after each press let that haunt run
			// before the next press; 120 more frames follow for the freed ghost to be counted.
			museum.stats.atmosphere = 100;

			Possess(Find(museum, pharaoh.hauntableTrigger));
			foreach (GamePadButtons power in new[] { GamePadButtons.Circle, GamePadButtons.Triangle, GamePadButtons.Square })
			{
				Game.Press(power);
				Game.Frames(130);
			}
			Game.Frames(120);

			Assert.True(pharaoh.found);
			// The found count reaching 2 means one ghost already counts as found in a fresh game,
			// with the pharaoh as the second. $bells on the HUD shows the same count, and HasSave
			// shows the result was written to the save.
			Assert.Equal(2, GameStats.ghostsFound);
			Assert.Equal(2, HUD.layout.GetVariable("$bells"));
			Assert.True(GameStats.ghostsFoundLookup[pharaoh.ghostID]);
			Assert.Equal(1, museum.stats.killed);
			Assert.Equal(1, museum.stats.special);
			Assert.True(GameStats.HasSave());
		}
	}
}
