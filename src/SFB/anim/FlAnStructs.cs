using Sce.PlayStation.Core;

namespace SFB.anim
{
    // small instance of the frame struct, optimised for mem usage, but not rendering.
    public class FlAnFrameSmall
    {
        public const int NORMAL = 1;
        public const int ANIMATION = 2;
        public const int VARIABLE = 3;

        public string n;
        public float a;
        public float b;
        public float c;
        public float d;
        public float tx;
        public float ty;

        public FlAnFrameSmall(string n, float x1, float x2, float y1, float y2, float z1, float z2)
        {
            this.n = n;
            a = x1;
            b = x2;
            c = y1;
            d = y2;
            tx = z1;
            ty = z2;
        }
    }

    // small class to contain frame data, optimised for speed, but uses larger mem and doesn't store n used image.
    public sealed class FlAnFrameOld
    {
        public const int NORMAL = 1;
        public const int ANIMATION = 2;
        public const int VARIABLE = 3;

        public string n;
        public float a;
        public float b;
        public float c;
        public float d;
        public float tx;
        public float ty;
        public int type;

        public FlAnFrameOld(string n, float x1, float x2, float y1, float y2, float z1, float z2)
        {
            a = x1;
            b = x2;
            c = y1;
            d = y2;
            tx = z1;
            ty = z2;
        }
    }

	// small instance of the frame struct, optimised for mem usage and rendering
	public struct FlAnFrame
	{		
		public const byte NORM	= 1;	// normal
		public const byte ANIM	= 2;	// animation
		public const byte VARI	= 3;	// variable
		
		public short id;
		
		public short a;
		public short b;
		public short c;
		public short d;
		public short tx;
		public short ty;
		
		public byte type;
		
		public FlAnFrame(short id, short x1, short x2, short y1, short y2, short z1, short z2)
		{
			this.id = id;
			
			a = x1;
			b = x2;
			c = y1;
			d = y2;
			tx = z1;
			ty = z2;
			
			// The raw id encodes the frame type. Ids below 5000 are kept as they are. Ids from
			// 5000 up to 14999 count as animation and lose 10000, so 10500 becomes 500. Anything
			// higher counts as variable and loses 20000, so 20300 becomes 300.
			if (id < 5000) {
				type = NORM;	// range for normal frames
			} else if (id < 15000) {
				type	= ANIM;	// range for animation frames
				this.id -= 10000;			
			} else {
				type	= VARI;	// range for variable frames
				this.id -= 20000;
			}
		}
	}
}
