/*
 * Checks museum people: fear levels and the actions they set, leaving by an exit or a window,
 * conversations, and the building graph's paths. Museum moves the town to the museum and runs one
 * frame before people are used. Fear is set directly and the action change is checked at once,
 * with frames run only where movement has to happen.
 */
using Xunit;
using Sce.PlayStation.Core;
using Haunter.buildings;
using Haunter.buildings.graph;
using Haunter.hud;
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

		/// <summary>
		/// A return of 3000 means the person was still in the list, which the callers treat as
		/// failure.
		/// </summary>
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

			// The action switches as soon as Fear is set: 25 gives worrying, 45 dreading, 65
			// panicking and leaving, and 95 freaking out and suicidal.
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

			// With isForcedOut and fear 85, the person is expected to leave through an exit. The
			// count of people falls by one and scared rises to 1, while $museumLeft is expected to
			// still show the count from before.
			person.isForcedOut = true;
			person.Fear = 85;

			Assert.True(RunUntilGone(museum, person) < 3000);
			Assert.True(person.isExiting);
			Assert.Equal(1, museum.stats.scared);
			Assert.Equal(people - 1, museum.stats.people);
			Assert.False(museum.peopleDirty);
			Assert.Equal(people, HUD.layout.GetVariable("$museumLeft"));
		}

		[Fact]
		public void FreakedOutPersonNearAWindowJumpsAndIsCountedJumped()
		{
			Building museum = Museum();
			Person person = museum.people.personList[0];
			// The person is put halfway along the first vert of a window node, and one frame runs
			// before fear 100. A jump counts in jumped and not in scared.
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
		public void PeopleJoinAConversationAtTheirPlacesOnItsFloorAndLeaveItWhenScared()
		{
			Building museum = Museum();
			Person a = museum.people.personList[0];
			Person b = museum.people.personList[1];
			// a and b stand 80 apart on the same long vert of room 1 with no conversation. b is
			// given a target in the room whose ID is the room count, and a faces the higher
			// positions where b stands. Joining replaces b's target with the shared vert and
			// clears b's path.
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

			// a third joins; a scared member leaves, and the last two part when one more goes
			Person c = museum.people.personList[2];
			c.currentVert = vert;
			c.currentVertPosition = 160;
			c.convo = null;
			Game.Frame();
			c.direction = -1;
			c.LookForConversation();
			PersonConvo convo = a.convo;
			Assert.Same(convo, c.convo);
			Assert.Equal(3, convo.membersNum);
			Person talker = convo.personTalking;
			// The talker keeps its place at fear 45, while another member at fear 45 leaves the
			// conversation.
			talker.Fear = 45;
			Assert.Same(convo, talker.convo);
			Person[] others = convo.members.FindAll(p => p != talker).ToArray();
			others[0].Fear = 45;
			Assert.Null(others[0].convo);
			Assert.Equal(2, convo.membersNum);
			others[1].Fear = 45;
			Assert.Equal(0, convo.membersNum);
			Assert.Null(talker.convo);
			Assert.Null(others[1].convo);
		}

		[Fact]
		public void PathsRunAlongConnectedNodesFromTheStartVertToTheGoalVert()
		{
			Building museum = Museum();
			BuildingVert start = museum.roomLookup[1].verts.Find(v => v.nodeDiff.Y == 0 && v.length > 100);
			BuildingVert goal = museum.roomLookup[museum.roomList.Count].verts[0];

			// FindPath takes the start as a position one short of the vert's end and the goal as a
			// position 1 along the goal vert. The path is a linked list: its first node is an end
			// of the start vert, and each next node is among the previous node's connections. The
			// loop stops on the entry before last, whose link to the last node is the goal vert.
			BuildingPath path = museum.graph.FindPath(start, start.length - 1, goal, 1);

			Assert.True(path.node == start.node1 || path.node == start.node2);
			while (path.next.next != null)
			{
				Assert.Contains(path.next.node, path.node.connections);
				path = path.next;
			}
			Assert.Same(goal, path.node.vertLookup[path.next.node]);

			// A point 5 above the middle of the flat start vert maps back to that vert at half its
			// length, within two decimals. A point past node2 along nodeDiff maps to the vert's
			// full length, so positions are clamped at its end.
			Vector2 above = start.GetVector2(start.length * 0.5f) + new Vector2(0, 5);
			BuildingGraphPosition nearest = BuildingVert.GetNearestPosition(museum.graph.verts, above);
			Assert.Same(start, nearest.vert);
			Assert.Equal(start.length * 0.5f, nearest.position, 2);
			Assert.Equal(start.length, start.GetClosestPosition(start.node2.position + start.nodeDiff), 3);
		}
	}
}
