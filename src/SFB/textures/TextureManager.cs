/*
 * Keeps a static registry of TextureMap objects by name, and every dictionary access locks the
 * dictionary itself. AddMap creates a map only for a new name, and a repeated AddMap returns the
 * existing map without applying its new flags. GetMap returns null for names not registered.
 * ReleaseMap and ReleaseAll dispose maps before removing them. DestroySprite frees a standalone
 * sprite's texture and reports its size to MemoryManager.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using SFB.tools;
using SFB.files;
using SFB.memory;
using Sce.PlayStation.Core.Audio;

namespace SFB.textures
{
	public class TextureManager
	{
		private static Dictionary<string, TextureMap> _textureMaps = new Dictionary<string, TextureMap> ();
		
		public static int totalTextureMemoryBytes = 0;
		
		public TextureManager ()
		{
		}
		
		public static TextureMap AddMap (string name, string filename)
		{
			return AddMap (name, filename, false);
		}
		
		public static TextureMap AddMap (string name, string filename, bool rgba4444)
		{
			return AddMap (name, filename, rgba4444, false, false);
		}
		
		public static TextureMap AddMap (string name, string filename, bool rgba4444, bool loadNow, bool cacheTiles)
		{
			lock (_textureMaps)
			{
				if (!_textureMaps.ContainsKey (name))
				{
					// The same filename is passed for both file arguments of the TextureMap
					// constructor.
					_textureMaps[name] = new TextureMap (name, filename, filename, rgba4444, loadNow, cacheTiles);
				}
				
				return _textureMaps[name];
			}
		}
		
		public static void ReleaseMap (string name)
		{
			lock (_textureMaps)
			{
				if (_textureMaps.ContainsKey (name))
				{
					// Disposes the map before removing it, so any map still held by callers is
					// disposed after this call.
					_textureMaps[name].Dispose ();
					_textureMaps[name] = null;
					
					_textureMaps.Remove (name);
				}
			}
		}
		
		public static void ReleaseAll ()
		{
			lock (_textureMaps)
			{
				foreach (KeyValuePair<string, TextureMap> kvp in _textureMaps)
				{
					kvp.Value.Dispose ();
				}
				
				_textureMaps.Clear ();
			}
		}
		
		public static TextureMap GetMap (string name)
		{
			lock (_textureMaps)
			{
				if (_textureMaps.ContainsKey (name))
				{
					return _textureMaps[name];
				}
				else
				{
					return null;
				}
			}
		}
		
		/// <summary>
		/// Reports width × height × 4 bytes as unloaded, so a 256×128 texture reports 131072 bytes.
		/// Because of the ref, the caller's variable is set to null as well; a null sprite is
		/// ignored.
		/// </summary>
		public static void DestroySprite (ref SpriteUV sprite)
		{
			if (sprite != null)
			{
				Texture2D tex = sprite.TextureInfo.Texture;
				MemoryManager.ReportResourceUnload(tex.Width * tex.Height * 4);
				
				sprite.TextureInfo.Dispose ();
				sprite.TextureInfo = null;
				sprite = null;
			}
		}
		
		public static void TraceTextures ()
		{
			lock (_textureMaps)
			{
				System.Console.WriteLine ("TextureManager.TraceTextures: " + _textureMaps.Count);
				foreach (KeyValuePair<string, TextureMap> kvp in _textureMaps)
				{
					System.Console.WriteLine ("TextureManager.TraceTextures: \t" + kvp.Key);
				}
			}
		}
	}
}
