/*
 * Builds every pak with placeholder content and writes each to the output folder. Main calls one
 * builder per pak, and each builder fills a Pak with atlases, layouts, FlAn animations and blank
 * media through the Formats types. Data and Sfx share one list: Data collects the town buildings'
 * sound names into it, and Sfx turns them into silent wavs. Within a builder, a name must be added
 * to an atlas before a LayoutWriter call uses it and before AddTo writes the map.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DataGen
{
	// writes every pak the game loads, with blank pictures and silent sounds: dotnet run --project datagen [outputRoot]
	public static class Program
	{
		/// <summary>
		/// Folder prefix for every ghost voice file; GhostVoices and Data append a capitalised
		/// ghost name and the line name.
		/// </summary>
		const string GHOST_VOICES = "voices/Ghosts & Special Humans/";
		/// <summary>
		/// Ghosts and Moans are parallel, so Moans[i] is ghost i's moan count: boy gets Moan 1 to
		/// Moan 5. Ghost order also fixes each ghost's atlas and inner-sequence indexes in Ghost.
		/// </summary>
		static readonly string[] Ghosts = { "boy", "captain", "nurse", "thief", "chef", "diver", "clown", "phantom", "actor", "pharaoh" };
		static readonly int[] Moans = { 5, 3, 3, 2, 3, 3, 3, 3, 3, 3 };
		/// <summary>
		/// Every ghost except boy; each gets a special building, plus death and speech voices, in
		/// Data.
		/// </summary>
		static readonly string[] Specials = { "pharaoh", "thief", "nurse", "clown", "actor", "phantom", "captain", "chef", "diver" };
		/// <summary>
		/// Each emotion gives People two faces, an M one and an F one, so there are 14 faces in
		/// all.
		/// </summary>
		static readonly string[] Emotions = { "normal", "talk", "worried", "talkNervous", "scared", "panicked", "freakout" };
		static readonly string[] Legs = { "stand", "nervous", "walk", "run", "climb" };
		static readonly string[] Hands = { "stand", "nervous", "walk", "run", "talk", "climb" };
		// the voices TownScene gives the buildings: man, woman, boy, girl
		static readonly string[,] Voices = { { "Coward", "Ellen", "Nerd", "Ellen" }, { "Weirdo", "Cool", "Nerd", "Sweet" }, { "Posh", "Posh", "Ellen", "Sweet" }, { "Toby", "Cool", "Brat", "Ellen" } };
		/// <summary>
		/// Column names of Voices, in the same order, used to build each voice folder name.
		/// </summary>
		static readonly string[] VoiceKinds = { "Man", "Woman", "Boy", "Girl" };
		/// <summary>
		/// Parallel to VoiceLineCounts: a line with count 2 gets files numbered 1 and 2, so each
		/// voice folder holds 13 wavs.
		/// </summary>
		static readonly string[] VoiceLines = { "Converse Bored", "Converse Interested", "Converse Nervous", "Curious", "Worried", "Whimpering", "Gasp", "Scream", "Freakout" };
		static readonly int[] VoiceLineCounts = { 1, 1, 1, 2, 2, 1, 2, 2, 1 };

		public static int Main(string[] args)
		{
			// With no argument, the paks go into the game's resource folder under the repository
			// root.
			string root = args.Length > 0 ? args[0] : Path.Combine(RepoRoot(), "Application", "resources", "aPak", "paks");
			Directory.CreateDirectory(root);
			List<string> sfx = new List<string>();
			// Array initialisers run left to right, so Data fills sfx before Sfx reads it.
			Pak[] paks = { Title(), Intro(), Tutorial(), Data(sfx), Music(), PersonVoices("male", 0, 2), PersonVoices("female", 1, 3), Sfx(sfx), Png(), Ending(), Final() };
			long total = 0;
			foreach (Pak pak in paks)
			{
				byte[] bytes = pak.Bytes();
				File.WriteAllBytes(Path.Combine(root, pak.name + ".pak"), bytes);
				Console.WriteLine(pak.name + ".pak: " + pak.names.Count + " files, " + bytes.Length + " bytes");
				total += bytes.Length;
			}
			Console.WriteLine("total: " + total + " bytes in " + root);
			return 0;
		}

		// the folder holding HauntTheHouse.slnx, above this program
		static string RepoRoot()
		{
			DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
			// Climbs from the build output folder towards the filesystem root, looking for the
			// solution file; if no folder has it, the current directory is used.
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "HauntTheHouse.slnx")))
			{
				dir = dir.Parent;
			}
			return dir != null ? dir.FullName : Directory.GetCurrentDirectory();
		}

		static Pak Title()
		{
			// Both the title and loading atlases and the menu music go into this one pak.
			Pak pak = new Pak("titlefiles");
			Atlas title = new Atlas("title/library");
			title.Add("titleBg", 960, 544);
			title.Add("pressStart", 300, 40);
			title.Add("pressContinue", 300, 40);
			title.Add("pressRestart", 300, 40);
			title.Add("warningMsg", 600, 200);
			title.AddTo(pak);
			Atlas loading = new Atlas("loading/library");
			for (int i = 1; i <= 6; i++)
			{
				loading.Add("loading" + i, 200, 40);
			}
			loading.Add("circle", 128, 128);
			loading.AddTo(pak);
			pak.Mp3("music/mp3/menu");
			return pak;
		}

		// the intro's credits: six pictures shown in turn for 564 frames (the scene ends on frame 563)
		static Pak Intro()
		{
			Pak pak = new Pak("introfiles");
			Atlas atlas = new Atlas("intro/library");
			for (int i = 1; i <= 3; i++)
			{
				atlas.Add("flicker" + i, 480, 272);
			}
			FlanWriter flan = new FlanWriter();
			flan.Main("credits", 1, 564);
			for (int i = 0; i < 6; i++)
			{
				// The three flickers hold atlas indexes 0 to 2, so subtracting 3 gives credit k
				// texture index k - 1. Credit i is held from frame i * 94 for 94 frames, and 6 *
				// 94 = 564 fills the sequence. The 2000 for a and d is twice Hold's default of
				// 1000.
				flan.Hold(0, i * 94, 94, atlas.Add("credit" + (i + 1), 480, 272) - 3, -480, -272, 2000, 2000);
			}
			atlas.AddTo(pak);
			pak.Add("intro/introAnims.flan", flan.Bytes());
			return pak;
		}

		static Pak Tutorial()
		{
			Pak pak = new Pak("tutorialfiles");
			Atlas atlas = new Atlas("tutorial/library");
			atlas.Add("tut_bg", 960, 544);
			atlas.Add("tut_tent", 400, 300);
			atlas.Add("tut_vig", 960, 544);
			atlas.Add("tutPanel", 600, 140);
			atlas.Add("backBtn", 100, 40);
			atlas.Add("nextBtn", 100, 40);
			// tut.lyb is an int16 layout count of 14, followed by the 14 layouts that WriteTo
			// writes back to back.
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write((short)14);
			for (int i = 1; i <= 14; i++)
			{
				// The text must be in the atlas before the layout names it, since Sprite looks up
				// every piece with Index, which throws on an unknown name.
				atlas.Add("tutText" + i, 560, 100);
				LayoutWriter layout = new LayoutWriter(atlas);
				layout.Pos("tutPanel", -300, -262);
				layout.Pos("tutText" + i, -280, -242);
				layout.Pos("backBtn", -290, -256);
				layout.Pos("nextBtn", 190, -256);
				layout.WriteTo(writer);
			}
			writer.Flush();
			// Runs only after all 14 texts are added, so the written map includes them.
			atlas.AddTo(pak);
			pak.Add("tutorial/tut.lyb", stream.ToArray());
			for (int i = 1; i <= 14; i++)
			{
				pak.Wav("voices/tutorial/line" + i);
			}
			List<string> sounds = new List<string>();
			// Buildings.Write adds the tutorial building's files to the pak and appends its sound
			// names to sounds, which become silent wavs just below.
			Buildings.Write(Buildings.Tutorial, pak, sounds);
			foreach (string sound in sounds)
			{
				pak.Wav("sfx/hauntables mono/" + sound);
			}
			pak.Mp3("music/mp3/clock");
			Ghost(pak);
			// Only the boy's voices (ghost 0) go here; Data puts every ghost's voices into
			// datafiles, a separate pak, so Pak.Add sees no duplicate.
			GhostVoices(pak, 0);
			return pak;
		}

		// the ghosts' map (tail1..tail30 first, as GhostTail and the offset of 30 need) and their animations
		static void Ghost(Pak pak)
		{
			Atlas atlas = new Atlas("ghost/ghost");
			for (int i = 1; i <= 30; i++)
			{
				// Tails 1 to 30 take atlas indexes 0 to 29, each tail i by i pixels.
				atlas.Add("tail" + i, i, i);
			}
			FlanWriter flan = new FlanWriter();
			foreach (string type in Ghosts)
			{
				// Subtracting the 30 tails gives the first ghost's body, face and moan texture
				// indexes 0, 1 and 2, the next ghost's 3, 4 and 5, and so on.
				int body = atlas.Add(type + "Body", 60, 70) - 30;
				int face = atlas.Add(type + "Face", 40, 30) - 30;
				int moan = atlas.Add(type + "Moan", 40, 30) - 30;
				string inner = "_" + type + "Face";
				// Inner returns ANIM plus the inner sequence's position, so boy's face animation
				// is 10000 and captain's is 10001.
				int anim = flan.Inner(inner, "still", "moan");
				// frames 0 to 10: the ghost's speed
				flan.Main(type, 2, 11);
				flan.Hold(0, 0, 11, body, -30, -35);
				// Layer 1 plays the face inner sequence over the body. Its sequences are written
				// below as the inner name followed by _still and _moan.
				flan.Hold(1, 0, 11, anim, 0, 0);
				flan.Seq(inner + "_still", 1, 1, true);
				flan.Hold(0, 0, 1, face, -20, -5);
				flan.Seq(inner + "_moan", 1, 20, true);
				flan.Hold(0, 0, 20, moan, -20, -5);
			}
			atlas.AddTo(pak);
			pak.Add("ghost/ghostAnims.flan", flan.Bytes());
		}

		static void GhostVoices(Pak pak, int ghost)
		{
			// Capitalises only the first letter, so boy becomes Boy, matching the voice file
			// names.
			string title = char.ToUpper(Ghosts[ghost][0]) + Ghosts[ghost].Substring(1);
			pak.Wav(GHOST_VOICES + title + " Possess");
			pak.Wav(GHOST_VOICES + title + " Unpossess");
			for (int i = 1; i <= Moans[ghost]; i++)
			{
				pak.Wav(GHOST_VOICES + title + " Moan " + i);
			}
		}

		static Pak Data(List<string> sfx)
		{
			Pak pak = new Pak("datafiles");
			People(pak);
			Hud(pak);
			// Each town building adds its files to this pak and its sound names to sfx, which Sfx
			// later turns into wavs.
			foreach (BuildingDef def in Buildings.Town)
			{
				Buildings.Write(def, pak, sfx);
			}
			foreach (string special in Specials)
			{
				Buildings.WriteSpecial(special, pak);
			}
			for (int i = 0; i < Ghosts.Length; i++)
			{
				GhostVoices(pak, i);
			}
			foreach (string special in Specials)
			{
				string title = char.ToUpper(special[0]) + special.Substring(1);
				pak.Wav(GHOST_VOICES + title + " Death");
				pak.Wav(GHOST_VOICES + title + " speak 1");
				pak.Wav(GHOST_VOICES + title + " speak 2");
			}
			return pak;
		}

		// person.flan: main sequences <age><Still|Shocked1..3|Jump>[Flipped] of seven layers (hands, legs, body, head,
		// face, nose), inner sequences for the face, legs and hands, and the variables PersonDisplay sets
		static void People(Pak pak)
		{
			Atlas atlas = new Atlas("people/library");
			FlanWriter flan = new FlanWriter();
			List<string> faces = new List<string>();
			foreach (string emotion in Emotions)
			{
				faces.Add(emotion + "M");
				faces.Add(emotion + "F");
			}
			// This is the writer's first inner sequence, so faceAnim is ANIM (10000) and legsAnim
			// is 10001.
			int faceAnim = flan.Inner("_face", faces.ToArray());
			int legsAnim = flan.Inner("_legs", Legs);
			foreach (string face in faces)
			{
				// The 14 eye variables are registered first, so they take VARI to VARI + 13.
				int eyes = flan.Var("$eyes_" + face);
				// This face sequence holds the eye variable for all 20 frames, so the variable's
				// value picks the eye position.
				flan.Seq("_face_" + face, 1, 20, true);
				flan.Hold(0, 0, 20, eyes, 0, 0);
				// where the eyes look: values 1 to 21
				int image = atlas.Add("face_" + face, 24, 16);
				flan.Seq("$eyes_" + face, 1, 21, false);
				for (int k = 0; k < 21; k++)
				{
					// k % 5 runs from 0 to 4, giving x offsets -14 to -10: k = 7 gives -12 + 2 - 2
					// = -12. The 21 values cycle through five positions.
					flan.Hold(0, k, 1, image, -12 + k % 5 - 2, 0);
				}
			}
			foreach (string legs in Legs)
			{
				flan.Seq("_legs_" + legs, 1, 20, true);
				flan.Hold(0, 0, 20, atlas.Add("legs_" + legs, 36, 40), -18, 0);
			}
			// These follow the eye variables, so $adultHead is VARI + 14 through $nose at VARI +
			// 18; the later Var calls only look these indexes up again.
			VariableImages(flan, atlas, "$adultHead", "adultHead", 40, 36, 40);
			VariableImages(flan, atlas, "$adultBody", "adultBody", 40, 40, 55);
			VariableImages(flan, atlas, "$childHead", "childHead", 24, 30, 32);
			VariableImages(flan, atlas, "$childBody", "childBody", 24, 32, 40);
			VariableImages(flan, atlas, "$nose", "nose", 14, 8, 8);

			string[] ages = { "adult", "child" };
			string[] mains = { "Still", "Shocked1", "Shocked2", "Shocked3", "Jump" };
			int[] mainFrames = { 1, 12, 12, 12, 17 };
			// the heights of the hands, body, head, face and nose of each age
			int[,] heights = { { 50, 40, 95, 105, 110 }, { 40, 35, 75, 82, 86 } };
			for (int a = 0; a < 2; a++)
			{
				string age = ages[a];
				// Adult front and back hands become inner sequences 10002 and 10003, and the
				// child's become 10004 and 10005.
				int front = flan.Inner("_" + age + "HandFront", Hands);
				int back = flan.Inner("_" + age + "HandBack", Hands);
				foreach (string hands in Hands)
				{
					flan.Seq("_" + age + "HandFront_" + hands, 1, 20, true);
					flan.Hold(0, 0, 20, atlas.Add(age + "HandFront_" + hands, 12, 30), -6, 0);
					flan.Seq("_" + age + "HandBack_" + hands, 1, 20, true);
					flan.Hold(0, 0, 20, atlas.Add(age + "HandBack_" + hands, 12, 30), -6, 0);
				}
				int body = flan.Var("$" + age + "Body");
				int head = flan.Var("$" + age + "Head");
				// Both ages share $nose; Var returns the existing index instead of adding it
				// twice.
				int nose = flan.Var("$nose");
				for (int m = 0; m < mains.Length; m++)
				{
					// flip is 1, then -1. The second pass writes the Flipped sequence with a at
					// -1000 and the x offsets negated.
					for (int flip = 1; flip >= -1; flip -= 2)
					{
						int frames = mainFrames[m];
						// Main records sequences in order, so adultStill is the first main
						// sequence. Two ages, five mains and two flips make 20 main sequences.
						flan.Main(age + mains[m] + (flip < 0 ? "Flipped" : ""), 7, frames);
						// Layers run from the back hand on 0 to the front hand on 6, with the y
						// offsets taken from the age's row of heights.
						flan.Hold(0, 0, frames, back, 12 * flip, heights[a, 0], 1000 * flip);
						flan.Hold(1, 0, frames, legsAnim, 0, 0, 1000 * flip);
						flan.Hold(2, 0, frames, body, 0, heights[a, 1], 1000 * flip);
						flan.Hold(3, 0, frames, head, 0, heights[a, 2], 1000 * flip);
						flan.Hold(4, 0, frames, faceAnim, 4 * flip, heights[a, 3], 1000 * flip);
						flan.Hold(5, 0, frames, nose, 12 * flip, heights[a, 4], 1000 * flip);
						flan.Hold(6, 0, frames, front, -12 * flip, heights[a, 0], 1000 * flip);
					}
				}
			}
			atlas.AddTo(pak);
			pak.Add("people/person.flan", flan.Bytes());
		}

		// a variable whose frame k shows the image <prefix>k
		static void VariableImages(FlanWriter flan, Atlas atlas, string variable, string prefix, int count, int w, int h)
		{
			flan.Var(variable);
			flan.Seq(variable, 1, count, false);
			for (int k = 1; k <= count; k++)
			{
				// Each image is offset by half its width: adultHead images, 36 wide, sit at x -18.
				flan.Hold(0, k - 1, 1, atlas.Add(prefix + k, w, h), -w / 2, 0);
			}
		}

		// hud.lyb: the atmosphere bar and the variables HUD sets, each with as many frames as its largest value
		static void Hud(Pak pak)
		{
			Atlas atlas = new Atlas("hud/library");
			atlas.Add("hudBg", 960, 64);
			atlas.Add("bar", 748, 30);
			string[] cross = { "crossMoan", "crossSwap", "crossPossess", "crossUnpossess" };
			foreach (string name in cross)
			{
				atlas.Add(name, 200, 30);
			}
			for (int i = 1; i <= 8; i++)
			{
				atlas.Add("atmos" + i, 40, 40);
			}
			for (int i = 1; i <= 5; i++)
			{
				atlas.Add("building" + i, 80, 30);
				atlas.Add("powBtn" + i, 30, 30);
			}
			atlas.Add("textPow", 120, 24);
			atlas.Add("MOVE", 120, 24);
			foreach (string power in Buildings.PowerNames)
			{
				atlas.Add(power, 120, 24);
			}
			atlas.Add("bell", 20, 20);
			atlas.Add("ghostMarker", 20, 20);
			Numbers(atlas);

			// The highest id any town building uses: its firstId plus its count, minus 1.
			int maxId = 0;
			foreach (BuildingDef def in Buildings.Town)
			{
				maxId = Math.Max(maxId, def.firstId + def.count - 1);
			}
			LayoutWriter layout = new LayoutWriter(atlas);
			layout.Pos("hudBg", 0, 480);
			layout.Pos("bar", 106, 497);
			layout.Var("$atmosphere", 40, 492, 8, k => new[] { new Piece("atmos" + k, 0, 0) });
			layout.Var("$building", 860, 497, 5, k => new[] { new Piece("building" + k, 0, 0) });
			// 1..10 the ghost, 11..20 a ghost near by, 20 + id over a hauntable, 161 + id in it
			layout.Var("$crossAction", 740, 20, 161 + maxId, k => new[] { new Piece(cross[k <= 10 ? 0 : k <= 20 ? 1 : k <= 20 + maxId ? 2 : 3], 0, 0) });
			for (int p = 1; p <= 3; p++)
			{
				// All three power variables share one position and one set of frames: frame k
				// shows powBtnk with textPow 32 pixels to its right.
				layout.Var("$power" + p, 106, 450, 5, k => new[] { new Piece("powBtn" + k, 0, 0), new Piece("textPow", 32, 3) });
			}
			// Frame k shows k bells 22 pixels apart, so value 3 draws bells at x 0, 22 and 44. The
			// fullest frame gives the variable 10 layers.
			layout.Var("$bells", 20, 20, 10, k =>
			{
				Piece[] bells = new Piece[k];
				for (int i = 0; i < k; i++)
				{
					bells[i] = new Piece("bell", 22 * i, 0);
				}
				return bells;
			});
			layout.Var("$ghost", 480, 522, 1, k => new[] { new Piece("ghostMarker", -10, 0) });
			string[] counts = { "$museumLeft", "$hospitalLeft", "$theatreLeft", "$shipLeft" };
			for (int i = 0; i < counts.Length; i++)
			{
				// value n + 1 shows n people, n from 0 to 20
				layout.Var(counts[i], 60 + 250 * i, 452, 21, k => k > 10 ? new[] { new Piece("num" + (k - 1) / 10, 0, 0), new Piece("num" + (k - 1) % 10, 18, 0) } : new[] { new Piece("num" + (k - 1), 0, 0) });
			}
			atlas.AddTo(pak);
			pak.Add("hud/hud.lyb", layout.Bytes());
		}

		static void Numbers(Atlas atlas)
		{
			for (int i = 0; i <= 9; i++)
			{
				atlas.Add("num" + i, 16, 20);
			}
		}

		// the digits <name>1..<name>n of Layout.SetNumber
		static void Number(LayoutWriter layout, string name, int digits, float x, float y)
		{
			for (int d = 1; d <= digits; d++)
			{
				// Each digit sits 18 pixels right of the one before, so $mins at -100 gives $mins1
				// at -100 and $mins2 at -82.
				layout.Digit(name + d, x + 18 * (d - 1), y);
			}
		}

		static Pak Music()
		{
			Pak pak = new Pak("musicfiles");
			foreach (string music in new[] { "museum", "hospital", "theatre", "ship" })
			{
				pak.Mp3("music/mp3/" + music);
			}
			return pak;
		}

		// the people's voices, named as PersonVoice builds them; male: men and boys, female: women and girls
		static Pak PersonVoices(string name, params int[] kinds)
		{
			Pak pak = new Pak(name + "files");
			foreach (int kind in kinds)
			{
				// Rows of Voices are buildings, and the kinds passed in pick its columns.
				for (int b = 0; b < Voices.GetLength(0); b++)
				{
					string folder = "Human " + VoiceKinds[kind] + " " + Voices[b, kind];
					// Buildings can share a voice, such as the woman's Cool in rows 1 and 3.
					// Skipping a folder that is already present keeps Pak.Add from throwing on a
					// duplicate. The male pak ends with 7 folders (91 wavs) and the female pak
					// with 5 (65).
					if (pak.names.Exists(n => n.Contains("/" + folder + "/")))
					{
						continue;
					}
					for (int l = 0; l < VoiceLines.Length; l++)
					{
						for (int n = 1; n <= VoiceLineCounts[l]; n++)
						{
							// The file name is the line, its number, then the folder name with its
							// spaces removed, such as Curious 2 HumanManCoward.
							pak.Wav("voices/Generic Humans/chars/" + folder + "/" + VoiceLines[l] + " " + n + " " + folder.Replace(" ", ""));
						}
					}
				}
			}
			return pak;
		}

		static Pak Sfx(List<string> sounds)
		{
			Pak pak = new Pak("sfxfiles");
			// sounds is the list Data filled; a repeated name would make Pak.Add throw.
			foreach (string sound in sounds)
			{
				pak.Wav("sfx/hauntables mono/" + sound);
			}
			return pak;
		}

		static Pak Png()
		{
			Pak pak = new Pak("pngspecialfiles");
			pak.Add("png/starySky.png", Media.Png(1024, 512));
			return pak;
		}

		static Pak Ending()
		{
			Pak pak = new Pak("endingfiles");
			// The boy's faces get an atlas file of their own, apart from the ending library.
			Atlas boy = new Atlas("ending/scenes/boyface");
			for (int i = 1; i <= 4; i++)
			{
				boy.Add("boyface" + i, 200, 200);
			}
			boy.AddTo(pak);
			Atlas atlas = new Atlas("ending/library");
			foreach (string building in new[] { "museum", "hospital", "theatre", "ship" })
			{
				atlas.Add(building, 640, 360);
			}
			atlas.Add("clock", 300, 500);
			atlas.Add("resultsBg", 500, 300);
			for (int i = 1; i <= 5; i++)
			{
				atlas.Add("bldName" + i, 200, 40);
				atlas.Add("rank" + i, 100, 40);
			}
			Numbers(atlas);
			LayoutWriter layout = new LayoutWriter(atlas);
			layout.Pos("resultsBg", -250, -150);
			layout.Var("$building", -230, 90, 4, k => new[] { new Piece("bldName" + k, 0, 0) });
			layout.Var("$rank", 100, 90, 5, k => new[] { new Piece("rank" + k, 0, 0) });
			Number(layout, "$mins", 2, -100, 40);
			Number(layout, "$secs", 2, -40, 40);
			Number(layout, "$scared", 2, -100, 0);
			Number(layout, "$jumped", 2, -100, -40);
			Number(layout, "$killed", 2, -100, -80);
			atlas.AddTo(pak);
			pak.Add("ending/end.lyb", layout.Bytes());
			pak.Mp3("music/mp3/ending");
			return pak;
		}

		// final.lyb: the top ghost (0..11), the top hauntable (0..149, HUD's useCount), the rank and the totals
		static Pak Final()
		{
			Pak pak = new Pak("finalfiles");
			Atlas atlas = new Atlas("final/library");
			atlas.Add("finalBg", 960, 544);
			atlas.Add("topHaunt", 160, 40);
			for (int i = 1; i <= 11; i++)
			{
				atlas.Add("ghostFace" + i, 80, 80);
			}
			for (int i = 1; i <= 5; i++)
			{
				atlas.Add("rank" + i, 100, 40);
			}
			Numbers(atlas);
			LayoutWriter layout = new LayoutWriter(atlas);
			layout.Pos("finalBg", -480, -272);
			layout.Var("$ghostFace", -300, 100, 11, k => new[] { new Piece("ghostFace" + k, 0, 0) });
			// All 149 frames show the same topHaunt picture.
			layout.Var("$haunt", -300, 0, 149, k => new[] { new Piece("topHaunt", 0, 0) });
			layout.Var("$rank", 200, 150, 5, k => new[] { new Piece("rank" + k, 0, 0) });
			Number(layout, "$scared", 2, 100, 80);
			Number(layout, "$suicide", 2, 100, 40);
			Number(layout, "$killed", 2, 100, 0);
			// Minutes take three digits, so $mins3 lands at 136 and $secs starts after it, at 170.
			Number(layout, "$mins", 3, 100, -40);
			Number(layout, "$secs", 2, 170, -40);
			Number(layout, "$spook", 3, 100, -80);
			Number(layout, "$outof", 3, 180, -80);
			atlas.AddTo(pak);
			pak.Add("final/final.lyb", layout.Bytes());
			pak.Mp3("music/mp3/menu");
			return pak;
		}
	}
}
