/*
 * Keeps an unsigned running byte total of reported resource loads and unloads. Both TraceMemory
 * overloads have empty bodies, so trace calls elsewhere do nothing.
 */
using System;
using Sce.PlayStation.Core;

namespace SFB.memory
{
	public class MemoryManager
	{
		private static uint _resourceBytes;
		
		public static void ReportResourceLoad(int size)
		{
			
			_resourceBytes += (uint)size;
		}
		
		public static void ReportResourceUnload(int size)
		{
			_resourceBytes -= (uint)size;
		}
		
		public static void TraceMemory()
		{
		}
		
		public static void TraceMemory(string tag)
		{
		}
		
		/// <summary>
		/// Cuts the decimal text to dp digits without rounding, so 3.14159 with dp 2 gives "3.14".
		/// Values within 10^-dp of zero give "0".
		/// </summary>
		private static string ToDP(float num, int dp)
		{
			float error = FMath.Pow(10.0f,-dp);
			
			if(num < error && num > -error)
			{
				return("0");
			}
			
			string[] split = num.ToString().Split(new char[]{'.'});
			
			if(split.Length == 1)
			{
				return split[0];
			}
			
			split[1] = split[1].Substring(0, dp);

			return string.Join(".", split);	
		}
	}
}
