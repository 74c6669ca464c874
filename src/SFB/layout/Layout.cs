/*
 * Builds a scene node from a layout description (XML or a binary stream) whose sprites come from a
 * named TextureManager map. Fixed "positions" take one slot each in _sprites. "Variables" reserve
 * a block of slots that start with zero-size blank sprites and are refilled from one of several
 * stored frames. Load copies every slot into the child HidableRawSpriteTileList, so slot index
 * equals list index. The setters change a slot in _sprites and, once _spriteList exists, the same
 * index there. Variable frames are 1-based in the public API, and 0 blanks the block.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.raw;
using SFB.tools;
using SFB.textures;
using SFB.files;

namespace SFB.layout
{
	public class Layout : Node
	{
		/// <summary>
		/// Record type bytes in the binary format; any other byte reads no further fields for that
		/// record.
		/// </summary>
		private const byte OP_POS = 1;
		private const byte OP_VAR = 2;

		/// <summary>
		/// Only its size is set (to zero), so it fills variable slots that have nothing to show.
		/// </summary>
		private RawSpriteTile _blankSprite;
		/// <summary>
		/// Every slot in draw order: positions and reserved variable blocks in the order they were
		/// read.
		/// </summary>
		private List<RawSpriteTile> _sprites;
		private Dictionary<string, LayoutVariable> _variableData = new Dictionary<string, LayoutVariable>();
		private HidableRawSpriteTileList _spriteList;
		
		/// <summary>
		/// Maps a position name to its slot; a repeated name keeps the last slot.
		/// </summary>
		private Dictionary<string, int> _positionLayers = new Dictionary<string, int>();
		private string _layoutTextureName;
		
		/// <summary>
		/// The map must already be registered in TextureManager, or GetMap returns null and the
		/// first sprite lookup fails.
		/// </summary>
		public Layout (XmlNode xmlDoc, string layoutTextureName)
		{
			_layoutTextureName = layoutTextureName;
			
			_blankSprite.Quad.S = Vector2.Zero;
			TextureMap map = TextureManager.GetMap (layoutTextureName);
			
			// Must run before _spriteList is created: the SetVariable calls made while parsing
			// test _spriteList for null and then write only to _sprites.
			CreateLayout(xmlDoc, map);
			
			_spriteList = new HidableRawSpriteTileList ();
			AddChild (_spriteList);
		}
		
		public Layout (string layoutDataFile, string layoutTextureName)
		{
			_layoutTextureName = layoutTextureName;
			
			_blankSprite.Quad.S = Vector2.Zero;
			
			MemoryStream stream = FileManager.fileSource.GetMemoryStream (layoutDataFile);
			
			XmlDocument xmlDoc = new XmlDocument ();
			xmlDoc.Load (stream);
			
			TextureMap map = TextureManager.GetMap (layoutTextureName);
			
			CreateLayout(xmlDoc.DocumentElement, map);
			
			stream.Dispose ();
			
			_spriteList = new HidableRawSpriteTileList ();
			AddChild (_spriteList);
		}
		
		/// <summary>
		/// The bool only selects this binary overload; its value is never read.
		/// </summary>
		public Layout (string layoutDataFile, string layoutTextureName, bool fromDataFile)
		{
			_layoutTextureName = layoutTextureName;
			
			_blankSprite.Quad.S = Vector2.Zero;
			
			MemoryStream stream = FileManager.fileSource.GetMemoryStream (layoutDataFile);
			
			BinaryReader reader = new BinaryReader (stream);
			
			TextureMap map = TextureManager.GetMap (layoutTextureName);
			
			CreateLayout(reader, map);
			
			reader.Dispose ();
			stream.Dispose ();
			
			_spriteList = new HidableRawSpriteTileList ();
			AddChild (_spriteList);
		}
		
		/// <summary>
		/// Reads one layout from the reader's current position and leaves the reader after it, so
		/// several layouts can be read in sequence.
		/// </summary>
		public Layout (BinaryReader reader, string layoutTextureName)
		{
			_layoutTextureName = layoutTextureName;
			
			_blankSprite.Quad.S = Vector2.Zero;
			TextureMap map = TextureManager.GetMap (layoutTextureName);
			
			CreateLayout(reader, map);
			
			_spriteList = new HidableRawSpriteTileList ();
			AddChild (_spriteList);
		}
		
		/// <summary>
		/// The stream starts with an Int16 layout count, followed by that many layouts back to
		/// back. Keys start at 1, so a count of 3 yields keys 1, 2 and 3.
		/// </summary>
		public static Dictionary<int, Layout> CreateLayoutList(string layoutDataFile, string layoutTextureName)
		{
			MemoryStream stream = FileManager.fileSource.GetMemoryStream (layoutDataFile);
			BinaryReader reader = new BinaryReader (stream);
			
			int layoutCount = reader.ReadInt16 ();
			
			Dictionary<int, Layout> layouts = new Dictionary<int, Layout> ();
			
			for (int k = 0; k < layoutCount; k++){
				layouts[k + 1] = new Layout(reader, layoutTextureName);
			}
			
			reader.Dispose ();
			stream.Dispose ();
			
			return layouts;
		}

		private void CreateLayout (XmlNode xmlDoc, TextureMap map)
		{
			XmlNodeList nodeList = xmlDoc.ChildNodes;
			
			// The scale attribute is inverted into a multiplier: 2 gives 0.5, and a missing or
			// zero value gives 1.
			float scale = xmlDoc.AttrFloat ("scale");
			
			if (scale == 0)
				scale = 1;
			
			scale = 1 / scale;
			
			int layer = 0;
			
			_sprites = new List<RawSpriteTile>();
			
			for (int i = 0, l = nodeList.Count; i < l; i++)
			{
				XmlNode node = nodeList[i];
				
				// A node with children is a variable: its "l" attribute is the number of slots to
				// reserve, and each child is one frame of sprites.
				if (node.HasChildNodes)
				{
					string name = node.AttrString ("n");
					
					float x = node.AttrFloat ("x");
					float y = node.AttrFloat ("y");
					int frames = node.AttrInt ("l");
					
					string variableName = name;
					LayoutVariable v = _variableData[name] = new LayoutVariable (x, y, frames, layer);
					
					for (int j = 0; j < frames; j++)
					{
						// Reserves blank slots first; frames are stored apart from _sprites and
						// copied in only by SetVariable and its related setters.
						_sprites.Add (_blankSprite);
					}
					layer += frames;
					
					XmlNodeList frameNodes = node.ChildNodes;
					int frameNodesCount = frameNodes.Count;
					
					for (int j = 0; j < frameNodesCount; j++)
					{
						XmlNode frameNode = frameNodes[j];
						
						XmlNodeList spriteNodeList = frameNode.ChildNodes;
						
						List<RawSpriteTile> frame = new List<RawSpriteTile> ();
						Dictionary<string, int> framePositions = new Dictionary<string, int> ();
				
						for (int k = 0, ll = spriteNodeList.Count; k < ll; k++)
						{
							XmlNode spriteNode = spriteNodeList[k];
							
							name = spriteNode.AttrString ("n");
							x = spriteNode.AttrFloat ("x");
							y = spriteNode.AttrFloat ("y");	
							
							float sx = 1;
							float sy = 1;
							// The default rx=1, ry=0 is the unrotated direction vector of the
							// quad.
							float rx = 1;
							float ry = 0;
							
							if (spriteNode.HasAttr ("sx"))
							{
								sx = spriteNode.AttrFloat ("sx");
							}
							
							if (spriteNode.HasAttr ("sy"))
							{
								sy = spriteNode.AttrFloat ("sy");
							}
							
							if (spriteNode.HasAttr ("rx"))
							{
								rx = spriteNode.AttrFloat ("rx");
							}
							
							if (spriteNode.HasAttr ("ry"))
							{
								ry = spriteNode.AttrFloat ("ry");
							}
							
							RawSpriteTile sprite = map.GetRawSpriteTile (name);
							sprite.Quad.S *= scale;
							sprite.Quad.S *= new Vector2 (sx, sy);
							// Only the sprite's own translation is scaled; the x and y offsets
							// from the node are added unscaled afterwards.
							sprite.Quad.T *= scale;
							sprite.Quad.T += new Vector2 (x, y);
							sprite.Quad.R = new Vector2 (rx, ry);
							
							// Records each sprite's index within its frame for
							// SetVariablePosition; a repeated name keeps the later index.
							framePositions[name] = frame.Count;
							frame.Add (sprite);
						}
						
						v.framesCount++;
						
						v.frames.Add (frame);
						v.framePositions.Add (framePositions);
					}
				
					// A new LayoutVariable starts at internal frame 0, so this call counts as a
					// change: it sets the frame to -1 and blanks the reserved slots.
					SetVariable (variableName, 0);
				}
				else
				{
					string name = node.AttrString ("n");
					
					float x = node.AttrFloat ("x");
					float y = node.AttrFloat ("y");	
					
					float sx = 1;
					float sy = 1;
					float rx = 1;
					float ry = 0;
					
					if (node.HasAttr ("sx"))
					{
						sx = node.AttrFloat ("sx");
					}
					
					if (node.HasAttr ("sy"))
					{
						sy = node.AttrFloat ("sy");
					}
					
					if (node.HasAttr ("rx"))
					{
						rx = node.AttrFloat ("rx");
					}
					
					if (node.HasAttr ("ry"))
					{
						ry = node.AttrFloat ("ry");
					}
					
					RawSpriteTile sprite = map.GetRawSpriteTile (name);
					sprite.Quad.S *= scale;
					sprite.Quad.S *= new Vector2 (sx, sy);
					sprite.Quad.T *= scale;
					sprite.Quad.T += new Vector2 (x, y);
					sprite.Quad.R = new Vector2 (rx, ry);
					
					_positionLayers[name] = _sprites.Count;
					
					_sprites.Add (sprite);
					
					layer++;
				}
			}
		}
		
		private void CreateLayout (BinaryReader reader, TextureMap map)
		{
			// Scale is stored as an Int16 in thousandths: 500 means 0.5, so its multiplier is 2,
			// and 0 means 1.
			int s = reader.ReadInt16 ();
			float scale;
			
			if (s == 0)
				scale = 1;
			else
				scale = s / 1000.0f;
			
			scale = 1 / scale;
			
			int layer = 0;
			
			_sprites = new List<RawSpriteTile>();
			
			int count = reader.ReadInt16 ();
			
			for (int i = 0; i < count; i++)
			{
				byte type = reader.ReadByte ();
				
				string name;
				float x;
				float y;
				float sx;
				float sy;
				float rx;
				float ry;
				
				if (type == OP_VAR)
				{
					name = reader.ReadString ();
					
					x = reader.ReadSingle ();
					y = reader.ReadSingle ();
					int frames = reader.ReadInt16 ();
					// The slot count and the stored frame count are separate values, the same as
					// the "l" attribute and the child frames in XML.
					int frameLength = reader.ReadInt16 ();
					
					string variableName = name;
					LayoutVariable v = _variableData[name] = new LayoutVariable (x, y, frames, layer);
					
					for (int j = 0; j < frames; j++)
					{
						_sprites.Add (_blankSprite);
					}
					layer += frames;
					
					for (int j = 0; j < frameLength; j++)
					{
						List<RawSpriteTile> frame = new List<RawSpriteTile> ();
						Dictionary<string, int> framePositions = new Dictionary<string, int> ();
						
						int spritesCount = reader.ReadInt16 ();
				
						for (int k = 0; k < spritesCount; k++)
						{
							name = reader.ReadString ();
							x = reader.ReadSingle ();
							y = reader.ReadSingle ();
							
							sx = reader.ReadSingle ();
							sy = reader.ReadSingle ();
							rx = reader.ReadSingle ();
							ry = reader.ReadSingle ();
							
							RawSpriteTile sprite = map.GetRawSpriteTile (name);
							sprite.Quad.S *= scale;
							sprite.Quad.S *= new Vector2 (sx, sy);
							sprite.Quad.T *= scale;
							sprite.Quad.T += new Vector2 (x, y);
							sprite.Quad.R = new Vector2 (rx, ry);
							
							framePositions[name] = frame.Count;
							frame.Add (sprite);
						}
						
						v.framesCount++;
						
						v.frames.Add (frame);
						v.framePositions.Add (framePositions);
					}
				
					SetVariable (variableName, 0);
				}
				else if (type == OP_POS)
				{
					name = reader.ReadString ();
					
					x = reader.ReadSingle ();
					y = reader.ReadSingle ();
					
					sx = reader.ReadSingle ();
					sy = reader.ReadSingle ();
					rx = reader.ReadSingle ();
					ry = reader.ReadSingle ();
					
					RawSpriteTile sprite = map.GetRawSpriteTile (name);
					sprite.Quad.S *= scale;
					sprite.Quad.S *= new Vector2 (sx, sy);
					sprite.Quad.T *= scale;
					sprite.Quad.T += new Vector2 (x, y);
					sprite.Quad.R = new Vector2 (rx, ry);
					
					_positionLayers[name] = _sprites.Count;
					
					_sprites.Add (sprite);
					
					layer++;
				}
			}
		}
		
		/// <summary>
		/// Call after construction and before drawing; it fills the child list with every slot in
		/// _sprites order.
		/// </summary>
		public void Load ()
		{
			_spriteList.TextureInfo = TextureManager.GetMap(_layoutTextureName).textureInfo;
			
			int spriteCount = _sprites.Count;
			for (int i = 0; i < spriteCount; i++) {
				_spriteList.AddSprite (_sprites[i]);
			}
		}
		
		/// <summary>
		/// _sprites keeps its contents, so a later Load can restore the same state.
		/// </summary>
		public void Unload ()
		{
			_spriteList.RemoveAllSprites();
			_spriteList.TextureInfo = null;
		}
		
		public bool HasVariable (string name)
		{
			return _variableData.ContainsKey (name);
		}
		
		public int GetVariable (string name)
		{
			// Returns the 1-based frame, or 0 when the variable is blank.
			return _variableData[name].frame + 1;
		}
		
		public void SetVariableNextFrame (string name)
		{
			LayoutVariable variable = _variableData[name];
			
			variable.frame++;
			// Wraps past the last frame: with 3 frames, frame 2 becomes 0. A blank variable (-1)
			// steps to frame 0.
			if (variable.frame >= variable.framesCount)
			{
				variable.frame = 0;
			}
			
			List<RawSpriteTile> frame = null;
			if (variable.frame != -1) {
				frame = variable.frames[variable.frame];
			}

			int variableFrameIndex = 0;
			
			// Fills slots in order from the frame. Slots past the frame's sprite count become
			// blank, and sprites past the slot count are not shown.
			for (int i = variable.layerStart, l = variable.layerEnd; i < l; i++)
			{
				if (variable.frame != -1 && variableFrameIndex < frame.Count) {
					RawSpriteTile sprite = frame[variableFrameIndex];
					// RawSpriteTile is a struct, so this shifts a copy and the stored frame keeps
					// its unshifted translation for later calls.
					sprite.Quad.T += variable.position + variable.offset;
			
					if (_spriteList != null)
						_spriteList.Sprites [i] = sprite;
					
					_sprites[i] = sprite;
				} else {
					if (_spriteList != null)
						_spriteList.Sprites [i] = _blankSprite;
					
					_sprites[i] = _blankSprite;
				}
				
				variableFrameIndex++;
			}
		}
		
		public void SetVariable (string name, int frame)
		{
			// Converts the 1-based argument to an internal index: 0 becomes -1 (blank) and 3
			// selects frames[2]. The value must not exceed the stored frame count.
			frame--;
			
			LayoutVariable variable = _variableData[name];
			
			// Setting the current frame again is skipped, so slots edited by SetVariablePosition
			// stay as they are until the frame changes.
			if (variable.frame == frame) {
				return;
			}
			
			variable.frame = frame;

			List<RawSpriteTile> spriteFrame = null;
			if (frame != -1) {
				spriteFrame = variable.frames[frame];
			}
	
			int variableFrameIndex = 0;
			
			for (int i = variable.layerStart, l = variable.layerEnd; i < l; i++)
			{
				if (frame != -1 && variableFrameIndex < spriteFrame.Count) {
					RawSpriteTile sprite = spriteFrame[variableFrameIndex];
					sprite.Quad.T += variable.position + variable.offset;
			
					if (_spriteList != null)
						_spriteList.Sprites [i] = sprite;
					
					_sprites[i] = sprite;
				} else {
					if (_spriteList != null)
						_spriteList.Sprites [i] = _blankSprite;
					
					_sprites[i] = _blankSprite;
				}
				
				variableFrameIndex++;
			}
		}
		
		/// <summary>
		/// The offset is kept even while the variable is blank, and it is applied on the next frame
		/// change; slots past the frame's sprites are not touched.
		/// </summary>
		public void SetVariableOffset (string name, Vector2 offset)
		{
			LayoutVariable v = _variableData[name];
			
			v.offset = offset;

			if (v.frame != -1) {
				int variableFrameIndex = 0;
				
				List<RawSpriteTile> frame = v.frames[v.frame];
				for (int i = v.layerStart, l = v.layerEnd; i < l; i++)
				{
					if (variableFrameIndex < frame.Count) {
						RawSpriteTile sprite = frame[variableFrameIndex];
						sprite.Quad.T += v.position + v.offset;
				
						if (_spriteList != null)
							_spriteList.Sprites [i] = sprite;
						
						_sprites[i] = sprite;
					}
					
					variableFrameIndex++;
				}
			}
		}
		
		/// <summary>
		/// Changes only the tile column of the slot holding positionName in the current frame. The
		/// stored frame is not changed, so a frame change or an offset change restores the original
		/// tile.
		/// </summary>
		public void SetVariablePosition (string variableName, string positionName, string newPositionName)
		{
			Dictionary<string, int> positionCacheIDs = TextureManager.GetMap(_layoutTextureName).texturePositionCacheIDs;
			int positionCacheID = positionCacheIDs[newPositionName];
			
			LayoutVariable v = _variableData[variableName];
			
			if (v.frame != -1) {
				Dictionary<string, int> framePositions = v.framePositions[v.frame];
				
				int index = framePositions[positionName] + v.layerStart;
				
				RawSpriteTile sprite = _sprites[index];
				sprite.TileIndex2D.X = positionCacheID;
				
				if (_spriteList != null)
					_spriteList.Sprites [index] = sprite;
				
				_sprites[index] = sprite;
			}
		}
		
		/// <summary>
		/// Replaces the size outright, dropping the scale applied when the layout was read.
		/// </summary>
		public void SetPositionSize(string name, Vector2 size) {
			int index = _positionLayers[name];
			
			RawSpriteTile sprite = _sprites[index];
			sprite.Quad.S = size;
			
			if (_spriteList != null)
				_spriteList.Sprites [index] = sprite;
		
			_sprites[index] = sprite;
		}
		
		/// <summary>
		/// Uses the map's cache ID for newPositionName as the tile column; an unknown name throws
		/// at the dictionary lookup.
		/// </summary>
		public void SwapPosition(string positionName, string newPositionName) {
			int positionCacheID = TextureManager.GetMap(_layoutTextureName).texturePositionCacheIDs[newPositionName];
			
			int index = _positionLayers[positionName];
			
			RawSpriteTile sprite = _sprites[index];
			sprite.TileIndex2D.X = positionCacheID;
			
			if (_spriteList != null)
				_spriteList.Sprites [index] = sprite;
			
			_sprites[index] = sprite;
		}
		
		/// <summary>
		/// Unknown names are ignored and the call does nothing.
		/// </summary>
		public void SetVisible(string name, bool visible) {
			if (_positionLayers.ContainsKey (name)) {
				if (_spriteList != null)
					_spriteList.SetVisible (_positionLayers [name], visible);
			}

		}
		
		/// <summary>
		/// Writes num to the variables name+"1" to name+digits, with 1 the most significant; each
		/// digit value v is shown as frame v+1. With num 42, digits 4 and blankZeros, slots 1 and 2
		/// go blank, slot 3 shows 4 and slot 4 shows 2.
		/// </summary>
		public void SetNumber(string name, int digits, int num, bool blankZeros) {
			
			bool leadingZerosOver = false;
			
			for (int d = 1; d <= digits; d++)
			{
				int leadingDigits = num / (int)Math.Pow (10, digits - d);
				
				// The digit is leadingDigits mod 10, so wider numbers lose their top digits: 1234
				// in 3 digits shows 234.
				int digit = leadingDigits - 10 * (leadingDigits / 10);
				
				if (digit == 0)
				{
					if (leadingZerosOver == false)
					{
						if (blankZeros == true)
						{
							// When num is 0, the last digit still shows 0 instead of being
							// blanked.
							if (num != 0 || d != digits)
							{
								SetVariable (name + d, 0);
								continue;
							}
						}
					}
					
					SetVariable (name + d, 1);
					continue;

				}
				else
				{
					leadingZerosOver = true;
					SetVariable (name + d, digit + 1);
				}
			}
		}

	}
	
	/// <summary>
	/// Holds the slot range [layerStart, layerEnd) of one variable, its stored frames, and its
	/// current internal frame (-1 means blank).
	/// </summary>
	public class LayoutVariable
	{
		public int frame = 0;
		public int framesCount = 0;
		
		public int layerStart = 0;
		public int layerEnd = 0;
		public int layerCount = 0;
		
		public Vector2 position;
		public List<List<RawSpriteTile>> frames = new List<List<RawSpriteTile>> ();
		public List<Dictionary<string,int>> framePositions = new List<Dictionary<string, int>> ();
		
		public Vector2 offset = Vector2.Zero;
		
		public LayoutVariable (float x, float y, int layerCount, int layerStart)
		{
			this.position = new Vector2 (x, y);
			this.layerCount = layerCount;
			this.layerStart = layerStart;
			this.layerEnd = layerStart + layerCount;
		}
	}
}
