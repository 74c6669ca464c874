/*
 * Plays a WAV sound effect when the scene is entered: OnEnter loads the file into a Sound, creates
 * one player, and alternates Play and Stop on it with the position set to 1000 around every call.
 * FlAnF holds a string and six floats that its constructor copies in argument order.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Input;

namespace HauntTheHouse
{
	internal struct FlAnF
	{
		public string n;
		public float a;
		public float b;
		public float c;
		public float d;
		public float tx;
		public float ty;
	
		/// <summary>
		/// Arguments map in order to n, a, b, c, d, tx and ty; nothing else is derived.
		/// </summary>
		public FlAnF(string n, float x1, float x2, float y1, float y2, float z1, float z2)
		{
			this.n = n;
			this.a = x1;
			
			this.b = x2;
			
			this.c = y1;
			this.d = y2;
			
			this.tx = z1;
			this.ty = z2;
		}
	}
	
	
	public class TestCrashScene : Scene
	{
		public TestCrashScene ()
		{
		}
		
		public override void OnEnter ()
		{
			base.OnEnter();
			
            // Reads the whole file into memory before building the Sound, so a missing file throws
            // here, before any player exists.
            var wav = new Sce.PlayStation.Core.Audio.Sound(System.IO.File.ReadAllBytes("/Application/resources/sfx/line1.wav"));
			
            var playerOne = wav.CreatePlayer();

            playerOne.Position = 1000;

            // Play is called five times and Stop four times, so the player is left playing after
            // the final Position write.
            playerOne.Play();
		
            playerOne.Position = 1000;
		
		    playerOne.Stop();
		
            playerOne.Position = 1000;
		
		    playerOne.Play();
		
            playerOne.Position = 1000;
		
		    playerOne.Stop();
		
            playerOne.Position = 1000;
			
			playerOne.Play();
			
			playerOne.Position = 1000;
			
			playerOne.Stop();
			
			playerOne.Position = 1000;
			
			playerOne.Play();
			
			playerOne.Position = 1000;
			
			playerOne.Stop();
			
			playerOne.Position = 1000;
			
			playerOne.Play();
			
			playerOne.Position = 1000;
		}
	}
}
