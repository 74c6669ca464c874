/*
 * A solid-colour rectangle sprite, made from a 1×1 RGBA texture stretched to the given width and
 * height; Dispose releases that texture.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.tools;
using SFB.textures;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Graphics;

namespace SFB.tools
{
	public class ColourRect: SpriteUV
	{
		public ColourRect(byte[] colour, float width, float height) {
			Texture2D tex = new Texture2D(1, 1, false, PixelFormat.Rgba);
			// colour supplies the single pixel's RGBA bytes.
			tex.SetPixels(0, colour);
			TextureInfo = new TextureInfo(tex);
			UV.T = Vector2.Zero;
			// The UV spans the whole texture, so the quad shows only that one colour.
			UV.S = Vector2.One;
			Quad.S = new Vector2(width, height);
		}
		
		public void Dispose() {
			TextureInfo.Dispose();
			TextureInfo = null;
		}
	}
}
