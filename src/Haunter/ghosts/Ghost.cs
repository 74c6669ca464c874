/*
 * The main Ghost class.
 * Anything ghost-related that is the same across all ghost types will go here.
 */

using Haunter.common;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.tools;
using SFB.audio;
using SFB.layered;
using SFB.anim;

namespace Haunter.ghosts
{
	/// <summary>
	/// Ghosts are built once, then Load creates the face layer and tails. AddToList, ShowTail and
	/// the tail updates rely on Load having run.
	/// </summary>
	public class Ghost : HtHActor
	{
		////---- CONSTS ----////
		/*exact ghost types*/
		public const string GHOST_BOY = "boy";
		public const string GHOST_THIEF = "thief";
		public const string GHOST_ACTOR = "actor";
		public const string GHOST_PHANTOM = "phantom";
		public const string GHOST_CAPTAIN = "captain";
		public const string GHOST_NURSE = "nurse";
		public const string GHOST_CLOWN = "clown";
		public const string GHOST_DIVER = "diver";
		public const string GHOST_CHEF = "chef";
		public const string GHOST_PHARAOH = "pharaoh";
		
		/*face info*/
		public const string FACE_STILL = "still";
		public const string FACE_MOAN = "moan";

		////---- DEBUG ----////
		//set position locks
		public static bool radialLock = false;	//stay within a radius from the origin; overwrites the others
		public static bool verticalLock = true;	//stay within a column as wide as the screen
		public static bool leftLock = false;		//do not allow X values of less than leftLockEdge
		public static bool rightLock = false;	//do not allow X values of more than rightLockEdge
		
		//parameters for position locks
		public static float radialLockRadius = 230;
		public static float topLockEdge = 250;
		public static float bottomLockEdge = -250;
		public static float leftLockEdge = -250;
		public static float rightLockEdge = 250;

		////---- INFO ----////
		public int ghostID;
		public string ghostType;
		public string ghostTypeTitle;
		public Vector2 velocity = new Vector2(0, 10);	//how fast the ghost is moving or turning
		public Vector2 friction = new Vector2(0.95f);		//how quickly the ghost's velocity slows
		public Vector2 rotation = new Vector2(0);			//the direction the ghost is facing
		public float maxSpeed = -1;						//how fast the ghost can possibly go (-1 for no cap)
		public float drag = 0.95f;						//how quickly the ghost naturally slows
		public bool controlsEnabled = true;				//whether the user can control this ghost
		public bool leavingEnabled = true;				//whether this ghost will automatically return to the clock tower
		
		//internal
		private bool _isMoaning = false;					//whether he ghost is currently moaning
		private GhostTail[] _tails;						//array of ghost tail objects
		private int _tailsNum;								//how many tails this ghost has
		
		//----FACE ANIMATIONS----//
		private static FlAn _faceAnims;
		private FlAnPlayer _facePlayer;
		public TextureSpriteLayer faceLayer;//3 sprites

		////---- SPECIAL GHOST CONTROLS ----////
		public Vector2 clockPosition;
		public Vector2 leavePosition;
		public Vector2 humanPosition;
		public int hauntableTrigger;
		public int hauntableFace;
		public bool humanControl;
		public bool haunting;
		public bool found;
		
		////---- SFX ----////
		public string possessSound;
		public string unpossessSound;
		public string deathSound;
		public string[] moanSounds;
		
		////---- PUBLIC METHODS ----////
		public Ghost(string ghostType, Vector2 clockPosition, Vector2 leavePosition, Vector2 humanPosition, int hauntableTrigger, int hauntableFace, int moans) : base(null)
		{
			//ghost type and special properties
			this.ghostType = ghostType;
			// Capitalises the first letter ("boy" gives "Boy") for the sound paths. An empty type
			// throws here.
			ghostTypeTitle = ghostType.Substring(0,1).ToUpper() + ghostType.Substring(1);
			
			//hauntable info
			this.clockPosition = clockPosition;
			this.leavePosition = leavePosition;
			this.humanPosition = humanPosition;
			this.hauntableTrigger = hauntableTrigger;
			this.hauntableFace = hauntableFace;
			
			//generate sound references
			possessSound = "voices/Ghosts & Special Humans/" + ghostTypeTitle + " Possess";
			unpossessSound = "voices/Ghosts & Special Humans/" + ghostTypeTitle + " Unpossess";
			// Sound names count from 1, e.g. "Boy Moan 1" up to "Boy Moan 5" for 5 moans.
			moanSounds = new string[moans];	
			for(int i = 0; i < moans; i++)
				moanSounds[i] = "voices/Ghosts & Special Humans/" + ghostTypeTitle + " Moan " + (i + 1);
			
			//set initial position and velocity
			position = clockPosition + MathsTools.rndf.NextVector2Minus1_1() + Vector2.UnitX * 0.01f;
			velocity = MathsTools.rndf.NextVector2Minus1_1() * 10;
			
			//generate face animations once, if they don't already exist
			if(_faceAnims == null)
				_faceAnims = new FlAn("ghost/ghostAnims.flan",true,30);
				
			//create one player per ghost
			_facePlayer = _faceAnims.CreatePlayer();
		}

		public void Load()
		{
			//load face display
			faceLayer = new TextureSpriteLayer();
			faceLayer.GenerateSprites(31,"ghosts");
			
			// SetGhostType must run before SetFace, because the face's inner sequence name is
			// built from ghostType. It also creates the tails.
			SetGhostType(ghostType);
			SetFace(FACE_STILL);
			
			PushAction(new Haunter.ghosts.actions.GhostFloating());
		}
		
		public void Unload()
		{
			faceLayer = null;
			// Pops the GhostFloating pushed in Load.
			PopAction();
		}
		
		/// <summary>
		/// This clears the shared static animation for all ghosts, not just this one. The next
		/// ghost constructed reloads it.
		/// </summary>
		public void Dispose() //call once per session; destroy generated data
		{
			if(_faceAnims != null)
				_faceAnims = null;
		}
		
		public void ShowTail()
		{
			for(int i = 0, l = _tails.Length; i < l; i++)
				_tails[i].tailSpriteLayer.visible = true;
		}

		public void HideTail()
		{
			for(int i = 0, l = _tails.Length; i < l; i++)
				_tails[i].tailSpriteLayer.visible = false;
		}
		
		public void AddToList(LayeredSpriteList spriteList)
		{
			for(int i = 0; i < _tailsNum; i++)
				spriteList.AddLayer(_tails[i].tailSpriteLayer);
			spriteList.AddLayer(faceLayer);
		}
		
		public void RemoveFromList(LayeredSpriteList spriteList)
		{
			if(_tails != null && _tails.Length > 0)
			{
				for(int i = 0; i < _tailsNum; i++)
					spriteList.RemoveLayer(_tails[i].tailSpriteLayer);
			}
			spriteList.RemoveLayer(faceLayer);
		}

		public void Update()
		{
			// Simulate also renders the face, so a haunting or unfound ghost neither moves nor
			// redraws here.
			if(found)
				Act();
			
			if(!haunting && found)
				Simulate();
		}
		
		////---- INTERNAL METHODS ----////
		protected void Simulate()
		{
			//clamp speed
			if(maxSpeed > 0)
				velocity.Clamp(0,maxSpeed,out velocity);
			
			//apply position restrictions
			if(radialLock)
			{
				// radialLock wins over all other locks. The push grows with distance: at 300 units
				// out, 1.5 is taken off velocity along the position each frame.
				if(position.Length() > radialLockRadius) //going offscreen = *.3; too far = -0.005
					velocity -= position*0.005f;
			}
			else
			{
				//vertical lock
				if(verticalLock)
				{
					// A soft spring rather than a hard edge: at Y = 300, velocity.Y loses
					// (300-250)*0.01 = 0.5 that frame.
					if(position.Y > topLockEdge) velocity.Y -= (position.Y - topLockEdge)*0.01f;
					if(position.Y < bottomLockEdge) velocity.Y += (bottomLockEdge - position.Y)*0.01f;
				}
				
				//special limits--don't go offscreen!
				if(rightLock && position.X > rightLockEdge) velocity.X -= (position.X - rightLockEdge)*0.01f;
				if(leftLock && position.X < leftLockEdge) velocity.X += (leftLockEdge - position.X)*0.01f;
			}
			
			//friction
			velocity *= friction;
			// friction is reset to drag after each use, so any other value set on friction lasts
			// one frame only.
			friction.X = drag;
			friction.Y = drag;

			//move ghost
			position += velocity * HauntTheHouse.AppMain.timeScale;

			//turn ghost
			float speed = velocity.Length();
			// Dividing by speed makes a unit vector. At speed 0 this is not a finite number, every
			// comparison below fails, and rotation keeps its last value.
			Vector2 angle = -velocity.Perpendicular() / speed;	//single out magnitude and make others unit vectors
			if(angle.X < 2.0f && angle.X > -2.0f && angle.Y < 2.0f && angle.Y > -2.0f)
				rotation = angle;

			//matrix
			Matrix3 ghostMatrix = Matrix3.TRS(position,rotation,Vector2.One);
			
			//get animation frame
			speed *= HauntTheHouse.AppMain.timeScale;
			// The speed is scaled by timeScale first. Below 2 it shows frame 0; speed 5.5 gives
			// (5.5-1)/1.5 = 3; frame 10 is reached from speed 16 up.
			int animFrame = (speed < 2.0f) ? 0 : (int)((speed - 1) / 1.5f); //clamp speed from 0-10; LOWER THAN THAT, goes to still anim;
			if(animFrame > 10) animFrame = 10;
			
			//display ghosts with a specific animation depending on its speed
			_facePlayer.SetFrame(animFrame);
			
			// The moan advances one inner frame per Simulate and returns to the still face at
			// inner frame 19.
			if(_isMoaning)
			{
				_facePlayer.NextFrameInner("_"+ghostType+"Face");
				if(_facePlayer.GetInnerFrame("_"+ghostType+"Face") == 19)
				{
					SetFace(FACE_STILL);
					_isMoaning = false;
				}
			}
			
			_faceAnims.RenderFrame(_facePlayer,faceLayer.sprites,ghostMatrix);
		}
		
		public void UpdateTail()
		{
			for(int i = 0; i < _tailsNum; i++) //capture the new position
				_tails[i].RecordPositionFloat(position,rotation,velocity * HauntTheHouse.AppMain.timeScale);
		}
		
		public void ResetSuck()
		{
			for(int i = 0; i < _tailsNum; i++)
				_tails[i].suckCount = 0;
		}
		
		public void SuckTail()
		{
			for(int i = 0; i < _tailsNum; i++) //capture the new position
				_tails[i].RecordPositionSuckIn(position,rotation,velocity * HauntTheHouse.AppMain.timeScale);
		}
		
		public void GroupTail() //see GhostTail.GroupTail()
		{
			for(int i = 0; i < _tailsNum; i++) //capture the new position
				_tails[i].GroupTail(position,rotation);
		}
		
		protected void SetGhostType(string ghostType)
		{
			//set animation sequence
			this.ghostType = ghostType;
			_facePlayer.SetSequence(ghostType);
			
			SetTailFromType();
		}
		
		protected void SetFace(string face)
		{
			_facePlayer.SetInnerSequence("_"+ghostType+"Face",face);
		}

		protected void SetTailFromType()
		{
			switch(ghostType)
			{
				case Ghost.GHOST_BOY:
					// _tailsNum is set with the array size so the loops over _tailsNum stay in
					// range. The arguments are offset, segments, thickness, droop, stiffness,
					// angle and width profile. A type not listed here leaves the tails as they
					// were.
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-10),34,2.2f,0.3f,0.5f,0,new GhostTail.GetThick(GhostTail.GetThickPoint));
					break;
				case Ghost.GHOST_THIEF:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-10),40,2,0,0.4f,0,new GhostTail.GetThick(GhostTail.GetThickBodyTop));
					break;
				case Ghost.GHOST_ACTOR:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-10),28,2.2f,0,0.4f,0,new GhostTail.GetThick(GhostTail.GetThickBodyBottom));
					break;
				case Ghost.GHOST_PHANTOM:
					_tails = new GhostTail[_tailsNum = 3];
					_tails[0] = new GhostTail(new Vector2(-10,-12),18,1.2f,0,0.1f,0,new GhostTail.GetThick(GhostTail.GetThickPoint));
					_tails[1] = new GhostTail(new Vector2(0,-13),25,2,0,0.1f,0,new GhostTail.GetThick(GhostTail.GetThickPoint));
					_tails[2] = new GhostTail(new Vector2(10,-12),18,1.2f,0,0.1f,0,new GhostTail.GetThick(GhostTail.GetThickPoint));
					break;
				case Ghost.GHOST_CAPTAIN:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-30),14,1,0,0.2f,0,new GhostTail.GetThick(GhostTail.GetThickNormal));
					break;
				case Ghost.GHOST_NURSE:
					_tails = new GhostTail[_tailsNum = 3];
					_tails[0] = new GhostTail(new Vector2(-20,13),10,1,0,1,-0.3f,new GhostTail.GetThick(GhostTail.GetThickNormal));
					_tails[1] = new GhostTail(new Vector2(0,0),22,2,0,0.05f,0,new GhostTail.GetThick(GhostTail.GetThickNormal));
					_tails[2] = new GhostTail(new Vector2(20,13),10,1,0,1,0.3f,new GhostTail.GetThick(GhostTail.GetThickNormal));
					break;
				case Ghost.GHOST_CLOWN:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-10),36,2,0,0.2f,0,new GhostTail.GetThick(GhostTail.GetThickBodyMiddle));
					break;
				case Ghost.GHOST_DIVER:
					_tails = new GhostTail[_tailsNum = 4];
					_tails[0] = new GhostTail(new Vector2(-12,-18),12,1.7f,0,0.1f,-0.3f,new GhostTail.GetThick(GhostTail.GetThickPoint));
					_tails[1] = new GhostTail(new Vector2(-4,-22),14,1.7f,0,0.1f,-0.1f,new GhostTail.GetThick(GhostTail.GetThickPoint));
					_tails[2] = new GhostTail(new Vector2(4,-22),14,1.7f,0,0.1f,0.1f,new GhostTail.GetThick(GhostTail.GetThickPoint));
					_tails[3] = new GhostTail(new Vector2(12,-18),12,1.7f,0,0.1f,0.3f,new GhostTail.GetThick(GhostTail.GetThickPoint));
					break;
				case Ghost.GHOST_CHEF:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-8),18,2.2f,0,0,0,new GhostTail.GetThick(GhostTail.GetThickNormal));
					break;
				case Ghost.GHOST_PHARAOH:
					_tails = new GhostTail[_tailsNum = 1];
					_tails[0] = new GhostTail(new Vector2(0,-10),15,2.2f,1f,1,0,new GhostTail.GetThick(GhostTail.GetThickNormal));
					break;
			}
		}
		
		/// <summary>
		/// A new moan is ignored until the current one ends in Simulate.
		/// </summary>
		public void Moan()
		{
			if(!_isMoaning)
			{
				// Next(n) gives 0 to n-1, one index per moan sound.
				int whichSound = MathsTools.rnd.Next(moanSounds.Length);
				
				AudioManager.PlaySound(moanSounds[whichSound],false,0.5f);
				SetFace(FACE_MOAN);
				
				_isMoaning = true;
			}
		}
		
		////---- INTERACTION FUNCTIONS ----////
		public void SwitchGhostLeft()
		{
			// This is the exact reverse of SwitchGhostRight's ring (boy, captain, thief, diver,
			// phantom, pharaoh, actor, clown, chef, nurse, back to boy). Change both together.
			// SetGhost marks the target as found.
			switch(ghostType)
			{
				case GHOST_BOY:		GhostManager.instance.SetGhost(GHOST_NURSE); 	break;
				case GHOST_CAPTAIN:	GhostManager.instance.SetGhost(GHOST_BOY); 		break;
				case GHOST_THIEF:	GhostManager.instance.SetGhost(GHOST_CAPTAIN); 	break;
				case GHOST_DIVER:	GhostManager.instance.SetGhost(GHOST_THIEF); 	break;
				case GHOST_PHANTOM:	GhostManager.instance.SetGhost(GHOST_DIVER); 	break;
				case GHOST_PHARAOH:	GhostManager.instance.SetGhost(GHOST_PHANTOM); 	break;
				case GHOST_ACTOR:	GhostManager.instance.SetGhost(GHOST_PHARAOH); 	break;
				case GHOST_CLOWN:	GhostManager.instance.SetGhost(GHOST_ACTOR); 	break;
				case GHOST_CHEF:	GhostManager.instance.SetGhost(GHOST_CLOWN); 	break;
				case GHOST_NURSE:	GhostManager.instance.SetGhost(GHOST_CHEF); 	break;
			}
		}
		
		public void SwitchGhostRight()
		{
			switch(ghostType)
			{
				case GHOST_BOY:		GhostManager.instance.SetGhost(GHOST_CAPTAIN); 	break;
				case GHOST_CAPTAIN:	GhostManager.instance.SetGhost(GHOST_THIEF); 	break;
				case GHOST_THIEF:	GhostManager.instance.SetGhost(GHOST_DIVER); 	break;
				case GHOST_DIVER:	GhostManager.instance.SetGhost(GHOST_PHANTOM); 	break;
				case GHOST_PHANTOM:	GhostManager.instance.SetGhost(GHOST_PHARAOH); 	break;
				case GHOST_PHARAOH:	GhostManager.instance.SetGhost(GHOST_ACTOR); 	break;
				case GHOST_ACTOR:	GhostManager.instance.SetGhost(GHOST_CLOWN); 	break;
				case GHOST_CLOWN:	GhostManager.instance.SetGhost(GHOST_CHEF); 	break;
				case GHOST_CHEF:	GhostManager.instance.SetGhost(GHOST_NURSE); 	break;
				case GHOST_NURSE:	GhostManager.instance.SetGhost(GHOST_BOY); 		break;
			}
		}
	}
}
