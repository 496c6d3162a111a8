using System.Collections.Generic;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Computer player. On a timer it connects each of its cities to the cheapest target it can
	/// take (AttackRatio) or to a weak city of its own (SupportRatio), and with gear it plays its
	/// cards. The aggressive, balanced and defensive prefabs differ in these fields.
	/// </summary>
	public class PlayerAi : MonoBehaviour
	{
		/// <summary>
		/// Difficulty per planet (Game.Planet); a higher difficulty thinks and plays cards faster.
		/// </summary>
		public static readonly int[]    AI_DIFF             = { 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 2, 3, 3, 3, 3,
																3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3 };
		private const float             DISTANCE_WEIGHT     = 0.1f;                     // units a target costs per world unit of distance
		private const float             BARRIER_EXPLOSION   = 2.5f;                     // seconds of a barrier explosion, as for the player
		private const float             BARRIER_DELAY       = 0.5f;                     // delay between two barrier explosions

		public float                    ThinkTime           = 4f;                       // seconds between two decisions at difficulty 0
		public float                    AttackRatio         = 1.2f;                     // units needed, relative to what the target costs
		public float                    SupportRatio        = 0.5f;                     // supports own cities holding less than this share
		public int                      MaxConnections      = 2;                        // connections per city
		public float                    CardTime            = 20f;                      // seconds between two cards at difficulty 0

		private PlayerData              m_data;
		private int                     m_difficulty;
		private List<CardData>          m_cards;
		private float                   m_thinkTimer;
		private float                   m_cardTimer;

		public void Init(PlayerData _data, int _difficulty, GearData _gear)
		{
			m_data          = _data;
			m_difficulty    = _difficulty;
			m_cards         = _gear != null ? new List<CardData>(_gear.Gear) : new List<CardData>();
			m_thinkTimer    = GetThinkTime();
			m_cardTimer     = GetCardTime();
		}

		public void Destroy()
		{
			m_data  = null;
			m_cards = null;
		}

		private void Update()
		{
			if (m_data == null || !Game.Instance.IsPlaying() || !Game.Instance.Playfield.AllNodesReady)
			{
				return;
			}

			m_thinkTimer -= Time.deltaTime;
			if (m_thinkTimer <= 0f)
			{
				m_thinkTimer = GetThinkTime();
				Think();
			}

			m_cardTimer -= Time.deltaTime;
			if (m_cardTimer <= 0f && m_cards.Count > 0 && m_data.IsAllowedToUseCard())
			{
				m_cardTimer = GetCardTime();
				PlayCard();
			}
		}

		private float GetThinkTime()
		{
			return ThinkTime / (1f + m_difficulty);
		}

		private float GetCardTime()
		{
			return CardTime / (1f + m_difficulty);
		}

		//-------------------------------------------------------------------------------------------
		// connects every city that has a free connection to its best target. Lines stay until the
		// city changes owner: a cut line would lose the units on their way.
		//
		private void Think()
		{
			Playfield playfield = Game.Instance.Playfield;
			foreach (City city in playfield.CityList)
			{
				if (city.Owner != m_data || city.NewOwner != null || !city.Ready)
				{
					continue;
				}

				NodeConnectionHandler handler = city.ConnectionHandler;
				if (handler.Connections.Count >= MaxConnections)
				{
					continue;
				}

				City best = FindTarget(city, playfield.CityList, playfield.BarrierList);
				if (best != null)
				{
					handler.AddConnection(best);
				}
			}
		}

		//-------------------------------------------------------------------------------------------
		// the reachable city that costs the fewest units, distance included: an enemy or neutral
		// city the city can take, or an own city that holds less than SupportRatio of its units
		// and supports none of its own, so that units gather in it instead of going round.
		//
		private City FindTarget(City _city, List<City> _cities, List<Barrier> _barriers)
		{
			City best       = null;
			float bestCost  = float.MaxValue;
			float units     = _city.Container.VirusCount;
			foreach (City other in _cities)
			{
				if (other == _city || !other.Ready || _city.ConnectionHandler.HasConnectionTo(other))
				{
					continue;
				}

				float cost;
				if ((other.NewOwner ?? other.Owner) == m_data)
				{
					if (other.Container.VirusCount >= units * SupportRatio || SupportsOwnCity(other))
					{
						continue;
					}
					cost = other.Container.VirusCount;
				}
				else
				{
					cost = other.Container.VirusCount * other.Data.Defense / _city.Data.Attack;
					if (units < cost * AttackRatio)
					{
						continue;
					}
				}

				cost += Vector3.Distance(_city.Position, other.Position) * DISTANCE_WEIGHT;
				if (cost >= bestCost || !NodeConnectionHandler.Connectable(_cities, _barriers, _city, other))
				{
					continue;
				}

				best        = other;
				bestCost    = cost;
			}

			return best;
		}

		private bool SupportsOwnCity(City _city)
		{
			foreach (Connection connection in _city.ConnectionHandler.Connections)
			{
				if ((connection.EndCity.NewOwner ?? connection.EndCity.Owner) == m_data)
				{
					return true;
				}
			}

			return false;
		}

		//-------------------------------------------------------------------------------------------
		// plays the next card of the gear. A card that finds no target goes to the end of the deck.
		//
		private void PlayCard()
		{
			CardData card   = m_cards[0];
			m_cards.RemoveAt(0);

			Vector3 position;
			if (!ApplyCard(card, out position))
			{
				m_cards.Add(card);
				return;
			}

			m_data.UseCard();
			GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().UseAiCard(position, card);
		}

		//-------------------------------------------------------------------------------------------
		// applies a card as a player's drop would: barrier destruction explodes the active
		// barriers (a card for one barrier the first of them), a card for one city boosts the
		// first city that takes it, any other card every city that takes it. _position is where
		// the card is shown.
		//
		private bool ApplyCard(CardData _card, out Vector3 _position)
		{
			Playfield playfield = Game.Instance.Playfield;
			bool success        = false;
			_position           = Vector3.zero;

			if (_card.Effect == CardData.EffectEnum.BARRIER_DESTRUCTION)
			{
				int i = 0;
				foreach (Barrier barrier in playfield.BarrierList)
				{
					if (!barrier.IsActive())
					{
						continue;
					}

					if (!success)
					{
						_position = barrier.Position;
					}
					barrier.Explode(BARRIER_EXPLOSION, BARRIER_DELAY * i);
					success = true;
					++i;
					if (_card.Target == CardData.TargetEnum.BARRIER)
					{
						break;
					}
				}
				return success;
			}

			bool single = _card.Target == CardData.TargetEnum.PLAYER_NODE || _card.Target == CardData.TargetEnum.ENEMY_NODE;
			foreach (City city in playfield.CityList)
			{
				if (!city.Boost(_card, m_data.Id))
				{
					continue;
				}

				if (!success)
				{
					_position = city.Position;
				}
				success = true;
				if (single)
				{
					break;
				}
			}

			return success;
		}
	}
}
