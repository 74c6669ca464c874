/*
 * Represents one hauntable object in a building, with physics fields, a static sprite and, while
 * haunted, an animated sprite. The constructor registers the object's texture map and animation
 * file by ID. Load creates the static sprite, Haunt swaps in an animated one showing the current
 * ghost's face and loads its texture, and Unhaunt reverses that. DisplayState picks the animation
 * sequence, Update steps frames, and UpdateGraphics places both sprites from position, rotation
 * and offset.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;

using SFB.textures;
using SFB.audio;
using SFB.anim;
using SFB.memory;
using Haunter.buildings;

using Haunter.hauntables.actions;
using Haunter.ghosts;

namespace Haunter.hauntables
{
	public class Hauntable
	{
		/// <summary>
		/// UpdateDisplay maps these states to sequences: normal clears the sequence, possessed uses
		/// "still", moving and floating share "move", and the three haunting states use "haunt1" to
		/// "haunt3".
		/// </summary>
		public const int DISPLAY_NORMAL			= 0;
		public const int DISPLAY_POSSESSED		= 1;
		public const int DISPLAY_MOVING			= 2;
		public const int DISPLAY_FLOATING		= 3;
		public const int DISPLAY_HAUNTING_FIRST	= 4;
		public const int DISPLAY_HAUNTING_SECOND= 5;
		public const int DISPLAY_HAUNTING_THIRD	= 6;
		
		public const int MOVE_NONE				= 0;
		public const int MOVE_SIDE				= 1;
		public const int MOVE_FLOAT				= 2;
		public const int MOVE_SWING				= 3;
		
		public int				hauntableID;
		public int				physicsID;
		public int				roomID;
		public string			hauntableName;
		
		public bool				isSolid;
		public int				moveType;
		public float			moveStrength;
		public string			moveSound;
		
		public bool				isHaunted;
		public bool				isHaunting;
		public Haunting			haunting;
		
		public Vector2			force;
		public Vector2			position;
		public Vector2			offset;
		public Vector2			velocity;
		public float			rotation;
		public float			angularVelocity;
		
		public Vector2			center;
		
		public TextureSprite	unhauntedGraphic;
		public FlAnSprite		hauntedGraphic;
		public FlAn				hauntedAnimations;
		
		public Building			building;
		
		private int				_displayState = DISPLAY_NORMAL;
		public int DisplayState {
			get {
				return _displayState;
			}
			// Assigning the value it already has does nothing, so the sequence is not reset by
			// repeated assignment.
			set {
				
				if (value != _displayState) {
					_displayState = value;
					UpdateDisplay();
				}
			}
		}
		public bool				hasMovedBefore = false;
		
		public Hauntable(int id, string name, string buildingName)
		{
			hauntableID = id;
			hauntableName = name;
			
			haunting = new Haunting(this);
			
			// The map key and the file paths share the ID. For ID 37 the key is "hauntable37" and
			// the path is "hauntables/haunt30/hauntable37".
			TextureManager.AddMap("hauntable" + hauntableID, "hauntables/" + GetHauntFolder(hauntableID) + "/hauntable" + hauntableID, false);
			
			hauntedAnimations = new FlAn("hauntables/" + GetHauntFolder(hauntableID) + "/hauntable" + hauntableID + ".flan");
			
			force = new Vector2(0);
			position = new Vector2(0);
			velocity = new Vector2(0);
			rotation = 0;
			
		}
		
		/// <summary>
		/// Load must run first so unhauntedGraphic exists. The building needs its hauntables layer,
		/// and GhostManager.instance.ghost must be set, because every face variable comes from that
		/// ghost.
		/// </summary>
		public void Haunt()
		{
			isHaunted = true;
			
			unhauntedGraphic.Visible = false;
			
			TextureManager.GetMap("hauntable" + hauntableID).LoadTexture();
			
			hauntedGraphic = new FlAnSprite("hauntable" + hauntableID);
			hauntedGraphic.SetAnimation(hauntedAnimations);
			hauntedGraphic.SetSequence("still");
			hauntedGraphic.SetVariable("$face", GhostManager.instance.ghost.hauntableFace);
			hauntedGraphic.SetVariable("$faceA", GhostManager.instance.ghost.hauntableFace);
			hauntedGraphic.SetVariable("$faceB", GhostManager.instance.ghost.hauntableFace);
			hauntedGraphic.SetVariable("$faceC", GhostManager.instance.ghost.hauntableFace);
			hauntedGraphic.Animation.TrackClip("$face");
			hauntedGraphic.Animation.TrackClip("$faceA");
			hauntedGraphic.Animation.TrackClip("$faceB");
			hauntedGraphic.Animation.TrackClip("$faceC");
			
			building.hauntables.hauntableActiveLayer.AddChild(hauntedGraphic);
			
			MemoryManager.TraceMemory("Hauntable Haunt");
		}
		
		public void Unhaunt()
		{
			isHaunted = false;
			
			unhauntedGraphic.Visible = true;
			
			// Once hauntedGraphic is null, UpdateGraphics, UpdateDisplay and Update skip the
			// animated sprite. The texture is unloaded only after the sprite has been removed.
			building.hauntables.hauntableActiveLayer.RemoveChild(hauntedGraphic, true);
			hauntedGraphic = null;
			
			force.X = 0;
			force.Y = 0;
			
			TextureManager.GetMap("hauntable" + hauntableID).UnloadTexture();	
			
			MemoryManager.TraceMemory("Hauntable Unhaunt");
		}
		
		public void UpdateGraphics()
		{
			// rot is used as (cos, sin), so the haunted sprite sits at position minus offset
			// rotated by rotation. For offset (10, 0) and a quarter turn, rot is (0, 1), the
			// subtracted term is (0, 10), and the sprite lands at position minus (0, 10).
			Vector2 rot = Vector2.Rotation(rotation);
			
			unhauntedGraphic.SetQuad(position, rot, offset);
			
			if (hauntedGraphic != null)
			{
				hauntedGraphic.Position = position - (offset * rot.X - new Vector2(offset.Y*rot.Y, -offset.X*rot.Y));
				hauntedGraphic.Rotation = rot;
			}
		}
		
		private void UpdateDisplay()
		{
			if (hauntedGraphic != null)
			{
				switch (_displayState)
				{
					case DISPLAY_NORMAL:
						hauntedGraphic.SetSequence(null);
						break;
					case DISPLAY_POSSESSED:
						hauntedGraphic.SetSequence("still");
						break;
					case DISPLAY_MOVING:
					case DISPLAY_FLOATING:
						hauntedGraphic.SetSequence("move");
						break;
					case DISPLAY_HAUNTING_FIRST:
						hauntedGraphic.SetSequence("haunt1");
						break;
					case DISPLAY_HAUNTING_SECOND:
						hauntedGraphic.SetSequence("haunt2");
						break;
					case DISPLAY_HAUNTING_THIRD:
						hauntedGraphic.SetSequence("haunt3");
						break;
				}
				
				hauntedGraphic.RenderFrame();
			}
		}
		
		/// <summary>
		/// Every state except DISPLAY_NORMAL reads hauntedGraphic, so this needs Haunt to have run
		/// first; unknown values return false.
		/// </summary>
		public bool HasDisplayState(int displayState) {
			
			switch(displayState) {
				case DISPLAY_NORMAL:
					return true;
				case DISPLAY_POSSESSED:
					return hauntedGraphic.HasSequence("still");
				case DISPLAY_MOVING:
				case DISPLAY_FLOATING:
					return hauntedGraphic.HasSequence("move");
				case DISPLAY_HAUNTING_FIRST:
					return hauntedGraphic.HasSequence("haunt1");
				case DISPLAY_HAUNTING_SECOND:
					return hauntedGraphic.HasSequence("haunt2");
				case DISPLAY_HAUNTING_THIRD:
					return hauntedGraphic.HasSequence("haunt3");
			}
			
			return false;
			
		}
		
		public void Load() {
			// The static sprite comes from the building's "<buildingName>Graphics" map, so
			// building must be set before Load. The per-object "hauntable" map stays unloaded
			// until Haunt.
			unhauntedGraphic = new TextureSprite(building.buildingName + "Graphics", "hauntable" + hauntableID);
			unhauntedGraphic.UseMatrixTransform = false;
			unhauntedGraphic.Center = center;
			
		}
		
		public void Unload() {
			unhauntedGraphic = null;
		}
		
		/// <summary>
		/// Frees the map registered in the constructor; Unload only clears the sprite reference.
		/// </summary>
		public void Release() {
			TextureManager.ReleaseMap("hauntable" + hauntableID);
		}
		
		public void Update()
		{
			// Normal and possessed hold their frame; every other state advances one frame per
			// call.
			if (hauntedGraphic != null)
			{
				switch (_displayState)
				{
					case DISPLAY_NORMAL:
					case DISPLAY_POSSESSED:
						break;
					case DISPLAY_MOVING:
					case DISPLAY_FLOATING:
					case DISPLAY_HAUNTING_FIRST:
					case DISPLAY_HAUNTING_SECOND:
					case DISPLAY_HAUNTING_THIRD:
						hauntedGraphic.NextFrame();
						break;
				}
			}
		}
		
		/// <summary>
		/// Integer division rounds the ID down to a multiple of ten: 7 gives "haunt0", and 125
		/// gives "haunt120".
		/// </summary>
		private string GetHauntFolder(int hauntableID) {
			int folder = hauntableID / 10;
			folder *= 10;
			
			return "haunt" + folder.ToString();
		}
	}
}
