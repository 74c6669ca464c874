/*
 * Axis-aligned rectangle where Bottom is the low y and Top the high y. It stores origin, size and
 * all four edges, and every setter keeps them in step. Setting X or Y moves the whole box at fixed
 * size, while setting an edge moves only that edge and resizes. Union grows the box to cover
 * another box or a min/max pair.
 */
using Sce.PlayStation.Core;

namespace SFB.geom
{
	public class Rect
	{
		/// <summary>
		/// Edges are cached, so reading one never recomputes it.
		/// </summary>
		private float _x, _y, _w, _h, _r, _l, _t, _b;
		
		public float X {
			get { return _x; }
			set { _x = value;  _l = _x; _r = _x + _w; }
		}
		
		public float Y {
			get { return _y; }
			set { _y = value; _b = _y; _t = _y + _h; }
		}
		
		public float Width {
			get { return _w; }
			set { _w = value; _r = _x + _w; }
		}
		
		public float Height {
			get { return _h; }
			set { _h = value; _t = _y + _h; }
		}
		
		public float Right {
			get { return _r; }
			set { _w = value - _x;  _r = value; }
		}
		
		public float Left {
			get { return _l; }
			set { _w = _r - value; _x = value; _l = value;}
		}
		
		public float Top {
			get { return _t; }
			set { _h = value - _y; _t = value; }
		}
		
		public float Bottom {
			get { return _b; }
			set { _h = _t - value; _y = value; _b = value; }
		}
		
		public Vector2 BottomLeft { 
			get { return new Vector2 (_x, _y); }	
		}
		
		public Vector2 BottomRight { 
			get { return new Vector2 (_x + _w, _y); }	
		}
		
		public Vector2 TopLeft { 
			get { return new Vector2 (_x, _y + _h); }	
		}
		
		public Vector2 TopRight { 
			get { return new Vector2 (_x + _w, _y + _h); }	
		}
		
		public Vector2 Size { 
			get { return new Vector2 (_w, _h); }	
		}
		
		/// <summary>
		/// X and Y must be set first because the Width and Height setters read _x and _y.
		/// </summary>
		public Rect (float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
		
		public Rect (Vector2 min, Vector2 max)
		{
			X = min.X;
			Y = min.Y;
			Width = max.X - min.X;
			Height = max.Y - min.Y;
		}
		
		public bool Contains (Vector2 point)
		{
			return Contains (point.X, point.Y);
		}
		
		public bool Contains (float x, float y)
		{
			// Edges are inclusive; a negative width or height makes every point fail.
			return x >= _l && x <= _r && y >= _b && y <= _t;
		}
		
		public override string ToString ()
		{
			return string.Format ("[Rect: X={0}, Y={1}, Width={2}, Height={3}, Right={4}, Left={5}, Top={6}, Bottom={7}]", X, Y, Width, Height, Right, Left, Top, Bottom);
		}
		
		/// <summary>
		/// Makes Contains true for every finite point and Union change nothing.
		/// </summary>
		public void SetInfinate ()
		{
			_x = float.NegativeInfinity;
			_y = float.NegativeInfinity;
			_w = float.PositiveInfinity;
			_h = float.PositiveInfinity;
			_l = float.NegativeInfinity;
			_r = float.PositiveInfinity;
			_b = float.NegativeInfinity;
			_t = float.PositiveInfinity;
		}
		
		/// <summary>
		/// Each edge goes through its property so size follows: 0..10 united with 5..20 sets Right
		/// to 20, giving width 20.
		/// </summary>
		public void Union (Rect rect)
		{
			if (rect.Left < Left) {
				Left = rect.Left;
			}
			if (rect.Right > Right) {
				Right = rect.Right;	
			}
			if (rect.Bottom < Bottom) {
				Bottom = rect.Bottom;	
			}
			if (rect.Top > Top) {
				Top = rect.Top;		
			}
		}
		
		public void Union (Vector2 min, Vector2 max)
		{
			if (min.X < Left) {
				Left = min.X;
			}
			if (max.X > Right) {
				Right = max.X;	
			}
			if (min.Y < Bottom) {
				Bottom = min.Y;	
			}
			if (max.Y > Top) {
				Top = max.Y;		
			}
		}
		
		public Rect Clone ()
		{
			return new Rect (_x, _y, _w, _h);
		}
	}
}
