// Stands in for Anti-Cheat Toolkit's key source: hands out the random keys the obscured types hide their values under.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal static class ObscuredKey
	{
		public static int Next()
		{
			// Never 0, so a new key always changes the stored bits.
			return Random.Shared.Next(1, int.MaxValue);
		}
	}
}
