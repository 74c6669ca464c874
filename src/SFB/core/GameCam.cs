/*
 * Moves a 2D camera that eases toward a followed point, clamps to bounds and reports a rounded,
 * zoom-adjusted position. _position sits half a screen below and to the left of the point it
 * centres, as SnapTo shows. The centre box is a dead zone kept in screen space, and the bounds box
 * limits _position. Follow is called repeatedly to ease the camera, while SnapTo jumps straight to
 * a point and stops motion.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.geom;

namespace SFB.core
{
	public class GameCam
	{
		public Vector2 ScreenSize {
			get {
				return _screenSize;
			}
		}
		
		public Vector2 Position {
			get {
				return _positionInt;
			}
		}

		public Vector2 Scale {
			get {
				return _scale;
			}
		}
		
		public bool IsMoving {
			get {
				return _isMoving;
			}
		}
		
		
		/// <summary>
		/// Each Follow adds elasticity times the distance outside the dead zone to speed, then
		/// multiplies speed by damping, so a higher damping keeps the motion going longer.
		/// </summary>
		public float	elasticity = 0.5f;
		public float	damping = 0.6f;
		
		private Vector2 _position = Vector2.Zero;
		private Vector2 _positionInt = Vector2.Zero;
		private Vector2 _speed = Vector2.Zero;
		
		private Vector2 _screenSize;
		
		private Vector2 _scale = Vector2.One;
		
		/// <summary>
		/// _centreBox stays in screen coordinates; Follow shifts it by _position only while
		/// testing.
		/// </summary>
		private Rect _centreBox = new Rect(0,0,0,0);
		private Rect _boundsBox = new Rect(0,0,0,0);
		
		private Vector2	_minSpeed = Vector2.Zero;
		private Vector2 _maxSpeed = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		
		private bool _isMoving;
		
		public GameCam(float screenWidth, float screenHeight)
		{
			_screenSize = new Vector2(screenWidth, screenHeight);
			
			// The default dead zone is 2x2 around screen centre, so the camera reacts almost as
			// soon as the point leaves the centre.
			SetCentre(2, 2);
			
			_boundsBox.SetInfinate();
		}
		
		public void SetZoom(float zoom)
		{
			_scale = new Vector2(zoom, zoom);
		}
		
		public void SetCentre(float centreWidth, float centreHeight)
		{
			SetCentre(centreWidth, centreHeight, _screenSize.X*0.5f, _screenSize.Y*0.5f);
		}
		
		public void SetCentre(float centreWidth, float centreHeight, float centreX, float centreY)
		{
			_centreBox.X = centreX - centreWidth*0.5f;
			_centreBox.Y = centreY - centreHeight*0.5f;
			
			_centreBox.Width = centreWidth;
			_centreBox.Height = centreHeight;
		}
		
		public void SetBounds(Rect rect)
		{
			SetBounds(rect.Left, rect.Right, rect.Bottom, rect.Top);
		}
		
		public void SetBounds(float left, float right, float bottom, float top)
		{
			// These limits apply to _position, not to the centre point. With a 960-wide screen,
			// left 0 and right 2000 give X -480 and Right 1520, so the screen centre can range
			// from 0 to 2000.
			_boundsBox.X = left-(_screenSize.X*0.5f);
			_boundsBox.Y = bottom-(_screenSize.Y*0.5f);
			
			_boundsBox.Width = right - left;
			_boundsBox.Height = top - bottom;
		}
	
		// Maintain position of followPos in the centre
		public void Follow(Vector2 point)
		{
			Follow (point.X, point.Y);
		}
		
		public void Follow(float followX, float followY)
		{
			// Shifts the box into world space for the test; the shift is undone afterwards so the
			// box stays in screen space between calls.
			_centreBox.X += _position.X;
			_centreBox.Y += _position.Y;
			
			if (!_centreBox.Contains(followX, followY))
			{
				if (followX > _centreBox.Right) 
				{
					// Example with a 960x544 screen, the default box (X from 479 to 481),
					// _position 0 and elasticity 0.5: following x 500 adds (500-481)*0.5 = 9.5 to
					// speed. Damping 0.6 leaves 5.7, so _position.X becomes 5.7 and rounds to 6.
					_speed.X += (followX - _centreBox.Right)*elasticity;
				} 
				else if (followX < _centreBox.Left) 
				{
					_speed.X += (followX - _centreBox.Left)*elasticity;
				}
				
				if (followY < _centreBox.Bottom) 
				{
					_speed.Y += (followY - _centreBox.Bottom)*elasticity;
				} 
				else if (followY > _centreBox.Top) 
				{
					_speed.Y += (followY - _centreBox.Top)*elasticity;
				}
			}
			
			_centreBox.X -= _position.X;
			_centreBox.Y -= _position.Y;
			
			
			_speed.X *= damping;
			_speed.Y *= damping;
			
			// Clamps each axis's speed magnitude between _minSpeed and _maxSpeed while keeping its
			// sign.
			if (_speed.X > 0 && _speed.X > _maxSpeed.X) 
			{
				_speed.X = _maxSpeed.X;
			}
			
			if (_speed.X < 0 && _speed.X < -_maxSpeed.X) 
			{
				_speed.X = -_maxSpeed.X;
			}
			
			if (_speed.X > 0 && _speed.X < _minSpeed.X) 
			{
				_speed.X = _minSpeed.X;
			}
			
			if (_speed.X < 0 && _speed.X > -_minSpeed.X) 
			{
				_speed.X = -_minSpeed.X;
			}
			
			if (_speed.Y > 0 && _speed.Y > _maxSpeed.Y) 
			{
				_speed.Y = _maxSpeed.Y;
			}
			
			if (_speed.Y < 0 && _speed.Y < -_maxSpeed.Y) 
			{
				_speed.Y = -_maxSpeed.Y;
			}
			
			if (_speed.Y > 0 && _speed.Y < _minSpeed.Y) 
			{
				_speed.Y = _minSpeed.Y;
			}
			
			if (_speed.Y < 0 && _speed.Y > -_minSpeed.Y) 
			{
				_speed.Y = -_minSpeed.Y;
			}
			
			// A speed whose squared length is under 0.1 is set to zero, so IsMoving turns false
			// instead of the camera drifting forever.
			if (_speed.X*_speed.X + _speed.Y*_speed.Y < 0.1f) 
			{
				_speed.X = 0;
				_speed.Y = 0;
			}
			
			_position.X += _speed.X;
			_position.Y += _speed.Y;
			
			if (_position.X > _boundsBox.Right) 
			{
				_position.X = _boundsBox.Right;
			}
			
			if (_position.X < _boundsBox.Left) 
			{
				_position.X = _boundsBox.Left;
			}
			
			if (_position.Y < _boundsBox.Bottom)
			{
				_position.Y = _boundsBox.Bottom;
			}
			
			if (_position.Y > _boundsBox.Top) 
			{
				_position.Y = _boundsBox.Top;
			}
			
			// The zoom correction uses only _scale.X. At zoom 2 on a 960 screen, X becomes
			// 2*_position.X + 480, which keeps the scaled view centred.
			Vector2 newPosition = _position * _scale.X + (_screenSize * _scale.X - _screenSize)*0.5f;
			
			// If we moved 1 pixel to the right, 
			// we could have an effect of scrolling to the right of 2 pixels.
			_positionInt.X = FMath.Round(newPosition.X);
			_positionInt.Y = FMath.Round(newPosition.Y);
			
			_isMoving = (_speed.X != 0 || _speed.Y != 0);
		}
	
		public void SnapTo(Vector2 snapPos) {
			SnapTo(snapPos.X, snapPos.Y);
		}
		
		public void SnapTo(float snapX, float snapY) {
			// Centres the given point, clamps it the same way Follow does and zeroes speed, so the
			// next Follow starts from rest.
			_position.X = snapX-(_screenSize.X*0.5f);
			_position.Y = snapY-(_screenSize.Y*0.5f);
			
			if (_position.X > _boundsBox.Right) 
			{
				_position.X = _boundsBox.Right;
			}
			
			if (_position.X < _boundsBox.Left) 
			{
				_position.X = _boundsBox.Left;
			}
			
			if (_position.Y < _boundsBox.Bottom)
			{
				_position.Y = _boundsBox.Bottom;
			}
			
			if (_position.Y > _boundsBox.Top) 
			{
				_position.Y = _boundsBox.Top;
			}
			
			Vector2 newPosition = _position * _scale.X + (_screenSize * _scale.X - _screenSize)*0.5f;
			
			// If we moved 1 pixel to the right, 
			// we could have an effect of scrolling to the right of 2 pixels.
			_positionInt.X = FMath.Round(newPosition.X);
			_positionInt.Y = FMath.Round(newPosition.Y);
			 
			_speed.X = 0;
			_speed.Y = 0;
			
			_isMoving = false;
		}
	}
}
