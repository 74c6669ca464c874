using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace SFB.textures
{
	// a sprite showing one named position of a texture map
	public class TextureSprite : SpriteUV
	{
		private TextureMap _map;
		private TexturePosition _position;
		
		public bool UseMatrixTransform = true;
		
		// the point of the sprite, in pixels from its bottom left, that SetQuad puts on the given place
		public Vector2 Center;
		
		public TextureMap Map {
			get { return _map; }
		}
		
		public Vector2 OriginalSize {
			get { return _position.originalSize; }
		}
		
		public Vector2 Size {
			get { return Quad.S; }
		}
		
		/// <summary>
		/// Shares the map's TextureInfo, so the sprite shows the image once the map is loaded; an
		/// unknown map name throws a NullReferenceException here.
		/// </summary>
		public TextureSprite (string mapName) : base(TextureManager.GetMap (mapName).textureInfo)
		{
			_map = TextureManager.GetMap (mapName);
		}
		
		public TextureSprite (string mapName, string positionName) : this(mapName)
		{
			SetTexturePosition (positionName);
		}
		
		public void SetTexturePosition (string positionName)
		{
			_position = _map.texturePositions[positionName];
			UV.T = _position.uvPosition;
			UV.S = _position.uvSize;
			// The size is copied now, so a later ScaleTexturePosition reaches this sprite only
			// when SetTexturePosition is called again.
			Quad.S = _position.size;
		}
		
		// places the sprite so that its Center sits on position less the rotated offset
		public void SetQuad (Vector2 position, Vector2 rotation, Vector2 offset)
		{
			Vector2 corner = offset + Center;
			Quad.R = rotation;
			// Rotation is a unit (cos, sin) pair. With rotation UnitX, position (100, 50), Center
			// (10, 5) and offset zero, T is (90, 45).
			Quad.T = position - new Vector2 (corner.X * rotation.X - corner.Y * rotation.Y, corner.X * rotation.Y + corner.Y * rotation.X);
		}
	}
}
