using System.Collections.Generic;

namespace TorvaTec
{
	/// <summary>
	/// A gear item from Data/Gears.json: a deck of cards. Gear holds each card of CardCounts
	/// repeated by its count and is built by the GachaManager.
	/// </summary>
	public class GearData
	{
		public int						Id;
		public string					Name;
		public string					Description;
		public string					IconName;
		public int						Rarity;
		public int						Category;
		public Dictionary<string, int>	CardCounts;
		public List<CardData>			Gear;
	}
}
