/*
 * Value pair of an int position and an int length, copied as a struct.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace SFB.files
{
	public struct FileData
	{
		public int pos;
		public int len;
		
		public FileData(int pos, int len)
		{
			this.pos = pos;
			this.len = len;
		}
	}
}
