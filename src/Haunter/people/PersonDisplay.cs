/*
 * Draws a person as a layered sprite that is driven by one animation shared across all instances
 * and a separate player for each person. The constructor picks random head, body and nose indices
 * from ranges set by gender and age, then selects the main, face, legs and hands sequences.
 * Sequence names are built from age, gender and a flipped suffix. A name that is absent from the
 * animation falls back to no sequence.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using SFB.layered;
using SFB.tools;
using SFB.anim;
using SFB.textures;

namespace Haunter.people
{
	public class PersonDisplay : TextureSpriteLayer
	{
		/// <summary>
		/// Static and created by the first PersonDisplay constructed, then shared by every later
		/// person.
		/// </summary>
		public static FlAn animation;
		public FlAnPlayer player;
		
		public string gender;
		public string age;
		public bool flipped;
		
		private string _sequence;
		private string _hands;
		private string _face;
		private string _legs;
		private int _eyes = 1;
		
		/// <summary>
		/// Static high-water mark of the last layer index returned by RenderFrame across all
		/// people.
		/// </summary>
		static int mostLayers = 0;

		public PersonDisplay (string gender, string age)
		{
			this.gender = gender;
			this.age = age;
			if (animation == null)
				animation = new FlAn ("people/person.flan", true);
			player = animation.CreatePlayer ();
			Randomise();
			
			Random rnd = MathsTools.rnd;
			SetMainSequence("Still", 0);
			SetFace("talk", rnd.Next(1, 20));
			SetLegs("stand", 0);
			SetHands("talk", rnd.Next(1, 20));
			SetEyes(rnd.Next(1, 20));
		}

		public void Load ()
		{
			// Uses the "person" texture map, so that map must already be registered.
			GenerateSprites (9, "person");
			animation.RenderFrame (player, sprites);
		}
		
		public void Update (Vector2 position)
		{
			// The animation advances every call, even when the person is hidden. Only rendering is
			// skipped.
			player.NextFrameAll();
			if (visible) {
				int lastLayer = animation.RenderFrame (player, sprites, position);
				if (lastLayer >= mostLayers)
					mostLayers = lastLayer;
			}
		}
		
		public void Randomise()
		{
			// index numbers to match skin colours etc.
			int heads, bodies;
			// The index ranges are male adult 21–40, other male 13–24, female adult 1–20 and other
			// female 1–12. Any age other than "adult" takes the second branch, and head and body
			// are drawn independently.
			if (gender == "M") {
				if (age == "adult") {
					heads = MathsTools.rnd.Next(21, 41);
					bodies = MathsTools.rnd.Next(21, 41);
				}
				else {
					heads = MathsTools.rnd.Next(13, 25);
					bodies = MathsTools.rnd.Next(13, 25);
				}
			}
			else {
				if (age == "adult") {
					heads = MathsTools.rnd.Next(1, 21);
					bodies = MathsTools.rnd.Next(1, 21);
				}
				else {
					heads = MathsTools.rnd.Next(1, 13);
					bodies = MathsTools.rnd.Next(1, 13);
				}
			}
			player.SetVariable("$"+age+"Head", heads);
			player.SetVariable("$"+age+"Body", bodies);
			player.SetVariable ("$nose", MathsTools.rnd.Next (1, 15));
		}
		
		public void SetMainSequence (string sequence, int frame = 0)
		{
			sequence = age + sequence;
			// For example, age "adult" with "Still" and flipped gives "adultStillFlipped". The
			// sequence is changed only if it differs from the current main playhead.
			if (flipped) sequence += "Flipped";
			_sequence = sequence;
			if (player.mainPlayhead.sequence != sequence)
				if(animation.HasSequence(sequence))
				{
					player.SetSequence (sequence, frame);
				}
				else
				{
					// important! default MUST have no sequence set
					player.SetSequence (null, frame);
				}
		}
		
		public void SetEyes (int dir)
		{
			_eyes = dir;
			// The variable is keyed by the current face, for example "$eyes_talkM", so it must be
			// reapplied whenever the face changes.
			player.SetVariable ("$eyes_" + _face, dir);
		}
		
		public void SetFace (string face, int frame = 0)
		{
			_face = face + gender;
			SetInnerSequnceWithChecks ("_face", _face, frame);
			// Reapplies the stored eye direction to the new face's variable.
			SetEyes (_eyes);
		}
		
		public void SetLegs (string legs, int frame = 0)
		{
			// no gender/age based differences
			_legs = legs;
			SetInnerSequnceWithChecks ("_legs", legs, frame);
		}
		
		public void SetHands (string hands, int frame = 0)
		{
			_hands = hands;
			SetInnerSequnceWithChecks ("_"+age+"HandFront", hands, frame);
			SetInnerSequnceWithChecks ("_"+age+"HandBack", hands, frame);
		}
		
		private void SetInnerSequnceWithChecks(string innerName, string sequence, int frame)
		{
			// Compares the full inner name, for example "_legs_stand", so the current frame is
			// kept when the same sequence is requested again.
			if (player.innerPlayheads [innerName].sequence != innerName+"_"+sequence)
				if (animation.HasSequence (innerName+"_"+sequence))
				{
					player.SetInnerSequence (innerName, sequence, frame);
				}
				else
				{
					// important! default MUST have no sequence set
					player.SetInnerSequence (innerName, null, frame);
				}
		}


	}
}
