/*
 * Reads the atlas text at construction and keeps the png bytes, but creates the GPU texture only
 * in LoadTexture, so it can be unloaded and rebuilt later from those bytes. With cacheTiles, each
 * position's tile index is its order in the file, and LoadTexture fills textureInfo.Tiles in that
 * same order, which lets GetRawSpriteTile refer to a tile by index. Loads and unloads both report
 * width*height*4 bytes to MemoryManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.files;
using SFB.memory;

namespace SFB.textures
{
	// an atlas: named rectangles in one image. <file>.txt holds "width height" then a line "x y w h name" a position,
	// <file>.png the image; both are read from the loaded package when the map is added
	public class TextureMap
	{
		public string name;
		public Vector2 size;
		public TextureInfo textureInfo;
		public Dictionary<string, TexturePosition> texturePositions = new Dictionary<string, TexturePosition> ();
		public Dictionary<string, int> texturePositionCacheIDs = new Dictionary<string, int> ();
		/// <summary>
		/// The names in file order; FlAn frame ids index into this list.
		/// </summary>
		public List<string> positionNames = new List<string> ();
		
		/// <summary>
		/// Kept after loading so the texture can be created again after UnloadTexture.
		/// </summary>
		private byte[] _imageBytes;
		private bool _cacheTiles;
		
		public TextureMap (string name, string textureFilename, string atlasFilename, bool rgba4444, bool loadNow, bool cacheTiles)
		{
			this.name = name;
			_cacheTiles = cacheTiles;
			_imageBytes = FileManager.fileSource.GetFile (textureFilename + ".png");
			
			string[] lines = Encoding.UTF8.GetString (FileManager.fileSource.GetFile (atlasFilename + ".txt")).Split ('\n');
			// The header line is not trimmed, but float.Parse accepts trailing whitespace, so a
			// trailing '\r' still parses.
			string[] imageSize = lines[0].Split (' ');
			size = new Vector2 (ParseFloat (imageSize[0]), ParseFloat (imageSize[1]));
			
			for (int i = 1; i < lines.Length; i++)
			{
				// The limit of 5 keeps spaces inside the name: "0 0 16 16 tail 1" gives the name
				// "tail 1". Blank and short lines are skipped.
				string[] parts = lines[i].Trim ().Split (new char[] {' '}, 5);
				if (parts.Length < 5)
					continue;
				
				Vector2 position = new Vector2 (ParseFloat (parts[0]), ParseFloat (parts[1]));
				Vector2 pixelSize = new Vector2 (ParseFloat (parts[2]), ParseFloat (parts[3]));
				
				// A repeated name overwrites the earlier position but is still added to
				// positionNames again, so its cache id becomes the later index. The uv values are
				// fractions of the image: x 64 and w 32 in a 256-wide image give 0.25 and 0.125.
				texturePositions[parts[4]] = new TexturePosition (position / size, pixelSize / size, pixelSize);
				if (cacheTiles)
					texturePositionCacheIDs[parts[4]] = positionNames.Count;
				positionNames.Add (parts[4]);
			}
			
			// The TextureInfo is empty so sprites can share it before the texture exists;
			// LoadTexture fills in this same object later.
			textureInfo = new TextureInfo ();
			
			if (loadNow)
				LoadTexture ();
		}
		
		private static float ParseFloat (string text)
		{
			return float.Parse (text, CultureInfo.InvariantCulture);
		}
		
		public void LoadTexture ()
		{
			LoadTexture (false);
		}
		
		public void LoadTexture (bool mipmap)
		{
			// Repeated calls do nothing, including any change of mipmap.
			if (textureInfo.Texture != null)
				return;
			
			textureInfo.Texture = new Texture2D (_imageBytes, mipmap);
			MemoryManager.ReportResourceLoad (textureInfo.Texture.Width * textureInfo.Texture.Height * 4);
			
			// tiles take the positions as they are now (Building.FixBlackBox trims some after adding the map)
			textureInfo.Tiles.Clear ();
			// Tile i is built from positionNames[i], which matches the cache ids set in the
			// constructor.
			if (_cacheTiles)
			{
				for (int i = 0; i < positionNames.Count; i++)
				{
					TexturePosition position = texturePositions[positionNames[i]];
					textureInfo.Tiles.Add (new TRS { T = position.uvPosition, R = Vector2.UnitX, S = position.uvSize });
				}
			}
		}
		
		public void UnloadTexture ()
		{
			// Returns quietly after Dispose or when nothing is loaded.
			if (textureInfo == null || textureInfo.Texture == null)
				return;
			
			MemoryManager.ReportResourceUnload (textureInfo.Texture.Width * textureInfo.Texture.Height * 4);
			textureInfo.Texture.Dispose ();
			textureInfo.Texture = null;
		}
		
		public RawSpriteTile GetRawSpriteTile (string positionName)
		{
			TRS quad = new TRS { T = Vector2.Zero, R = Vector2.UnitX, S = texturePositions[positionName].size };
			// The size comes from the current, possibly scaled size. A map built without
			// cacheTiles has no ids, so the dictionary lookup throws KeyNotFoundException.
			return new RawSpriteTile (quad, new Vector2i (texturePositionCacheIDs[positionName], 0), false, false);
		}
		
		// scales the size sprites of this position are drawn at (Vector2.Zero hides them)
		public void ScaleTexturePosition (string positionName, Vector2 scale)
		{
			TexturePosition position = texturePositions[positionName];
			// Scaling starts from originalSize each time, so repeated calls don't compound.
			// Sprites only pick up the new size the next time SetTexturePosition runs.
			position.size = position.originalSize * scale;
		}
		
		// scales the part of the image a cached tile shows
		public void ScaleCachedTexturePosition (string positionName, Vector2 scale)
		{
			TexturePosition position = texturePositions[positionName];
			int id = texturePositionCacheIDs[positionName];
			// Before LoadTexture, Tiles is empty and this does nothing; a later LoadTexture
			// rebuilds the tiles unscaled.
			if (id < textureInfo.Tiles.Count)
				textureInfo.Tiles[id] = new TRS { T = position.uvPosition, R = Vector2.UnitX, S = position.uvSize * scale };
		}
		
		public void Dispose ()
		{
			UnloadTexture ();
			textureInfo = null;
			_imageBytes = null;
		}
	}
}
