/*
 * Turns frame times into a fixed-rate tick. Update adds dt, and once the total reaches the
 * threshold (1/60 s, or 1/FrameRate) it sets shouldUpdate and keeps the leftover time.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace SFB.tools
{
	public class AnimationAccumulator
	{
		public static int FrameRate {
			set {
				_threshold = 1.0f/value;
			}
		}
		
		static float _acc = 0.0f;
		static float _threshold = 1.0f/60.0f;
		
		public static bool shouldUpdate = false;
		
		public static void Reset() {
			_acc = 0.0f;
		}
		
		public static void Update(float dt) {
			
			_acc += dt;
					
			if (_acc >= _threshold) {
				_acc -= _threshold;
				shouldUpdate = true;
				return;
			}
			
			shouldUpdate = false;	
		}
	}
}
