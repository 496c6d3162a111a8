using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TorvaTec;
using UnityEngine;

/// <summary>
/// Holds the cards and gear from Data/Cards.json and Data/Gears.json and draws gear. A draw picks
/// a rarity by weight, then a gear of that rarity among the unlocked categories.
/// </summary>
public class GachaManager : MonoBehaviour
{
	/// <summary>
	/// Draw tables above the normal one: rewarded ad, store package and elite planet.
	/// </summary>
	public const int					DRAW_ADVERTISEMENT				= 6;
	public const int					DRAW_PAID						= 7;
	public const int					DRAW_ELITE						= 8;

	// prices and rewards (mutable fields, so RandomizeCryptoKey acts on the stored value)
	public static ObscuredInt			NeededPointsForPaidMode			= 1125;
	public static ObscuredInt			UpgradeGearPricePaid			= 150;
	public static ObscuredInt			PointsForWatchingAd				= 25;
	public static ObscuredInt			PointsForLieutenantsPackage		= 375;
	public static ObscuredInt			PointsForCommanderPackage		= 1125;
	public static ObscuredInt			AdvertisementGearGachas			= 1;
	public static ObscuredInt			LieutenantsGearGachas			= 5;
	public static ObscuredInt			CommandersGearGachas			= 12;
	public static ObscuredInt			BasicGearGachas					= 1;
	public static ObscuredInt			BasicGearPrice					= 100;
	public static ObscuredInt			SoftcurrencyGachaValue			= 1;
	public static ObscuredInt			LieutenantsRarity				= 2;
	public static ObscuredInt			CommandersRarity				= 3;
	public static ObscuredInt			LieutenantsGearMinRares			= 1;
	public static ObscuredInt			CommandersGearMinEpics			= 1;

	/// <summary>
	/// Weight of rarity 0..4 for the normal draw and for each special table.
	/// </summary>
	private static readonly float[]		WEIGHTS_NORMAL					= { 55f, 28f, 12f, 4f, 1f };
	private static readonly float[]		WEIGHTS_ADVERTISEMENT			= { 40f, 35f, 18f, 6f, 1f };
	private static readonly float[]		WEIGHTS_PAID					= { 15f, 40f, 28f, 13f, 4f };
	private static readonly float[]		WEIGHTS_ELITE					= { 0f, 25f, 40f, 25f, 10f };

	private class CardFile
	{
		public List<CardData>				Cards;
	}

	private class GearFile
	{
		public List<GearCategoryData>		Categories;
		public List<GearData>				Gears;
		public Dictionary<string, int>		TutorialGears;
	}

	private Dictionary<string, int>			m_tutorialGears;

	public static GachaManager					Instance		{ get; private set; }
	public Dictionary<string, CardData>			CardPool		{ get; private set; }
	public Dictionary<int, GearData>			GearPool		{ get; private set; }
	public Dictionary<int, GearCategoryData>	GearCategories	{ get; private set; }

	private void Awake()
	{
		Instance			= this;

		CardPool			= new Dictionary<string, CardData>();
		var cards			= JsonUtility.FromJson<CardFile>(Resources.Load<TextAsset>("Data/Cards").text);
		foreach (var card in cards.Cards)
			CardPool[card.Name] = card;

		GearPool			= new Dictionary<int, GearData>();
		GearCategories		= new Dictionary<int, GearCategoryData>();
		var gears			= JsonUtility.FromJson<GearFile>(Resources.Load<TextAsset>("Data/Gears").text);

		foreach (var category in gears.Categories)
			GearCategories[category.Id] = category;

		foreach (var gear in gears.Gears)
		{
			gear.Gear		= new List<CardData>();
			foreach (var count in gear.CardCounts)
			{
				CardData card;
				if (!CardPool.TryGetValue(count.Key, out card))
				{
					Debug.LogError("gear " + gear.Id + ": unknown card " + count.Key);
					continue;
				}

				for (int i = 0; i < count.Value; i++)
					gear.Gear.Add(card);
			}
			GearPool[gear.Id] = gear;
		}

		m_tutorialGears		= gears.TutorialGears ?? new Dictionary<string, int>();
	}

	/// <summary>
	/// The first gear (in data order) of this category and rarity, or null.
	/// </summary>
	public GearData FindGear(int _category, int _rarity)
	{
		foreach (var gear in GearPool.Values)
		{
			if (gear.Category == _category && gear.Rarity == _rarity)
				return gear;
		}

		return null;
	}

	/// <summary>
	/// Draws a gear. _rarity selects the table (DRAW_ADVERTISEMENT, DRAW_PAID, DRAW_ELITE, anything
	/// else the normal one); each step of _value makes the rarer gear more likely.
	/// </summary>
	public GearData DrawGacha(int _rarity, int _value)
	{
		float[] weights;
		switch (_rarity)
		{
			case DRAW_ADVERTISEMENT:	weights = WEIGHTS_ADVERTISEMENT;	break;
			case DRAW_PAID:				weights = WEIGHTS_PAID;				break;
			case DRAW_ELITE:			weights = WEIGHTS_ELITE;			break;
			default:					weights = WEIGHTS_NORMAL;			break;
		}

		List<GearData> drawable		= GetDrawableGears();

		// rarities that have gear, weighted
		var rarityWeights			= new Dictionary<int, float>();
		foreach (var gear in drawable)
		{
			int r					= System.Math.Max(0, System.Math.Min(gear.Rarity, weights.Length - 1));
			rarityWeights[gear.Rarity] = weights[r] * (1f + _value * r * 0.5f);
		}

		float total					= 0f;
		foreach (var weight in rarityWeights.Values)
			total += weight;

		int rarity					= drawable[0].Rarity;
		float pick					= Random.Range(0f, total);
		foreach (var weight in rarityWeights)
		{
			rarity					= weight.Key;
			if (pick < weight.Value)
				break;
			pick -= weight.Value;
		}

		return PickGear(drawable.FindAll(g => g.Rarity == rarity));
	}

	/// <summary>
	/// Draws a gear of at least this rarity, or the rarest there is.
	/// </summary>
	public GearData DrawGachaWithGuaranteedRarity(int _rarity)
	{
		List<GearData> drawable		= GetDrawableGears();
		List<GearData> candidates	= drawable.FindAll(g => g.Rarity >= _rarity);

		if (candidates.Count == 0)
		{
			int maxRarity			= 0;
			foreach (var gear in drawable)
				maxRarity = System.Math.Max(maxRarity, gear.Rarity);
			candidates				= drawable.FindAll(g => g.Rarity == maxRarity);
		}

		return PickGear(candidates);
	}

	/// <summary>
	/// The gear fixed for a tutorial key ("Ai" + difficulty + level name), or null.
	/// </summary>
	public GearData GetTutorialGear(string _key)
	{
		int id;
		if (!m_tutorialGears.TryGetValue(_key, out id))
			return null;

		GearData gear;
		return GearPool.TryGetValue(id, out gear) ? gear : null;
	}

	public CardData GetCardFromPool(string _name)
	{
		CardData card;
		if (!CardPool.TryGetValue(_name, out card))
		{
			Debug.LogError("card not found in pool: " + _name);
			return null;
		}

		return card;
	}

	public void RandomizeCryptoKeys()
	{
		NeededPointsForPaidMode.RandomizeCryptoKey();
		UpgradeGearPricePaid.RandomizeCryptoKey();
		PointsForWatchingAd.RandomizeCryptoKey();
		PointsForLieutenantsPackage.RandomizeCryptoKey();
		PointsForCommanderPackage.RandomizeCryptoKey();
		AdvertisementGearGachas.RandomizeCryptoKey();
		LieutenantsGearGachas.RandomizeCryptoKey();
		CommandersGearGachas.RandomizeCryptoKey();
		BasicGearGachas.RandomizeCryptoKey();
		BasicGearPrice.RandomizeCryptoKey();
		SoftcurrencyGachaValue.RandomizeCryptoKey();
		LieutenantsRarity.RandomizeCryptoKey();
		CommandersRarity.RandomizeCryptoKey();
		LieutenantsGearMinRares.RandomizeCryptoKey();
		CommandersGearMinEpics.RandomizeCryptoKey();
	}

	/// <summary>
	/// Gear of the categories whose Stars the player has earned; all gear when no save is loaded.
	/// </summary>
	private List<GearData> GetDrawableGears()
	{
		int stars					= int.MaxValue;
		if (Game.Instance != null && Game.Instance.Player != null && Game.Instance.Player.PersistentData != null)
			stars					= Game.Instance.Player.PersistentData.NumStarsEarned;

		var result					= new List<GearData>();
		foreach (var gear in GearPool.Values)
		{
			GearCategoryData category;
			if (!GearCategories.TryGetValue(gear.Category, out category) || category.Stars <= stars)
				result.Add(gear);
		}

		return result.Count > 0 ? result : new List<GearData>(GearPool.Values);
	}

	private static GearData PickGear(List<GearData> _gears)
	{
		int index					= System.Math.Min((int)Random.Range(0f, _gears.Count), _gears.Count - 1);
		return _gears[index];
	}
}
