/*
 * Creates a sprite from a one-pixel-tall texture barPixels + 2 wide: full-alpha colour in the
 * middle with an alpha-10 pixel at each end, stretched over a width-by-height quad. Dispose frees
 * the texture.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace SFB.tools
{
public class BlurBar : SpriteUV
{
	public BlurBar(Vector4 colour, float width, float height, int barPixels)
	{
		//Create the texture
		var tex = new Texture2D(barPixels + 2, 1, false, PixelFormat.Rgba);
		
		//Fill it
		byte[] data = new byte[(2 + barPixels) * 4];
		// Four RGBA bytes per pixel, so barPixels 4 gives 6 pixels and 24 bytes. The first and
		// last pixels get alpha 10 of 255.
		data[0] = (byte) (colour.X * 255); data[1] = (byte) (colour.Y * 255); data[2] = (byte) (colour.Z * 255); data[3] = 10;
		int i = 4;
		for (int a = 0; a < barPixels; a ++)
		{
			data[i++] = (byte) (colour.X * 255); data[i++] = (byte) (colour.Y * 255); data[i++] = (byte) (colour.Z * 255); data[i++] = 255;
		}
		data[i++] = (byte) (colour.X * 255); data[i++] = (byte) (colour.Y * 255); data[i++] = (byte) (colour.Z * 255); data[i++] = 10;
		
		tex.SetPixels(0, data);
		
		//Set the texture
		TextureInfo = new TextureInfo(tex);
		
		//Set uv stuff
		this.UV.T = new Vector2(0, 0);
		// UVs cover the whole texture, so the full strip is stretched across the quad.
		this.UV.S = new Vector2(1, 1);
		
		//Set quad size
		this.Quad.S = new Vector2(width, height);
	}
	
	public void Dispose()
	{
		TextureInfo.Dispose();
		TextureInfo = null;
	}
}

}
