/*
 * A ghost's tail: a chain of segments hanging behind the ghost and following the path it floats along.
 * Each segment is drawn with one of the "tail1".."tail30" blobs of the ghosts map, picked by its width.
 */

using System;
using Sce.PlayStation.Core;
using SFB.layered;

namespace Haunter.ghosts
{
	public class GhostTail
	{
		////---- CONSTS ----////
		public const float SPACING = 4;			//distance between two segments
		public const float WIDTH = 10;			//width of a segment at thickness 1 and full shape
		public const int MAX_WIDTH = 30;		//widest tail image
		
		//width of a segment along the tail, from the ghost (0) to the tip (1), between 0 and 1
		public delegate float GetThick(float along);
		
		/// <summary>
		/// Width profiles from ghost (0) to tip (1). Point tapers to nothing; Normal ends at half
		/// width.
		/// </summary>
		public static float GetThickPoint(float along) { return 1 - along; }
		public static float GetThickNormal(float along) { return 1 - along * 0.5f; }
		public static float GetThickBodyTop(float along) { return FMath.Sqrt(1 - along); }
		public static float GetThickBodyMiddle(float along) { return 0.4f + 0.6f * FMath.Sin(FMath.PI * along); }
		public static float GetThickBodyBottom(float along) { return 0.4f + 0.6f * FMath.Sin(FMath.PI * 0.5f * along); }
		
		////---- INFO ----////
		public TextureSpriteLayer tailSpriteLayer;
		public int suckCount;
		
		private Vector2 _offset;		//where the tail starts, from the ghost's centre, before turning
		private float _thickness;		//how wide the tail is
		private float _droop;			//how far each segment sinks a frame
		private float _stiffness;		//how much each segment keeps to its resting place behind the one before (0-1)
		private Vector2 _angle;			//the resting direction of the tail, turned from straight behind the ghost
		private Vector2[] _points;
		private int[] _widths;
		
		public GhostTail(Vector2 offset, int segments, float thickness, float droop, float stiffness, float angle, GetThick getThick)
		{
			_offset = offset;
			_thickness = thickness;
			_droop = droop;
			_stiffness = stiffness;
			_angle = Vector2.Rotation(angle);
			_points = new Vector2[segments];
			_widths = new int[segments];
			
			tailSpriteLayer = new TextureSpriteLayer();
			tailSpriteLayer.GenerateSprites(segments, "ghosts");
			
			for(int i = 0; i < segments; i++)
			{
				// A one-segment tail uses the ghost end of the profile.
				float along = (segments > 1) ? i / (float)(segments - 1) : 0;
				// E.g. thickness 2.2 at along 0 with GetThickPoint gives 22, so "tail22". The
				// clamp to 1-30 keeps the name within tail1 to tail30.
				_widths[i] = Math.Max(1, Math.Min(MAX_WIDTH, (int)(WIDTH * thickness * getThick(along) + 0.5f)));
				tailSpriteLayer.sprites[i].SetTexturePosition("tail" + _widths[i]);
			}
		}
		
		public void RecordPositionFloat(Vector2 position, Vector2 rotation, Vector2 velocity)
		{
			// Only the first point is pinned to the ghost. The others start from last frame's
			// places, which makes the tail lag.
			_points[0] = Head(position, rotation);
			// Rest offset: straight down, turned by the ghost's rotation and then by the tail's
			// own angle, SPACING long.
			Vector2 rest = Turn(Turn(-Vector2.UnitY, rotation), _angle) * SPACING;
			
			for(int i = 1; i < _points.Length; i++)
			{
				Vector2 point = _points[i];
				point.Y -= _droop;
				// Stiffness 0 leaves the drooped point alone; 1 snaps it to its resting place.
				point += (_points[i - 1] + rest - point) * _stiffness;
				
				//follow the segment before like a chain
				Vector2 link = point - _points[i - 1];
				float length = link.Length();
				// Links are only shortened, never stretched, so a link may end up shorter than
				// SPACING.
				if(length > SPACING) point = _points[i - 1] + link * (SPACING / length);
				
				_points[i] = point;
			}
			
			UpdateSprites();
		}
		
		public void RecordPositionSuckIn(Vector2 position, Vector2 rotation, Vector2 velocity)
		{
			//a step a frame, the whole tail is drawn in after as many frames as it has segments
			if(suckCount < _points.Length) suckCount++;
			
			Vector2 head = Head(position, rotation);
			// left drops to 0 once suckCount equals the segment count. Every point then lies on
			// the head until ResetSuck.
			float left = 1 - suckCount / (float)_points.Length;
			for(int i = 0; i < _points.Length; i++)
				_points[i] = head + (_points[i] - head) * left;
			
			UpdateSprites();
		}
		
		public void GroupTail(Vector2 position, Vector2 rotation)
		{
			Vector2 head = Head(position, rotation);
			for(int i = 0; i < _points.Length; i++)
				_points[i] = head;
			
			UpdateSprites();
		}
		
		private Vector2 Head(Vector2 position, Vector2 rotation)
		{
			return position + Turn(_offset, rotation);
		}
		
		//turns a vector by a unit rotation vector, as Matrix3.TRS turns the ghost's face
		private static Vector2 Turn(Vector2 v, Vector2 rotation)
		{
			// Complex multiplication. rotation must be unit length or v is scaled as well.
			return new Vector2(v.X * rotation.X - v.Y * rotation.Y, v.X * rotation.Y + v.Y * rotation.X);
		}
		
		private void UpdateSprites()
		{
			for(int i = 0; i < _points.Length; i++)
			{
				float half = _widths[i] * 0.5f;
				// Shifts by half the segment width so the image centres on the point.
				tailSpriteLayer.sprites[i].Quad.T = _points[i] - new Vector2(half, half);
			}
		}
	}
}
