/*
 * Generates each building's game data from a BuildingDef. Write splits the floors into rooms and
 * threads a walking graph of nodes through them, with stairs, doorways and street exits. It then
 * calls MakeHauntables to place and equip the hauntables. It writes the room, foreground and wall
 * layouts, the node graph, the physics boxes and the hauntable records into one buildingData.bub
 * stream, and adds that, the building's texture map and each hauntable's map and animation to the
 * pak. Node and room ids are list positions plus one, which every nodes[id - 1] lookup relies on,
 * and the hauntables' sound names are gathered without repeats into the caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataGen
{
	// a building: floors of rooms side by side, storey above storey, with its hauntables' ids
	public class BuildingDef
	{
		public string name;
		/// <summary>
		/// Left and right are the outer x of every floor, and floor f stands at baseY + f * storey.
		/// Ground is the index of the street-level floor: the exits go there, and outer room ends
		/// on floors above it become windows.
		/// </summary>
		public int left, right, baseY, storey, ground;
		/// <summary>
		/// rooms[f] counts the rooms on floor f, bottom floor first, so its length is the floor
		/// count.
		/// </summary>
		public int[] rooms;
		/// <summary>
		/// Hauntable ids run from firstId to firstId + count - 1.
		/// </summary>
		public int firstId, count;
		public int maxPowers;
		/// <summary>
		/// Parallel to triggerPowers: a listed id gets exactly that power count. Both start empty,
		/// so Array.IndexOf finds nothing for buildings without triggers.
		/// </summary>
		public int[] triggers = new int[0];
		public int[] triggerPowers = new int[0];
		public string[] blackBoxes;

		public BuildingDef(string name, int left, int right, int baseY, int storey, int ground, int[] rooms, int firstId, int count, int maxPowers, params string[] blackBoxes)
		{
			this.name = name;
			this.left = left;
			this.right = right;
			this.baseY = baseY;
			this.storey = storey;
			this.ground = ground;
			this.rooms = rooms;
			this.firstId = firstId;
			this.count = count;
			this.maxPowers = maxPowers;
			this.blackBoxes = blackBoxes;
		}

		/// <summary>
		/// Returns the same def so the call can chain onto the constructor inside the Town
		/// initializer.
		/// </summary>
		public BuildingDef Triggers(int[] ids, int[] powers)
		{
			triggers = ids;
			triggerPowers = powers;
			return this;
		}
	}

	public class Room
	{
		public int id, floor, left, right, y;
		public List<int> nodes = new List<int>();
		public List<Hauntable> hauntables = new List<Hauntable>();
	}

	public class Node
	{
		public int id, room, x, y, type = 1;
		public List<string> connections = new List<string>();
	}

	public class Power
	{
		public string name, sound;
		public int level, strength, volume, length, delay;
	}

	public class Hauntable
	{
		public int id, room, x, y, w, h, moveType, moveStrength;
		public bool solid;
		public string name, moveSound;
		public List<Power> powers = new List<Power>();
	}

	// the buildings' data (buildingData.bub), maps, and their hauntables' maps and animations
	public static class Buildings
	{
		/// <summary>
		/// MakeHauntables picks names modulo one less than this length, so the last entry is
		/// reached only through the tutorial's override.
		/// </summary>
		public static readonly string[] PowerNames = { "SHAKE", "RATTLE", "SPIN", "SLAM", "WAIL", "FLICKER", "TOPPLE", "SMASH", "CREAK", "HOWL", "CHIME", "GROAN", "RING" };
		static readonly string[] MoveSounds = { "THUD", "SCRAPE", "WHOOSH", "ROPE CREAK" };
		static readonly string[] Names = { "chair", "lamp", "painting", "vase", "clock", "piano", "chandelier", "statue", "bookcase", "barrel", "curtain", "mirror" };
		/// <summary>
		/// Width and height pairs, cycled by hauntable index alongside Names.
		/// </summary>
		static readonly int[,] Sizes = { { 60, 80 }, { 40, 110 }, { 90, 60 }, { 50, 50 }, { 70, 130 }, { 110, 80 } };
		const int FACES = 10;

		/// <summary>
		/// Not part of Town, so Write's Array.IndexOf gives -1 for it; MakeHauntables singles it
		/// out by reference comparison.
		/// </summary>
		public static readonly BuildingDef Tutorial = new BuildingDef("tutorial", -240, 240, -60, 260, 0, new[] { 1 }, 1, 2, 1);
		/// <summary>
		/// Each def's position in this array feeds the stair kind in Write, so reordering the array
		/// changes which floors get front stairs, back stairs or ladders.
		/// </summary>
		public static readonly BuildingDef[] Town = {
			new BuildingDef("museum", -580, 580, 0, 280, 0, new[] { 3, 2, 3 }, 7, 24, 3, "instance1794").Triggers(new[] { 9, 30 }, new[] { 3, 2 }),
			new BuildingDef("hospital", -580, 580, 0, 280, 0, new[] { 2, 3, 3 }, 36, 24, 3, "instance1407").Triggers(new[] { 36, 59 }, new[] { 3, 2 }),
			new BuildingDef("clock", -280, 280, 0, 240, 0, new[] { 1, 1, 1, 1 }, 3, 4, 1, "instance2923", "instance2961", "instance2917"),
			new BuildingDef("theatre", -680, 680, -580, 290, 2, new[] { 2, 2, 3, 2 }, 76, 24, 3, "instance2056").Triggers(new[] { 81, 96 }, new[] { 3, 2 }),
			new BuildingDef("ship", -630, 630, -230, 220, 1, new[] { 2, 3, 2 }, 121, 24, 3, "instance1150").Triggers(new[] { 127, 136, 139 }, new[] { 3, 2, 3 })
		};

		// the map, data and hauntable files of a building; its sounds go in sounds
		public static void Write(BuildingDef def, Pak pak, List<string> sounds)
		{
			List<Room> rooms = new List<Room>();
			List<Node> nodes = new List<Node>();
			int floors = def.rooms.Length;
			int width = def.right - def.left;

			for (int f = 0; f < floors; f++)
			{
				for (int j = 0; j < def.rooms[f]; j++)
				{
					Room room = new Room();
					room.id = rooms.Count + 1;
					room.floor = f;
					// Integer division splits the width evenly, and neighbours share an edge
					// exactly. For museum floor 0 (width 1160, 3 rooms) this gives -580..-194,
					// -194..193 and 193..580.
					room.left = def.left + width * j / def.rooms[f];
					room.right = def.left + width * (j + 1) / def.rooms[f];
					room.y = def.baseY + f * def.storey;
					rooms.Add(room);
				}
			}

			// stairs (front, back) and ladders between each floor and the next: [floor, lower x, upper x, kind]
			string[] kinds = { "f", "b", "l" };
			List<int[]> stairs = new List<int[]>();
			for (int f = 0; f + 1 < floors; f++)
			{
				// The + 3 keeps the remainder non-negative when IndexOf returns -1. The kind then
				// cycles front, back, ladder floor by floor; museum (index 0) floor 0 gets 0,
				// front stairs.
				int kind = (f + Array.IndexOf(Town, def) + 3) % 3;
				// The lower foot sits a quarter across on even floors and three quarters across on
				// odd ones, pushed at least 60 from any room wall. Museum floor 0: -580 + 290 =
				// -290, which is clear of both walls and stays.
				int lower = Inside(rooms, f, def.left + width * (f % 2 == 0 ? 1 : 3) / 4);
				// Stairs climb 120 to the right on even floors and 120 to the left on odd ones;
				// museum floor 0 lands at -170 on floor 1.
				int upper = Inside(rooms, f + 1, kind == 2 ? lower : lower + (f % 2 == 0 ? 120 : -120));
				if (kind == 2)
				{
					// A ladder is vertical, so its lower foot takes the upper foot's x in case
					// Inside moved it.
					lower = upper;
				}
				stairs.Add(new[] { f, lower, upper, kind });
			}

			// each room's floor: its two ends and the feet of the stairs in it, left to right
			foreach (Room room in rooms)
			{
				List<int> xs = new List<int> { room.left + 5, room.right - 5 };
				foreach (int[] s in stairs)
				{
					// The bounds are strict, so a foot exactly on a room edge is added to neither
					// room; Inside's 60 margin keeps real feet well away from the end nodes at 5.
					if (s[0] == room.floor && s[1] > room.left && s[1] < room.right)
					{
						xs.Add(s[1]);
					}
					if (s[0] + 1 == room.floor && s[2] > room.left && s[2] < room.right)
					{
						xs.Add(s[2]);
					}
				}
				xs.Sort();
				foreach (int x in xs)
				{
					Node node = AddNode(nodes, room.id, x, room.y);
					if (room.nodes.Count > 0)
					{
						// The xs are sorted, so each node links only to its left neighbour, giving
						// one chain along the room's floor.
						Connect(nodes[room.nodes[room.nodes.Count - 1] - 1], node, "");
					}
					room.nodes.Add(node.id);
				}
			}

			// doorways between rooms side by side; windows at the ends of the floors above the ground
			for (int i = 0; i < rooms.Count; i++)
			{
				Room room = rooms[i];
				Node first = nodes[room.nodes[0] - 1];
				Node last = nodes[room.nodes[room.nodes.Count - 1] - 1];
				// Rooms are listed floor by floor, left to right, so the next room on the same
				// floor is the right-hand neighbour.
				if (i + 1 < rooms.Count && rooms[i + 1].floor == room.floor)
				{
					Connect(last, nodes[rooms[i + 1].nodes[0] - 1], "");
				}
				// Node type defaults to 1. Outer-end nodes on floors above ground become 2, while
				// the ground floor's ends get the exits instead.
				if (room.floor > def.ground && room.left == def.left)
				{
					first.type = 2;
				}
				if (room.floor > def.ground && room.right == def.right)
				{
					last.type = 2;
				}
			}
			foreach (int[] s in stairs)
			{
				// FindNode throws when no node on that floor has the foot's x. The kind letter is
				// prefixed to each end's entry, e.g. f12.
				Connect(FindNode(nodes, rooms, s[0], s[1]), FindNode(nodes, rooms, s[0] + 1, s[2]), kinds[s[3]]);
			}

			// exits: room 0 nodes past both ends of the ground floor
			int groundY = def.baseY + def.ground * def.storey;
			// Room 0 marks the outside. Each exit node sits 120 beyond the building and joins the
			// ground floor's end node at left + 5 or right - 5; those nodes exist because the end
			// rooms reach def.left and def.right.
			Connect(AddNode(nodes, 0, def.left - 120, groundY), FindNode(nodes, rooms, def.ground, def.left + 5), "");
			Connect(AddNode(nodes, 0, def.right + 120, groundY), FindNode(nodes, rooms, def.ground, def.right - 5), "");

			List<Hauntable> hauntables = MakeHauntables(def, rooms, sounds);

			// the map and the three background layouts (rooms, foreground, walls)
			Atlas atlas = new Atlas("buildings/" + def.name + "/building");
			atlas.Add("floor", 32, 32);
			atlas.Add("wall", 32, 32);
			atlas.Add("doorL", 40, 100);
			atlas.Add("doorR", 40, 100);
			foreach (Room room in rooms)
			{
				atlas.Add("room" + room.id, 32, 32);
			}
			foreach (string box in def.blackBoxes)
			{
				atlas.Add(box, 64, 64);
			}
			foreach (Hauntable h in hauntables)
			{
				atlas.Add("hauntable" + h.id, h.w, h.h);
			}
			// Bottom and top bound the outer walls: from 10 below the lowest floor line to 10
			// below the line above the top floor.
			int bottom = def.baseY - 10;
			int top = def.baseY + floors * def.storey - 10;

			LayoutWriter roomsLayout = new LayoutWriter(atlas);
			foreach (Room room in rooms)
			{
				// The 32 px room texture is stretched to the room: sx = width / 32 and sy =
				// (storey - 10) / 32, with its bottom at y - 10.
				roomsLayout.Pos("room" + room.id, room.left, room.y - 10, (room.right - room.left) / 32f, (def.storey - 10) / 32f);
			}
			LayoutWriter foreground = new LayoutWriter(atlas);
			foreground.Pos("doorL", def.left - 40, groundY);
			foreground.Pos("doorR", def.right, groundY);
			LayoutWriter walls = new LayoutWriter(atlas);
			// Draws floors + 1 slabs, the roof included; each is 10 high and sits 20 below its
			// floor line.
			for (int f = 0; f <= floors; f++)
			{
				walls.Pos("floor", def.left, def.baseY + f * def.storey - 20, width / 32f, 10 / 32f);
			}
			walls.Pos("wall", def.left - 20, bottom - 10, 20 / 32f, (top - bottom + 10) / 32f);
			walls.Pos("wall", def.right, bottom - 10, 20 / 32f, (top - bottom + 10) / 32f);
			for (int i = 0; i < def.blackBoxes.Length; i++)
			{
				// The black boxes split the full width evenly below the building, each 64 px
				// texture stretched across its share.
				walls.Pos(def.blackBoxes[i], def.left + width * i / def.blackBoxes.Length, bottom - 74, width / (float)def.blackBoxes.Length / 64f, 1);
			}

			// buildingData.bub
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8);
			// The room count goes out as a byte, then 3, followed by exactly three layouts.
			w.Write((byte)rooms.Count);
			w.Write((short)3);
			roomsLayout.WriteTo(w);
			foreground.WriteTo(w);
			walls.WriteTo(w);

			// The node count and each id are single bytes, so a building's graph must stay within
			// 255 nodes; coordinates are stored as int16 after being multiplied by 20.
			w.Write((byte)nodes.Count);
			foreach (Node node in nodes)
			{
				w.Write((byte)node.id);
				w.Write((short)(node.x * 20));
				w.Write((short)(node.y * 20));
				w.Write((short)node.room);
				// Connections are one comma-separated string, e.g. 3,f12.
				w.Write(string.Join(",", node.connections));
				w.Write((byte)node.type);
			}

			// physics: the hauntables (a box standing on their point), the floors and side walls, the rooms
			int cx = (def.left + def.right) / 2;
			w.Write((short)hauntables.Count);
			// floors + 3 static boxes: floors + 1 slabs plus the two side walls, matching the Box
			// calls below.
			w.Write((short)(floors + 3));
			w.Write((short)rooms.Count);
			foreach (Hauntable h in hauntables)
			{
				w.Write((short)h.id);
				w.Write((short)(h.x * 20));
				w.Write((short)(h.y * 20));
				w.Write((short)h.room);
				w.Write((short)1);
				// The box offset is relative to the hauntable's point: centred h/2 above it, so
				// the box stands on the floor.
				Box(w, 0, h.h / 2f, h.w, h.h);
			}
			for (int f = 0; f <= floors; f++)
			{
				// Centred 15 below the floor line, the middle of the 10-high slab drawn 20 below
				// it.
				Box(w, cx, def.baseY + f * def.storey - 15, width, 10);
			}
			Box(w, def.left - 10, (bottom + top) / 2f, 20, top - bottom);
			Box(w, def.right + 10, (bottom + top) / 2f, 20, top - bottom);
			foreach (Room room in rooms)
			{
				w.Write((short)room.id);
				w.Write((short)((room.left + room.right) * 10));
				// Centre of the room sprite drawn from y - 10 with height storey - 10, i.e. y - 10
				// + storey/2 - 5. The x is the mean of the edges times 20, written as (left +
				// right) * 10.
				w.Write((short)((room.y - 10 + def.storey / 2 - 5) * 20));
				w.Write((short)1);
				Box(w, 0, 0, room.right - room.left, def.storey - 10);
			}

			// hauntables: id, instances, name, move type, solid, move strength, move sound, 0, centre, powers
			w.Write((short)hauntables.Count);
			foreach (Hauntable h in hauntables)
			{
				w.Write((byte)h.id);
				w.Write((byte)1);
				w.Write(h.name);
				w.Write((byte)h.moveType);
				w.Write((byte)(h.solid ? 1 : 0));
				w.Write((byte)h.moveStrength);
				w.Write(h.moveSound);
				w.Write((byte)0);
				w.Write((short)(h.w / 2));
				w.Write((short)0);
				w.Write((short)h.powers.Count);
				for (int p = 0; p < h.powers.Count; p++)
				{
					Power power = h.powers[p];
					// Powers are numbered from 1, matching the haunt1..hauntN sequences
					// WriteHauntable creates.
					w.Write((byte)(p + 1));
					w.Write(power.name);
					w.Write(power.sound);
					w.Write((byte)power.delay);
					w.Write((byte)power.level);
					w.Write((byte)power.strength);
					w.Write((byte)power.volume);
					w.Write((byte)power.length);
				}
			}
			w.Flush();

			// Pak.Add throws on a repeated file name, so building names and hauntable ids must be
			// unique within one pak.
			atlas.AddTo(pak);
			pak.Add("buildings/" + def.name + "/buildingData.bub", stream.ToArray());
			foreach (Hauntable h in hauntables)
			{
				WriteHauntable(h, pak);
			}
		}

		// the ids spread over the rooms in turn; move types, powers and levels follow the index
		static List<Hauntable> MakeHauntables(BuildingDef def, List<Room> rooms, List<string> sounds)
		{
			List<Hauntable> list = new List<Hauntable>();
			for (int k = 0; k < def.count; k++)
			{
				Hauntable h = new Hauntable();
				h.id = def.firstId + k;
				// Hauntables go to the rooms in turn, wrapping round when there are more
				// hauntables than rooms.
				Room room = rooms[k % rooms.Count];
				h.room = room.id;
				h.name = Names[k % Names.Length];
				h.w = Sizes[k % Sizes.GetLength(0), 0];
				h.h = Sizes[k % Sizes.GetLength(0), 1];
				// In the tutorial, k 0 gets type 3 and k 1 gets type 0. Elsewhere types cycle
				// 0..3; the type also indexes MoveSounds.
				h.moveType = def == Tutorial ? 3 * (1 - k) : k % 4;
				h.moveStrength = 20 + 5 * (k % 4);
				h.solid = k % 3 != 2;
				h.moveSound = MoveSounds[h.moveType];
				int trigger = Array.IndexOf(def.triggers, h.id);
				// Trigger ids take their set count. Otherwise type 0 gets 1..3 and other types
				// 0..2, depending on k. For example, museum k 2 (id 9) is a trigger and gets 3
				// powers, while k 3 (type 3) gets none.
				int count = trigger >= 0 ? def.triggerPowers[trigger] : (h.moveType == 0 ? 1 + k % 3 : k % 3);
				count = Math.Min(count, def.maxPowers);
				if (h.moveType == 0 || def == Tutorial)
				{
					// Type 0 and tutorial hauntables keep at least one power, which the tutorial's
					// powers[0] edits below rely on.
					count = Math.Max(count, 1);
				}
				for (int j = 0; j < count; j++)
				{
					Power power = new Power();
					// Each further power steps 5 places along the names: museum k 2 gives indices
					// 2, 7, 0, i.e. SPIN, SMASH, SHAKE.
					power.name = PowerNames[(k + 5 * j) % (PowerNames.Length - 1)];
					power.sound = power.name;
					// The level rises with the index and with each further power, e.g. museum k
					// 12, j 1: 12 * 50 / 24 + 20 = 45. Single-power buildings keep every level at
					// 0.
					power.level = def.maxPowers == 1 ? 0 : k * 50 / def.count + 20 * j;
					power.strength = 25 + 10 * j;
					power.volume = 10 + 5 * j;
					power.length = 20 + 5 * j;
					power.delay = 5 * j;
					h.powers.Add(power);
				}
				if (def == Tutorial)
				{
					// the bell swings on its rope and rings; the other opens once the tutorial raises the atmosphere
					h.moveSound = "ROPE CREAK";
					h.powers[0].name = k == 0 ? "RING" : "SHAKE";
					h.powers[0].sound = "BELL RING";
					h.powers[0].level = 20 * k;
				}
				room.hauntables.Add(h);
				list.Add(h);
				// Sounds are collected after the tutorial override, so the overridden names are
				// the ones gathered.
				AddSound(sounds, h.moveSound);
				foreach (Power power in h.powers)
				{
					AddSound(sounds, power.sound);
				}
			}
			// Positions are worked out only after every room knows how many hauntables it holds.
			foreach (Room room in rooms)
			{
				for (int s = 0; s < room.hauntables.Count; s++)
				{
					Hauntable h = room.hauntables[s];
					// spread along the room; a room's only hauntable stands to one side (the clock's middle is the ghosts')
					int slots = room.hauntables.Count == 1 ? 4 : room.hauntables.Count + 1;
					int slot = room.hauntables.Count == 1 ? 1 + 2 * (room.id % 2) : s + 1;
					// Two hauntables in the 386-wide room at -580 use 3 slots: x = -580 + 128 =
					// -452 and -580 + 257 = -323.
					h.x = room.left + slot * (room.right - room.left) / slots;
					// Type 3 hangs above the floor by storey - 30 - h, capped at 150: a 50-high
					// one in the museum gets min(200, 150) = 150.
					h.y = h.moveType == 3 ? room.y + Math.Min(def.storey - 30 - h.h, 150) : room.y;
				}
			}
			return list;
		}

		// hauntables/haunt<N0>/hauntable<id>: the map (body, face1..face10) and the animation
		static void WriteHauntable(Hauntable h, Pak pak)
		{
			// Files are grouped by tens: id 127 goes to haunt120/hauntable127.
			string file = "hauntables/haunt" + (h.id / 10 * 10) + "/hauntable" + h.id;
			Atlas atlas = new Atlas(file);
			int body = atlas.Add("body", h.w, h.h);
			for (int f = 1; f <= FACES; f++)
			{
				atlas.Add("face" + f, 24, 24);
			}
			FlanWriter flan = new FlanWriter();
			// The face layer draws this variable's texture index instead of an atlas index; its
			// frames come from the $face sequence written below.
			int face = flan.Var("$face");
			List<string> sequences = new List<string> { "still" };
			if (h.moveType > 0)
			{
				sequences.Add("move");
			}
			for (int p = 1; p <= h.powers.Count; p++)
			{
				sequences.Add("haunt" + p);
			}
			foreach (string sequence in sequences)
			{
				// Still has 1 frame, move 10 and each haunt 20; both layers hold for all of them.
				int frames = sequence == "still" ? 1 : (sequence == "move" ? 10 : 20);
				flan.Main(sequence, 2, frames);
				// The body is centred on x, and the 24 px face is centred on x at half the body's
				// height.
				flan.Hold(0, 0, frames, body, -h.w / 2, 0);
				flan.Hold(1, 0, frames, face, -12, h.h / 2);
			}
			// the ghost's face, one frame for each ghost's hauntableFace
			flan.Seq("$face", 1, FACES, false);
			for (int f = 1; f <= FACES; f++)
			{
				flan.Hold(0, f - 1, 1, atlas.Index("face" + f), 0, 0);
			}
			atlas.AddTo(pak);
			pak.Add(file + ".flan", flan.Bytes());
		}

		// the specials' maps (the special, its death, its appear_ marker) and animations (loop, death)
		public static void WriteSpecial(string name, Pak pak)
		{
			Atlas atlas = new Atlas("specials/" + name + "/library");
			int alive = atlas.Add(name, 60, 140);
			int dead = atlas.Add(name + "Dead", 60, 140);
			int appear = atlas.Add("appear_" + name, 40, 40);
			FlanWriter flan = new FlanWriter();
			flan.Main("loop", 1, 20);
			flan.Hold(0, 0, 20, alive, -30, 0);
			flan.Main("death", 2, 30);
			// The dead sprite holds for frames 0..28, and the appear marker shows on layer 1 only
			// in the last frame, 29; the offsets centre the 60 and 40 wide sprites.
			flan.Hold(0, 0, 29, dead, -30, 0);
			flan.Hold(1, 29, 1, appear, -20, 70);
			atlas.AddTo(pak);
			pak.Add("specials/" + name + "/" + name + ".flan", flan.Bytes());
		}

		static void AddSound(List<string> sounds, string sound)
		{
			// A linear search drops repeats and keeps the names in first-seen order.
			if (!sounds.Contains(sound))
			{
				sounds.Add(sound);
			}
		}

		static Node AddNode(List<Node> nodes, int room, int x, int y)
		{
			Node node = new Node();
			// The id is the list position plus one, which every nodes[id - 1] lookup depends on.
			node.id = nodes.Count + 1;
			node.room = room;
			node.x = x;
			node.y = y;
			nodes.Add(node);
			return node;
		}

		// each node lists all its neighbours: the graph makes the vert when it reads the later one
		static void Connect(Node a, Node b, string kind)
		{
			// Empty kind is used for walking links along floors, through doorways and to the
			// exits.
			a.connections.Add(kind + b.id);
			b.connections.Add(kind + a.id);
		}

		static Node FindNode(List<Node> nodes, List<Room> rooms, int floor, int x)
		{
			foreach (Room room in rooms)
			{
				foreach (int id in room.nodes)
				{
					// Rooms are scanned in order, and the first node on that floor at exactly x is
					// returned.
					if (room.floor == floor && nodes[id - 1].x == x)
					{
						return nodes[id - 1];
					}
				}
			}
			throw new Exception("no node at floor " + floor + " x " + x);
		}

		// x moved away from the rooms' walls on that floor, so that a stair's foot is well inside a room
		static int Inside(List<Room> rooms, int floor, int x)
		{
			foreach (Room room in rooms)
			{
				// An x on a shared edge lies in both neighbours; the left room is checked first
				// and returns its right - 60.
				if (room.floor == floor && x >= room.left && x <= room.right)
				{
					if (x < room.left + 60)
					{
						return room.left + 60;
					}
					if (x > room.right - 60)
					{
						return room.right - 60;
					}
				}
			}
			// An x outside every room on that floor, or already 60 clear of the walls, comes back
			// unchanged.
			return x;
		}

		static void Box(BinaryWriter w, float x, float y, float width, float height)
		{
			// Each value is multiplied by 20, rounded and stored as int16, followed by a trailing
			// 0.
			w.Write((short)Math.Round(x * 20));
			w.Write((short)Math.Round(y * 20));
			w.Write((short)Math.Round(width * 20));
			w.Write((short)Math.Round(height * 20));
			w.Write((short)0);
		}
	}
}
