using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// One gear card, loaded from Data/Cards.json. Value is a factor on the stat (1.5 = +50 %,
	/// 0.5 = debuff); Duration is in seconds, 0 lasts for the rest of the level.
	/// </summary>
	public class CardData
	{
		public enum TypeEnum
		{
			BOOSTER,
			UPGRADE
		}

		public enum TargetEnum
		{
			PLAYER_NODE,
			ENEMY_NODE,
			NEUTRAL_NODE,
			BARRIER,
			ALL_NODES
		}

		public enum EffectEnum
		{
			PROD_SPEED,
			ATTACK,
			DEFENSE,
			LINE_SPEED,
			SEND_SPEED,
			SPACE,
			BARRIER_DESTRUCTION
		}

		public string		Name;
		public string		Description;
		public string		IconName;
		public TypeEnum		Type;
		public TargetEnum	Target;
		public EffectEnum	Effect;
		public float		Value;
		public float		Duration;

		/// <summary>
		/// The frame sprite for this card's type, e.g. "cardBG_booster".
		/// </summary>
		public Sprite GetCardFrame(string _prefix)
		{
			return SpriteManager.Instance.GetSprite(_prefix + "_" + Type.ToString().ToLower());
		}

		/// <summary>
		/// Cards are drawn with the default UI material.
		/// </summary>
		public Material GetCardMaterial()
		{
			return null;
		}
	}
}
