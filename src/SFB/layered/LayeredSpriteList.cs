/*
 * Holds sprite layers that point back to it through their parent field. Draw walks them in list
 * order, skipping a hidden layer entirely and any hidden sprite within a visible layer.
 */
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.textures;

namespace SFB.layered
{
	// draws the sprites of its layers, in the order the layers were added
	public class LayeredSpriteList : Node
	{
		public List<TextureSpriteLayer> layerList = new List<TextureSpriteLayer>();
		
		public LayeredSpriteList (string textureName) : this(TextureManager.GetMap(textureName).textureInfo)
		{
		}
		
		public LayeredSpriteList (TextureInfo textureInfo)
		{
		}
		
		public void AddLayer(TextureSpriteLayer layer)
		{
			layerList.Add(layer);
			layer.parent = this;
		}
		
		public void RemoveLayer(TextureSpriteLayer layer)
		{
			layerList.Remove(layer);
			// The parent is cleared only if it still points here, so a layer already added to
			// another list keeps that link.
			if(layer.parent == this) layer.parent = null;
		}
		
		public override void Draw()
		{
			for(int i = 0; i < layerList.Count; i++)
			{
				TextureSpriteLayer layer = layerList[i];
				if(!layer.visible) continue;
				
				for(int j = 0; j < layer.sprites.Count; j++)
				{
					if(layer.sprites[j].Visible) layer.sprites[j].Draw();
				}
			}
		}
	}
}
