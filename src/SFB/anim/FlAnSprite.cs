/*
 * A sprite list that plays a FlAn animation. It draws from one texture map, owns a FlAnPlayer
 * created by SetAnimation, and keeps a pool of child TextureSprites, one per layer, grown by
 * SetSequence. NextFrame advances the player and redraws. SetAnimation must come before
 * SetSequence, SetVariable or NextFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.files;
using SFB.tools;
using SFB.textures;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace SFB.anim
{
	public class FlAnSprite: TextureSpriteList
	{
		List<TextureSprite> _layerSprites = new List<TextureSprite>();
		private FlAn _animation;
		public FlAn Animation { get { return _animation; } }
		
		private FlAnPlayer _player;
		public FlAnPlayer Player { get { return _player; } }
		private TextureMap _textureMap;
		
		public bool loop = true;

		public FlAnSprite(string textureMapName): base(TextureManager.GetMap(textureMapName).textureInfo) {
			_textureMap = TextureManager.GetMap(textureMapName);
		}
		
		public void SetAnimation(FlAn anim) {
			_animation = anim;
			_player = _animation.CreatePlayer();
		}
		
		public bool HasSequence(string sequence) {
			return _animation.HasSequence(sequence);
		}
		
		public void SetSequence(string sequence) {
			if (_animation.HasSequence(sequence)) {
				_player.SetSequence(sequence);

				// The pool only grows: after an 8-layer sequence, a 5-layer one still keeps 8
				// sprites.
				while (_animation.GetLayersCount(sequence) > _layerSprites.Count) {
					TextureSprite sprite = new TextureSprite(_textureMap.name);
					this.AddChild(sprite);
					_layerSprites.Add(sprite);
				}
			}
		}

		public void SetVariable(string variable, int frame) {
			// Variable names the animation lacks are ignored.
			if (_animation.HasVariable(variable)) {
				_player.SetVariable(variable, frame);
			}
		}
		
		public void RenderFrame() {
			if (_animation != null) {
				_animation.RenderFrame(_player, _layerSprites);
			}
		}
		
		public void NextFrame() {
			// With loop off, advancing and redrawing stop once the main playhead is on its last
			// frame.
			if (loop || !_player.IsOnLastFrame) {
				_player.NextFrameAll();
				RenderFrame();
			}
		}
	}
}
