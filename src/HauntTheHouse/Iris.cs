/*
 * Builds an iris-wipe node: a circle texture surrounded by four large black rectangles covering
 * everything outside it. SetRadius centres the circle and pushes each rectangle to its edge.
 * CircleOut shrinks the node from scale 100 to 0.6 and then turns fully black. CircleIn grows it
 * back after an optional delay and hides it. Both stop running actions first and call the caller's
 * callback last.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.memory;
using SFB.textures;
using SFB.tools;

namespace HauntTheHouse
{
	public class Iris : Node
	{
		TextureSprite _circle;
		ColourRect _top;
		ColourRect _bottom;
		ColourRect _left;
		ColourRect _right;
		
		public Iris()
		{
			_circle = new TextureSprite("loading","circle");

			byte[] black = new byte[]{0,0,0,255};
			_top = new ColourRect(black, 2048.0f,2048.0f);
			_bottom = new ColourRect(black, 2048.0f,2048.0f);
			_left = new ColourRect(black, 2048.0f,2048.0f);
			_right = new ColourRect(black, 2048.0f,2048.0f);
			
			this.AddChild(_circle);
			this.AddChild(_top);
			this.AddChild(_bottom);
			this.AddChild(_left);
			this.AddChild(_right);
		
			this.SetRadius(1.0f);
		}
		
		public void SetRadius(float rad)
		{
			// At zero the left rectangle spans -2000..48 and the right one spans -48..2000, so
			// they overlap and black out the whole view.
			if(rad == 0)
			{
				_left.Position = new Vector2(-2000,-2048*0.5f);
				_right.Position = new Vector2(-48,-2048*0.5f);
			} else {
				
				// With rad 5 the scale is 0.078125, and the offset of -rad centres a circle drawn
				// 2 * rad wide on the origin.
				_circle.Scale = new Vector2(rad / 64.0f,rad / 64.0f);
				
				_circle.Position = new Vector2(-rad , -rad);		

				// Each rectangle reaches 0.01 past the circle edge, so no seam shows. At rad 5 the
				// top rectangle starts at y 4.99.
				_top.Position = new Vector2(-2048 * 0.5f, (rad - 0.01f));
				_bottom.Position = new Vector2(-2048 * 0.5f, -2048 - (rad - 0.01f));
				_left.Position = new Vector2(-2048 - (rad - 0.01f), -2048 * 0.5f);
				_right.Position = new Vector2((rad - 0.01f), -2048 * 0.5f);
			}
		}	
		
		public void CircleOut(Action callback)
		{	
			SetRadius(5f);
			
			// With radius 5, scale 100 gives an effective radius of 500, and the tween down to 0.6
			// leaves 3 before Black fills the rest.
			this.Scale = new Vector2(100,100);			
			ScaleTo scale = new ScaleTo(new Vector2(0.6f,0.6f),0.4f);
			
			Sequence seq = new Sequence();
			
			seq.Add(scale);
			seq.Add(new CallFunc(Black));
			seq.Add(new CallFunc(callback));
			
			this.Show();			
			this.StopAllActions();
			this.RunAction(seq);
		}
		
		public void CircleIn(Action callback)
		{
			CircleIn(callback,0f);
		}
		
		public void CircleIn(Action callback, float delay)
		{
			SetRadius(5f);
			
			this.Scale = new Vector2(0.6f,0.6f);
			ScaleTo scale = new ScaleTo(new Vector2(100,100),0.4f);
			// The opening uses a linear tween, whereas CircleOut keeps ScaleTo's default easing.
			scale.Tween = new DTween(Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Linear);
			
			this.Show();
			
			Sequence seq = new Sequence();
			seq.Add(new DelayTime(delay));
			seq.Add(scale);
			seq.Add(new CallFunc(Hide));
			seq.Add(new CallFunc(callback));
			
			
			this.StopAllActions();
			this.RunAction(seq);
		}
		
		public void Black()
		{
			SetRadius(0.0f);
		}
		
		public void Show()
		{
			this.Visible = true;
		}
		
		public void Hide()
		{
			this.Visible = false;
		}
	}
}
