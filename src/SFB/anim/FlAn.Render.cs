/*
 * Renders one FlAn frame onto a pool of TextureSprites. RenderFrameInternal clears the tracked
 * clip positions, renders the playhead's sequence, then hides the sprites left over.
 * RenderSequence walks a frame's layers and composes each layer's matrix with its parent's. NORM
 * layers fill the next sprite, ANIM layers recurse into a nested sequence at its own playhead, and
 * VARI layers recurse into the sequence named by a player variable. The count of sprites filled so
 * far, used, is passed through the recursion and returned.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.textures;

namespace SFB.anim
{
	// FlAn's rendering: a frame's six values are an affine transform, a b c d in thousandths and tx ty in pixels
	public partial class FlAn
	{
		public FlAn(string animFilename): this(animFilename, true, 0) {
		}
		
		protected int RenderFrameInternal(FlAnPlayhead playhead, FlAnPlayer player, List<TextureSprite> sprites, bool useTransform, Matrix3 transform) {
			if (_trackedClips != null) {
				// Loops over a copy of the keys so the dictionary can be written inside the loop;
				// clips not reached this frame stay at Vector2.Zero.
				foreach (string name in new List<string>(_trackedClips.Keys)) {
					_trackedClips[name] = Vector2.Zero;
				}
			}
			
			int used = 0;
			FlAnSequence sequence;
			// The first sprite's map serves as the atlas for every layer, so all sprites in the
			// list are expected to share one map.
			if (playhead.sequence != null && sprites.Count > 0 && _allSequenceLookup.TryGetValue(playhead.sequence, out sequence)) {
				used = RenderSequence(sequence, playhead.frame, player, sprites, sprites[0].Map, used, useTransform ? transform : Matrix3.Identity);
			}
			
			// For example, with 10 sprites and 6 used, sprites 6 to 9 are hidden.
			for (int n = used; n < sprites.Count; n++) {
				sprites[n].Visible = false;
			}
			
			return used;
		}
		
		protected int RenderSequence(FlAnSequence sequence, int frameIndex, FlAnPlayer player, List<TextureSprite> sprites, TextureMap map, int used, Matrix3 parent) {
			if (frameIndex < 0 || frameIndex >= sequence.framesCount) {
				return used;
			}
			
			for (int layer = 0; layer < sequence.layersCount; layer++) {
				FlAnFrame frame = sequence.layers[layer, frameIndex];
				
				// The frame matrix is applied before the parent's, so a child is placed in its
				// parent's space; a=1000, d=1000, tx=5 is a plain shift of 5 pixels.
				_renderMatrix = parent * new Matrix3(new Vector3(frame.a / 1000f, frame.b / 1000f, 0), new Vector3(frame.c / 1000f, frame.d / 1000f, 0), new Vector3(frame.tx, frame.ty, 1));
				Matrix3 matrix = _renderMatrix;
				Vector2 origin = matrix.TransformPoint(Vector2.Zero);
				FlAnSequence inner;
				
				switch (frame.type) {
					case FlAnFrame.NORM:
						if (frame.id >= map.positionNames.Count) {
							break;
						}
						
						string positionName = map.positionNames[frame.id];
						Track(positionName, origin);
						
						// When the pool runs out the position is still tracked, but nothing is
						// drawn.
						if (used < sprites.Count) {
							if (_hasTextureScale) {
								matrix = matrix * _textureScaleMatrix;
							}
							
							// R is the transformed X axis and S holds the lengths of both axes, so
							// R/S.X is a unit rotation and any shear is dropped: a=2000, d=500
							// gives R (2,0), S (2,0.5).
							_renderR = matrix.TransformVector(Vector2.UnitX);
							_renderS = new Vector2(_renderR.Length(), matrix.TransformVector(Vector2.UnitY).Length());
							_renderT = matrix.TransformPoint(Vector2.Zero);
							
							TextureSprite sprite = sprites[used];
							sprite.SetTexturePosition(positionName);
							sprite.Quad.T = _renderT;
							sprite.Quad.R = _renderR / _renderS.X;
							// This multiplies rather than sets, which relies on SetTexturePosition
							// having just reset Quad.S to the position's size.
							sprite.Quad.S *= _renderS;
							sprite.Visible = true;
							used++;
						}
						break;
					case FlAnFrame.ANIM:
						FlAnPlayhead innerPlayhead = player.innerPlayheads[_innerSequenceNames[frame.id]];
						if (innerPlayhead.sequence != null && _allSequenceLookup.TryGetValue(innerPlayhead.sequence, out inner)) {
							used = RenderSequence(inner, innerPlayhead.frame, player, sprites, map, used, matrix);
						}
						break;
					case FlAnFrame.VARI:
						string variable = _variables[frame.id];
						int value;
						// The value is one-based: 0 draws nothing, n draws frame n-1, and values
						// above framesCount draw nothing.
						if (player.variables.TryGetValue(variable, out value) && _allSequenceLookup.TryGetValue(variable, out inner) && value > 0 && value <= inner.framesCount) {
							Track(variable, origin);
							used = RenderSequence(inner, value - 1, player, sprites, map, used, matrix);
						}
						break;
				}
			}
			
			return used;
		}
		
		protected void Track(string name, Vector2 position) {
			// Only names already registered in _trackedClips are recorded; when a name is reached
			// twice in one frame, the later position wins.
			if (_trackedClips != null && _trackedClips.ContainsKey(name)) {
				_trackedClips[name] = position;
			}
		}
	}
}
