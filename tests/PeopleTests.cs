using Xunit;
using Haunter.buildings;
using Haunter.buildings.graph;
using Haunter.people;
using Haunter.people.actions;

namespace HauntTheHouse.Tests
{
	public class PeopleTests
	{
		static Building Museum()
		{
			TownScene town = Town.ContinueNewGame();
			town.SetBuilding(BuildingManager.museum, 0, true, true, false);
			Game.Frame();
			return BuildingManager.museum;
		}

		static int RunUntilGone(Building building, Person person)
		{
			int frames = 0;
			while (building.people.personList.Contains(person) && frames < 3000)
			{
				Game.Frame();
				frames++;
			}
			return frames;
		}

		[Fact]
		public void FearTakesAPersonThroughWorryDreadPanicAndFreakingOut()
		{
			Person person = Museum().people.personList[0];

			person.Fear = 25;
			Assert.IsType<PersonWorrying>(Town.Get<object>(person, "_currentAction"));
			person.Fear = 45;
			Assert.IsType<PersonDreading>(Town.Get<object>(person, "_currentAction"));
			Assert.False(person.isLeaving);
			person.Fear = 65;
			Assert.IsType<PersonPanicking>(Town.Get<object>(person, "_currentAction"));
			Assert.True(person.isLeaving);
			person.Fear = 95;
			Assert.IsType<PersonFreaking>(Town.Get<object>(person, "_currentAction"));
			Assert.True(person.isSuicidal);

			Game.Frames(5);
			Assert.Equal("_face_freakout" + person.gender, person.display.player.innerPlayheads["_face"].sequence);
		}

		[Fact]
		public void PanickedPersonRunsOutOfAnExitAndIsCountedScared()
		{
			Building museum = Museum();
			Person person = museum.people.personList[0];
			int people = museum.stats.people;

			person.isForcedOut = true;
			person.Fear = 85;

			Assert.True(RunUntilGone(museum, person) < 3000);
			Assert.True(person.isExiting);
			Assert.Equal(1, museum.stats.scared);
			Assert.Equal(people - 1, museum.stats.people);
			Assert.False(museum.peopleDirty);
		}

		[Fact]
		public void FreakedOutPersonNearAWindowJumpsAndIsCountedJumped()
		{
			Building museum = Museum();
			Person person = museum.people.personList[0];
			BuildingNode window = museum.graph.nodesList.Find(n => n.type == BuildingNode.WINDOW);
			person.currentVert = window.verts[0];
			person.currentVertPosition = window.verts[0].length * 0.5f;
			Game.Frame();

			person.Fear = 100;

			Assert.True(RunUntilGone(museum, person) < 3000);
			Assert.True(person.isJumping);
			Assert.Equal(1, museum.stats.jumped);
			Assert.Equal(0, museum.stats.scared);
		}

		[Fact]
		public void JoiningAConversationSendsBothTalkersToTheirPlacesOnTheirFloor()
		{
			Building museum = Museum();
			Person a = museum.people.personList[0];
			Person b = museum.people.personList[1];
			BuildingVert vert = museum.roomLookup[1].verts.Find(v => v.length > 200);
			a.currentVert = b.currentVert = vert;
			a.currentVertPosition = 40;
			b.currentVertPosition = 120;
			a.convo = b.convo = null;
			Game.Frame();
			BuildingVert far = museum.roomLookup[museum.roomList.Count].verts[0];
			b.SetTarget(far, 1);
			a.direction = 1;

			a.LookForConversation();

			Assert.Same(a.convo, b.convo);
			Assert.Same(vert, b.targetVert);
			Assert.Null(b.targetPath);
		}
	}
}
