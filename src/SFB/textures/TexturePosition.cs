/*
 * Holds a rectangle's place and size as 0–1 image fractions, plus its pixel size; size can be
 * rescaled while originalSize stays as read.
 */
using Sce.PlayStation.Core;

namespace SFB.textures
{
	// a named rectangle of a texture map
	public class TexturePosition
	{
		public Vector2 uvPosition;
		public Vector2 uvSize;
		public Vector2 originalSize;
		public Vector2 size;
		
		public TexturePosition (Vector2 uvPosition, Vector2 uvSize, Vector2 size)
		{
			this.uvPosition = uvPosition;
			this.uvSize = uvSize;
			this.originalSize = size;
			this.size = size;
		}
	}
}
