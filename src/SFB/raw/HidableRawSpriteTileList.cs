/*
 * Draws a batch of raw sprite tiles from one texture and lets single tiles be hidden without being
 * removed. A list of visibility flags runs parallel to Sprites, with counts of all tiles and of
 * visible tiles kept beside it. Draw walks every tile but submits only the visible ones. Tiles
 * must be added and cleared through AddSprite and RemoveAllSprites so the flags and counts stay in
 * step with Sprites.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

namespace SFB.raw
{
    public class HidableRawSpriteTileList : RawSpriteTileList
    {
        /// <summary>
        /// Passed to BeginSprites as the number of sprites the batch will hold.
        /// </summary>
        private int _visibleCount = 0;
        private int _spriteCount = 0;
        List<bool> _visible = new List<bool>();

        public HidableRawSpriteTileList()
            : base((TextureInfo)null)
        {
            
        }

        public HidableRawSpriteTileList(TextureInfo texture_info) : base(texture_info)
        {
        }

        public override void Draw()
        {
            Director.Instance.GL.SetBlendMode (this.BlendMode);
			Shader.SetColor(ref this.Color);
            Shader.SetUVTransform(ref Math.UV_TransformFlipV);
            Director.Instance.SpriteRenderer.BeginSprites(this.TextureInfo, this.Shader, _visibleCount);
            // Loops to _spriteCount rather than Sprites.Count, so tiles added straight to Sprites
            // are never drawn.
            for (int i = 0; i < _spriteCount; i++)
            {
                if (_visible[i])
                {
                    RawSpriteTile rawSpriteTile = this.Sprites[i];
                    Director.Instance.SpriteRenderer.FlipU = rawSpriteTile.FlipU;
                    Director.Instance.SpriteRenderer.FlipV = rawSpriteTile.FlipV;
                    TRS quad = rawSpriteTile.Quad;
                    Director.Instance.SpriteRenderer.AddSprite (ref quad, rawSpriteTile.TileIndex2D);
                }
            }
            Director.Instance.SpriteRenderer.EndSprites();
        }

        public void AddSprite(RawSpriteTile tile)
        {
            this.Sprites.Add(tile);
            _visible.Add(true);
            _visibleCount++;
            _spriteCount++;
        }

        public void RemoveAllSprites()
        {
            _visibleCount = 0;
            _spriteCount = 0;

            _visible.Clear();
            this.Sprites.Clear();
        }

        public void SetVisible(int tileID, bool visible)
        {
            // An index outside the list throws from the List indexer.
            bool oldVisible = _visible[tileID];
            _visible[tileID] = visible;

            // The count moves only on a real change, so hiding tile 1 of 3 twice leaves it at 2,
            // not 1.
            if (oldVisible != visible)
            {
                if (visible)
                {
                    _visibleCount++;
                }
                else
                {
                    _visibleCount--;
                }
            }
        }
        
    }
}
