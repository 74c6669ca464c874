/*
 * Coin flips and RandomFloats draw from one shared Random, so all of their values come from a
 * single sequence.
 */
using System;

using Sce.PlayStation.Core;

namespace SFB.tools
{
	public static class MathsTools
	{
		public static Random rnd = new Random();
		public static RandomFloats rndf = new RandomFloats(rnd);
		
		public static bool FlipCoin()
		{
			return FlipCoin(0.5f);
		}
		
		public static bool FlipCoin(float chance)
		{
			// NextDouble gives values in [0, 1), so a chance of 0 never succeeds and a chance of 1
			// always does.
			return rnd.NextDouble() < chance;
		}
	}
	
	public class RandomFloats
	{
		private Random _rnd;
		
		public RandomFloats(Random rnd)
		{
			_rnd = rnd;
		}
		
		public float NextFloat0_1()
		{
			return (float)_rnd.NextDouble();
		}
		
		public float NextFloatMinus1_1()
		{
			return NextFloat0_1() * 2f - 1f;
		}
		
		public Vector2 NextVector2Minus1_1()
		{
			return new Vector2(NextFloatMinus1_1(), NextFloatMinus1_1());
		}
		
		public Vector2 NextVector2(float min, float max)
		{
			// Each axis is drawn separately within [min, max).
			return new Vector2(min + NextFloat0_1() * (max - min), min + NextFloat0_1() * (max - min));
		}
	}
}
