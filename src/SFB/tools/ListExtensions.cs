/*
 * Picks a random list element using the shared MathsTools.rnd; an empty list throws.
 */
using System;

using System.Collections.Generic;

namespace SFB.tools
{
	public static class ListExtensions
	{
		public static T PickRandom<T>(this List<T> list)
		{
			int randIndex = MathsTools.rnd.Next(0, list.Count);
			return list[randIndex];
		}
		
		
	}
	
}
