/*
 * Loads a binary animation file and serves its frame data to players. The constructor reads, in a
 * fixed order: texture scale, scale, variable names, top-level sequence names, named inner
 * sequences with their sequence lists, and per-sequence frame totals. It then runs an opcode
 * stream that fills, for each sequence, a layer-by-frame grid of FlAnFrame entries. CreatePlayer
 * gives each user its own playback state, all sharing this file's frame-total table. The
 * RenderFrame overloads pass the main playhead to RenderFrameInternal with an identity,
 * translation or caller-supplied matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Sce.PlayStation.Core;
using SFB.textures;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.tools;
using SFB.layout;
using SFB.files;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace SFB.anim
{
	public partial class FlAn
	{
		/// <summary>
		/// These are the opcodes of the frame stream; any other byte value matches no case and is
		/// passed over as a one-byte op.
		/// </summary>
		const byte OP_SEQUENCE_HEADER = 2;
		const byte OP_CREATE_LAYER = 3;
		const byte OP_CREATE_FRAME = 4;
		const byte OP_COPY_FRAME = 5;

		protected Dictionary<string, FlAnSequence> _allSequenceLookup;
		protected Dictionary<string, int> _framesTotalLookup;

		protected string[] _variables;
		protected string[] _sequences;
		protected string[] _innerSequenceNames;
		protected Dictionary<string, string[]> _innerSequences;

		protected bool _hasTextureScale;
		protected float _textureScale;
		protected Matrix3 _textureScaleMatrix;
		public float TextureScale {
			get { return _textureScale; }
			// Records whether the scale differs from exactly 1 and precomputes the uniform scale
			// matrix.
			set { _textureScale = value; _hasTextureScale = !(_textureScale == 1); _textureScaleMatrix = Matrix3.Scale(new Vector2(_textureScale, _textureScale)); }
		}

		/// <summary>
		/// Stays null until the first TrackClip call.
		/// </summary>
		protected Dictionary<string, Vector2> _trackedClips;
		
		
		protected Matrix3 _renderMatrix = Matrix3.Identity;
		protected Vector2 _renderR = Vector2.Zero;
		protected Vector2 _renderS = Vector2.Zero;
		protected Vector2 _renderT = Vector2.Zero;
		
		public float scale = 1f;
		
		public FlAn(string animFilename, bool fromFlAn): this(animFilename, fromFlAn, 0) {
		}

		public FlAn(string animFilename, bool fromFlAn, short idOffset) {
			_innerSequences = new Dictionary<string, string[]>();
			_framesTotalLookup = new Dictionary<string, int>();
			_allSequenceLookup = new Dictionary<string, FlAnSequence>();

			// BinaryReader reads little-endian numbers and length-prefixed UTF-8 strings, so every
			// read below must match the file's field order exactly.
			using (BinaryReader reader = new BinaryReader(FileManager.fileSource.GetMemoryStream(animFilename), System.Text.Encoding.UTF8)) {
				// Assigned through the property so the scale flag and matrix are computed as well.
				this.TextureScale = reader.ReadSingle();
				scale = reader.ReadSingle();
				
				short variablesCount = reader.ReadInt16();
				_variables = new string[variablesCount];
				for (uint variableIndex=0; variableIndex<variablesCount; variableIndex++) {
					_variables[variableIndex] = reader.ReadString();
				}
				
				short sequencesCount = reader.ReadInt16();
				_sequences = new string[sequencesCount];
				for (uint sequenceIndex=0; sequenceIndex<sequencesCount; sequenceIndex++) {
					_sequences[sequenceIndex] = reader.ReadString();
				}
				
				short innerSequencesCount = reader.ReadInt16();
				_innerSequenceNames = new string[innerSequencesCount];
				for (uint innerSequenceIndex=0; innerSequenceIndex<innerSequencesCount; innerSequenceIndex++) {
					string innerSequenceName = reader.ReadString();
					_innerSequenceNames[innerSequenceIndex] = innerSequenceName;
					
					short innerSequenceLength = reader.ReadInt16();
					string[] innerSequence = new string[innerSequenceLength];
					for (uint sequenceIndex=0; sequenceIndex<innerSequenceLength; sequenceIndex++) {
						innerSequence[sequenceIndex] = reader.ReadString();
					}
					// The dictionary is keyed by inner name, so a repeated name overwrites the
					// earlier list.
					_innerSequences[innerSequenceName] = innerSequence;
				}
				
				short sequenceFramesCount = reader.ReadInt16();
				for (uint sequenceIndex=0; sequenceIndex<sequenceFramesCount; sequenceIndex++) {
					string sequenceName = reader.ReadString();
					short frames = reader.ReadInt16();
					
					// Keyed by the full sequence name; inner playheads look up keys of the form
					// innerName_sequence.
					_framesTotalLookup[sequenceName] = frames;
				}
				
				byte op;
				FlAnSequence sequence = null;
				FlAnFrame[,] layers = null;
				// Starts as an all-zero frame, so a COPY_FRAME before any CREATE_FRAME stores that
				// frame.
				FlAnFrame frame = new FlAnFrame(0, 0, 0, 0, 0, 0, 0);
				short createLayerIndex = 0;
				short createFrameIndex = 0;
				// Ops run to the end of the stream; a SEQUENCE_HEADER must come before any layer
				// or frame op, since layers is null until then.
				while (reader.BaseStream.Position < reader.BaseStream.Length) {
					op = reader.ReadByte();
					switch (op) {
						case OP_SEQUENCE_HEADER:
							string _sequenceName = reader.ReadString();
							short _layersCount = reader.ReadInt16();
							short _framesCount = reader.ReadInt16();
							// Allocates the [layers, frames] grid that the following frame ops
							// fill.
							sequence = _allSequenceLookup[_sequenceName] = new FlAnSequence();
							sequence.layersCount = _layersCount;
							sequence.framesCount = _framesCount;
							layers = sequence.layers = new FlAnFrame[_layersCount, _framesCount];
							break;
						case OP_CREATE_LAYER:
							// Selecting a layer does not reset the frame index: CREATE_FRAME
							// carries its own index, and COPY_FRAME continues from the slot after
							// the last one written.
							createLayerIndex = reader.ReadInt16();
							break;
						case OP_CREATE_FRAME:
							createFrameIndex = reader.ReadInt16();
							
							short _textureIndex = reader.ReadInt16();
							// Texture indices below 9000 are shifted by idOffset and those from
							// 9000 up are kept; with an offset of 100, 12 becomes 112 and 9001
							// stays 9001.
							if (_textureIndex < 9000) {
								_textureIndex += idOffset;
							}
							
							short _a = reader.ReadInt16();
							short _b = reader.ReadInt16();
							
							short _c = reader.ReadInt16();
							short _d = reader.ReadInt16();
							
							short _tx = reader.ReadInt16();
							short _ty = reader.ReadInt16();
							
							frame = new FlAnFrame(_textureIndex, _a, _b, _c, _d, _tx, _ty);
							
							layers[createLayerIndex, createFrameIndex] = frame;
							
							createFrameIndex++;
							break;
						case OP_COPY_FRAME:
							// Repeats the last created frame into the next slot; CREATE_FRAME at 3
							// followed by two COPY_FRAMEs fills slots 4 and 5 with the same frame.
							layers[createLayerIndex, createFrameIndex] = frame;
							createFrameIndex++;
							break;
					}
				}
			}
		}
		
		public bool HasSequence(string sequence) {
			return _allSequenceLookup.ContainsKey(sequence);
		}

		public bool HasVariable(string variable) {
			// A linear search over the variable names.
			return _variables.Contains(variable);
		}
		
		public int GetFramesCount(string sequence) {
			// An unknown name throws KeyNotFoundException, which is why FlAnSprite checks
			// HasSequence first.
			return _allSequenceLookup[sequence].framesCount;
		}
		
		public int GetLayersCount(string sequence) {
			return _allSequenceLookup[sequence].layersCount;
		}
		
		public void TrackClip(string name) {
			if (_trackedClips == null) {
				_trackedClips = new Dictionary<string, Vector2>();
			}
			_trackedClips[name] = Vector2.Zero;
		}
		
		public Vector2 GetTrackedClip(string name) {
			if (_trackedClips != null && _trackedClips.ContainsKey(name)) {
				return _trackedClips[name];
			} else {
				return Vector2.Zero;
			}
		}
		
		public FlAnPlayer CreatePlayer() {
			FlAnPlayer player = new FlAnPlayer();
			// The main playhead starts on the first top-level sequence at frame 0; the file needs
			// at least one sequence.
			player.mainPlayhead = new FlAnPlayhead(_sequences[0], _framesTotalLookup);
			player.variables = new Dictionary<string, int>();
			for (int n = 0; n < _variables.Length; n++) {
				// Every variable starts at 1.
				player.variables[_variables[n]] = 1;
			}
			
			player.innerPlayheads = new Dictionary<string, FlAnPlayhead>();
			player.innerPlayheadsList = new List<FlAnPlayhead>();

			if (_innerSequences != null) {
				foreach (KeyValuePair<string, string[]> i in _innerSequences) {
					string key = i.Key;
					string[] value = i.Value;
					// Each inner playhead starts on its first listed sequence, stored as
					// name_sequence.
					player.innerPlayheads[key] = new FlAnPlayhead(key, value[0], _framesTotalLookup);
					player.innerPlayheadsList.Add(player.innerPlayheads[key]);
				}
			}
			
			return player;
		}
		
		public int RenderFrame(FlAnPlayer player, List<TextureSprite> layerSprites) {			
			return RenderFrameInternal(player.mainPlayhead, player, layerSprites, false, Matrix3.Identity);
		}
		
		public int RenderFrame(FlAnPlayer player, List<TextureSprite> layerSprites, Vector2 offset) {
			return RenderFrameInternal(player.mainPlayhead, player, layerSprites, true, Matrix3.Translation(offset));
		}
		
		public int RenderFrame(FlAnPlayer player, List<TextureSprite> layerSprites, Matrix3 transform) {			
			return RenderFrameInternal(player.mainPlayhead, player, layerSprites, true, transform);
		}
		
		public void Dispose() {
			// Drops every sequence's grid; the animation cannot be rendered afterwards.
			foreach (KeyValuePair<string, FlAnSequence> i in _allSequenceLookup) {
				i.Value.Dispose();
			}
		}
	}
	
	public class FlAnSequence {
		public FlAnFrame[,] layers;
		public int layersCount;
		public int framesCount;
		
		public void Dispose() {
			layers = null;
		}
	}
}
