/*
 * Holds one static FilePackage in fileSource for shared package reads.
 */
using Sce.PlayStation.Core;

namespace SFB.files
{
	public class FileManager
	{
		public static FilePackage fileSource;
		
		
		public FileManager() {
		}
		
		
	}
}
