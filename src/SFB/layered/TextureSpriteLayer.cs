/*
 * Groups sprites that share one TextureInfo; the first sprite added fixes it, and a sprite with a
 * different one throws. GenerateSprites adds sprites built from a texture name. After
 * DestroySprites the list is null, so the layer can't take sprites.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.textures;
using Sce.PlayStation.Core;

namespace SFB.layered
{
	public class TextureSpriteLayer
	{
		public List<TextureSprite> sprites = new List<TextureSprite>();
		public TextureInfo textureInfo;
		public LayeredSpriteList parent;
		public int depth;
		public bool visible = true;
		
		public TextureSpriteLayer ()
		{
						
		}
		
		public void GenerateSprites(int spriteCount, string textureName)
		{
			for(int i=0; i<spriteCount; i++)
			{
				AddSprite(new TextureSprite(textureName));
			}
		}
		
		public void DestroySprites()
		{
			sprites = null;
			textureInfo = null;
		}
		
		public void AddSprite(TextureSprite sprite)
		{
			if(textureInfo == null) textureInfo = sprite.TextureInfo;
			else if(textureInfo != sprite.TextureInfo) 
				throw new System.Exception("Added sprite to SpriteLayer with wrong TextureInfo");
			sprites.Add(sprite);
		}
		
		public void AddSprite(TextureSprite sprite, int depth)
		{
			if(textureInfo == null) textureInfo = sprite.TextureInfo;
			else if(textureInfo != sprite.TextureInfo) 
				throw new System.Exception("Added sprite to SpriteLayer with wrong TextureInfo");
			// depth is a list index, so it must lie between 0 and the current sprite count.
			sprites.Insert(depth, sprite);
		}
	}
}
