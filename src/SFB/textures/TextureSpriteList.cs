using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace SFB.textures
{
	// a node holding TextureSprites of one texture as its children
	public class TextureSpriteList : Node
	{
		public TextureSpriteList (TextureInfo textureInfo)
		{
		}
	}
}
