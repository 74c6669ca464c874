/*
 * Builds voice-clip paths for one person and plays a random clip for each emotion. PickVoice
 * chooses a folder name from gender, age and the building's voice fields. Load expands that folder
 * into per-emotion lists of one or two numbered variants. Each emotion method plays a random entry
 * from the male or female static FilePackage. Load must come before any play call, because the
 * lists are null until then. Unload blanks every path and clears the loaded flag so a later Load
 * rebuilds them.
 */
using Sce.PlayStation.Core;
using SFB.audio;
using SFB.files;
using SFB.tools;

using Haunter.buildings;
using Haunter.hauntables;

namespace Haunter.people {
	public class PersonVoice {
		protected string[] _converseBored;
		protected string[] _converseInterested;
		protected string[] _converseNervous;
		protected string[] _curious;
		protected string[] _worried;
		protected string[] _whimpering;
		protected string[] _gasp;
		protected string[] _scream;
		protected string[] _freakout;

		protected string _folder;
		protected string _suffix;
		protected string _building;

		protected bool _loaded;
		protected bool _male;
		
		public static FilePackage maleVoicePack;
		public static FilePackage femaleVoicePack;
		
		public PersonVoice(string name, string building, bool male) {
			_folder = name;
			// The suffix is a space plus the folder name with its spaces removed; "Human Man 2"
			// gives " HumanMan2".
			_suffix = " " + name.Replace(" ", "");
			_building = building;
			_male = male;
		}

		public void Load() {
			// The flag makes repeated Load calls do nothing after the first.
			if (!_loaded) {
				_converseBored = CreateList("Converse Bored", 1);
				_converseInterested = CreateList("Converse Interested", 1);
				_converseNervous = CreateList("Converse Nervous", 1);
				_curious = CreateList("Curious", 2);
				_worried = CreateList("Worried", 2);
				_whimpering = CreateList("Whimpering", 1);
				_gasp = CreateList("Gasp", 2);
				_scream = CreateList("Scream", 2);
				_freakout = CreateList("Freakout", 1);

				_loaded = true;
			}
		}
		
		public void Unload() {
			DestroyList(_converseBored);
			DestroyList(_converseInterested);
			DestroyList(_converseNervous);
			DestroyList(_curious);
			DestroyList(_worried);
			DestroyList(_whimpering);
			DestroyList(_gasp);
			DestroyList(_scream);
			DestroyList(_freakout);

			_loaded = false;
		}
		
		public void ConverseBored(float volume) {
			PlayRandom(_converseBored, volume);
		}
		
		public void ConverseInterested(float volume) {
			PlayRandom(_converseInterested, volume);
		}
		
		public void ConverseNervous(float volume) {
			PlayRandom(_converseNervous, volume);
		}
		
		public void Curious(float volume) {
			PlayRandom(_curious, volume);
		}
		
		public void Worried(float volume) {
			PlayRandom(_worried, volume);
		}
		
		public void Whimpering(float volume) {
			PlayRandom(_whimpering, volume);
		}
		
		public void Gasp(float volume) {
			PlayRandom(_gasp, volume);
		}
		
		public void Scream(float volume) {
			PlayRandom(_scream, volume);
		}
		
		public void Freakout(float volume) {
			PlayRandom(_freakout, volume);
		}
		
		protected void PlayRandom(string[] list, float volume) {
			// Volumes below 0.1 skip playback entirely.
			if (volume < 0.1f) {
				return;
			}

			// Next(Length) returns an index from 0 to Length − 1, so a two-entry list plays either
			// variant and a one-entry list always plays its only one.
			string sound = list[MathsTools.rnd.Next(list.Length)];

			// The package is chosen by the gender fixed at construction; both static packs must be
			// set before playback.
			AudioManager.PlayShortSound((_male) ? maleVoicePack : femaleVoicePack, sound, false, volume);
		}
		
		protected string[] CreateList(string name, int num) {
			string[] list = new string[num];
			for (int n = 0; n < num; n++) {
				// For folder "Human Man 2", name "Gasp" and n = 0, this builds "voices/Generic
				// Humans/chars/Human Man 2/Gasp 1 HumanMan2".
				list[n] = "voices/Generic Humans/chars/" + _folder + "/" + name + " " + (n + 1) + _suffix;
			}
			return list;
		}
		
		protected void DestroyList(string[] list) {
			if (list != null) {
				// Blanks the entries in place and keeps the arrays, so the lists are empty strings
				// rather than null after Unload.
				for (int n = 0, m = list.Length; n < m; n++) {
					list[n] = "";
				}
			}
		}
		
		public static PersonVoice PickVoice(string gender, string age, Building building) {
			// Any gender other than "M" is treated as female, and any age other than "adult" picks
			// the child voice.
			if (gender == "M") {
				if (age == "adult") {
					return new PersonVoice("Human Man " + building.manVoices, building.buildingName, true);
				} else {
					return new PersonVoice("Human Boy " + building.boyVoices, building.buildingName, true);
				}
			} else {
				if (age == "adult") {
					return new PersonVoice("Human Woman " + building.womVoices, building.buildingName, false);
				} else {
					return new PersonVoice("Human Girl " + building.girVoices, building.buildingName, false);
				}
			}
		}
	}
}
