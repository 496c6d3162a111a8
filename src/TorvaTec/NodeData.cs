using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Stats of a node. The Orig* values are the node's base; RecalulateValues derives the current
	/// values from them and the cards that are active on the node.
	/// </summary>
	public class NodeData : MonoBehaviour
	{
		public float        ProdSpeed           = 1f;       // seconds per produced unit
		public float        OrigProdSpeed       = 1f;
		public float        Attack              = 1f;       // damage of one unit sent from this node
		public float        OrigAttack          = 1f;
		public float        Defense             = 1f;       // divides the damage of arriving enemy units
		public float        OrigDefense         = 1f;
		public float        LineSpeed           = 3f;       // world units per second of sent units
		public float        OrigLineSpeed       = 3f;
		public float        SendSpeed           = 0.5f;     // seconds between two sent units
		public float        OrigSendSpeed       = 0.5f;
		public int          Space               = 50;       // maximum number of produced units
		public int          OrigSpace           = 50;
		public float        ChangeTime;                     // barrier: seconds between two switches
		public float        StartTime;                      // barrier: seconds before switching starts
		public bool         DynamicBarrier;                 // barrier: switches between active and not active
		public CardData     CardUpgrade;                    // active upgrade card
		public CardData     CardBooster;                    // active booster card of the owner
		public CardData     CardDebuff;                     // active booster card of an opponent

		//-------------------------------------------------------------------------------------------
		// takes the base values of another node data (the standard values) and drops all cards.
		//
		public void SetBaseValues(NodeData _source)
		{
			OrigProdSpeed   = _source.OrigProdSpeed;
			OrigAttack      = _source.OrigAttack;
			OrigDefense     = _source.OrigDefense;
			OrigLineSpeed   = _source.OrigLineSpeed;
			OrigSendSpeed   = _source.OrigSendSpeed;
			OrigSpace       = _source.OrigSpace;
			CardUpgrade     = null;
			CardBooster     = null;
			CardDebuff      = null;
			RecalulateValues();
		}

		//-------------------------------------------------------------------------------------------
		// computes the current values from the base values and the active cards.
		//
		public void RecalulateValues()
		{
			ProdSpeed   = OrigProdSpeed;
			Attack      = OrigAttack;
			Defense     = OrigDefense;
			LineSpeed   = OrigLineSpeed;
			SendSpeed   = OrigSendSpeed;
			Space       = OrigSpace;

			ApplyCard(CardUpgrade);
			ApplyCard(CardBooster);
			ApplyCard(CardDebuff);
		}

		//-------------------------------------------------------------------------------------------
		// returns the maximum container scale: the current space relative to the base space.
		//
		public float GetContainerScale()
		{
			return OrigSpace > 0 ? (float)Space / (float)OrigSpace : 0f;
		}

		//-------------------------------------------------------------------------------------------
		// reads the base values in the order Save writes them.
		//
		public void Load(ES2Reader _reader)
		{
			OrigProdSpeed   = _reader.Read<float>();
			OrigAttack      = _reader.Read<float>();
			OrigDefense     = _reader.Read<float>();
			OrigLineSpeed   = _reader.Read<float>();
			OrigSendSpeed   = _reader.Read<float>();
			OrigSpace       = _reader.Read<int>();
			RecalulateValues();
		}

		//-------------------------------------------------------------------------------------------
		// writes the base values; the cards are written by the playfield.
		//
		public void Save(ES2Writer _writer)
		{
			_writer.Write(OrigProdSpeed);
			_writer.Write(OrigAttack);
			_writer.Write(OrigDefense);
			_writer.Write(OrigLineSpeed);
			_writer.Write(OrigSendSpeed);
			_writer.Write(OrigSpace);
		}

		//-------------------------------------------------------------------------------------------
		// applies the effect of a card: a value of 1.5 makes the stat 50 % better, 0.5 halves it.
		// Production and send speed are times, so they are divided.
		//
		private void ApplyCard(CardData _card)
		{
			if (_card == null)
			{
				return;
			}

			switch (_card.Effect)
			{
				case CardData.EffectEnum.PROD_SPEED:
					ProdSpeed /= _card.Value;
					break;
				case CardData.EffectEnum.ATTACK:
					Attack *= _card.Value;
					break;
				case CardData.EffectEnum.DEFENSE:
					Defense *= _card.Value;
					break;
				case CardData.EffectEnum.LINE_SPEED:
					LineSpeed *= _card.Value;
					break;
				case CardData.EffectEnum.SEND_SPEED:
					SendSpeed /= _card.Value;
					break;
				case CardData.EffectEnum.SPACE:
					Space = (int)(Space * _card.Value);
					break;
			}
		}
	}
}
