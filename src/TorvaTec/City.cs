using UnityEngine;
using TorvaTec.UI;

namespace TorvaTec
{
	/// <summary>
	/// A city node: lands after its start delay, holds units in its container, sends them along
	/// its connections and takes cards (upgrade, booster, debuff) for their duration.
	/// </summary>
	public class City : Node
	{
		private const float             LANDING_TIME        = Playfield.SCALE_IN_TIME;     // seconds the city takes to scale in
		private const float             OWNER_CHANGE_TIME   = 0.5f;                         // seconds between NewOwner and Owner
		private const int               CARD_UPGRADE        = 0;                            // card slots, in the order of CardsAfterLanding
		private const int               CARD_BOOSTER        = 1;
		private const int               CARD_DEBUFF         = 2;
		private const int               NUM_CARDS           = 3;

		public PlayerData               Owner               { get; private set; }           // current owner
		public PlayerData               NewOwner            { get; private set; }           // conqueror, until it becomes the owner
		public NodeContainer            Container           { get; private set; }
		public NodeConnectionHandler    ConnectionHandler   { get; private set; }
		public CardData[]               CardsAfterLanding   { get; private set; }           // level cards: upgrade, booster, debuff

		private NodeAnimationState      m_state;
		private ContainerVisuals        m_visuals;
		private Vector3                 m_scale;
		private float                   m_timer;
		private bool                    m_animate;
		private float                   m_ownerTimer;
		private bool                    m_full;
		private bool                    m_showsCard;
		private readonly float[]        m_cardTimers        = new float[NUM_CARDS];

		protected override void Awake()
		{
			base.Awake();
			Container           = GetComponent<NodeContainer>();
			ConnectionHandler   = GetComponent<NodeConnectionHandler>();
			m_visuals           = GetComponentInChildren<ContainerVisuals>();
			m_scale             = transform.localScale;
			CardsAfterLanding   = new CardData[NUM_CARDS];
			m_state             = NodeAnimationState.OFF;
		}

		//-------------------------------------------------------------------------------------------
		// initializes the city with standard stats. It lands after _startDelay seconds, scaling in
		// if _animate is set, and then tells the playfield it is ready.
		//
		public void Init(PlayerData _owner, float _virusCount, Vector3 _position, float _startDelay, bool _animate)
		{
			Owner                   = _owner;
			NewOwner                = null;
			transform.position      = _position;
			transform.localScale    = Vector3.zero;
			Container.VirusCount    = _virusCount;
			CardsAfterLanding       = new CardData[NUM_CARDS];
			Ready                   = false;
			m_state                 = NodeAnimationState.STARTING;
			m_timer                 = _startDelay;
			m_animate               = _animate;
			m_full                  = false;
			m_showsCard             = false;

			Data.SetBaseValues(Game.Instance.Playfield.StandardNodeData);
			NodeUI.HideCard();

			if (m_visuals)
			{
				m_visuals.Init(Container);
				m_visuals.SetColor(GetOwnerColor());
			}
		}

		//-------------------------------------------------------------------------------------------
		// true while an upgrade card with a duration runs on the city. An upgrade for the rest of
		// the level does not keep other cards away.
		//
		public bool IsUpgrading()
		{
			return Data.CardUpgrade != null && Data.CardUpgrade.Duration > 0f;
		}

		public bool IsSelected()
		{
			return m_selected;
		}

		//-------------------------------------------------------------------------------------------
		// shows the highlight in a color without selecting the city.
		//
		public void Mark(bool _mark, Color _color)
		{
			ShowHighlight(_mark, _color);
		}

		//-------------------------------------------------------------------------------------------
		// applies a card played by _playerId if the card's target allows this city. Upgrades take
		// the upgrade slot, boosters the booster slot on the player's own city and the debuff
		// slot on any other.
		//
		public bool Boost(CardData _card, int _playerId)
		{
			if (!Ready || IsUpgrading())
			{
				return false;
			}

			switch (_card.Target)
			{
				case CardData.TargetEnum.PLAYER_NODE:
					if (Owner.Id != _playerId)
					{
						return false;
					}
					break;
				case CardData.TargetEnum.ENEMY_NODE:
					if (Owner.Id == _playerId || Owner.IsNeutral())
					{
						return false;
					}
					break;
				case CardData.TargetEnum.NEUTRAL_NODE:
					if (!Owner.IsNeutral())
					{
						return false;
					}
					break;
				case CardData.TargetEnum.BARRIER:
					return false;
			}

			if (_card.Effect == CardData.EffectEnum.BARRIER_DESTRUCTION)
			{
				return false;
			}

			if (_card.Type == CardData.TypeEnum.UPGRADE)
			{
				SetCard(CARD_UPGRADE, _card);
			}
			else
			{
				SetCard(Owner.Id == _playerId ? CARD_BOOSTER : CARD_DEBUFF, _card);
			}

			GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().ShowCardInfo(Position, _card, _playerId);
			return true;
		}

		//-------------------------------------------------------------------------------------------
		// a unit arrives: it supports the city of its owner and attacks any other. A city brought
		// below zero gets the attacker as NewOwner and loses its own connections.
		//
		public void ReceiveUnit(PlayerData _owner, float _attack)
		{
			PlayerData current = NewOwner ?? Owner;
			if (_owner == current)
			{
				Container.VirusCount += 1f;
				return;
			}

			Container.VirusCount -= _attack / Data.Defense;
			if (Container.VirusCount >= 0f)
			{
				return;
			}

			Container.VirusCount    = -Container.VirusCount;
			NewOwner                = _owner;
			m_ownerTimer            = OWNER_CHANGE_TIME;
			ConnectionHandler.CutAllConnections();
		}

		//-------------------------------------------------------------------------------------------
		// cuts all connections from and to the city and returns it to its pool.
		//
		public override void Destroy()
		{
			ConnectionHandler.CutAllConnections();
			foreach (City city in Game.Instance.Playfield.CityList)
			{
				city.ConnectionHandler.CutConnectionToCity(this);
			}

			if (m_visuals)
			{
				m_visuals.Quit();
			}

			m_state = NodeAnimationState.OFF;
			base.Destroy();
		}

		private void Update()
		{
			switch (m_state)
			{
				case NodeAnimationState.STARTING:
					m_timer -= Time.deltaTime;
					if (m_timer <= 0f)
					{
						m_state = NodeAnimationState.LANDING;
						m_timer = m_animate ? LANDING_TIME : 0f;
					}
					break;
				case NodeAnimationState.LANDING:
					m_timer -= Time.deltaTime;
					transform.localScale = m_scale * Mathf.Clamp01(1f - m_timer / LANDING_TIME);
					if (m_timer <= 0f)
					{
						Land();
					}
					break;
				case NodeAnimationState.HARVESTING:
					if (Game.Instance.IsPlaying())
					{
						UpdateOwner();
						UpdateCards();
					}
					UpdateCardDisplay();
					UpdateFullEffect();
					break;
			}
		}

		//-------------------------------------------------------------------------------------------
		// the city has landed: it is ready and the level's cards take effect.
		//
		private void Land()
		{
			m_state                 = NodeAnimationState.HARVESTING;
			transform.localScale    = m_scale;
			Game.Instance.Playfield.SetNodeReady(this);

			for (int i = 0; i < NUM_CARDS; i++)
			{
				if (CardsAfterLanding[i] != null)
				{
					SetCard(i, CardsAfterLanding[i]);
				}
			}
		}

		//-------------------------------------------------------------------------------------------
		// the new owner takes over once the owner change time has passed.
		//
		private void UpdateOwner()
		{
			if (NewOwner == null)
			{
				return;
			}

			m_ownerTimer -= Time.deltaTime;
			if (m_ownerTimer > 0f)
			{
				return;
			}

			Owner       = NewOwner;
			NewOwner    = null;
			if (m_visuals)
			{
				m_visuals.SetColor(GetOwnerColor());
			}
		}

		//-------------------------------------------------------------------------------------------
		// counts down the cards with a duration; a duration of 0 lasts for the rest of the level.
		//
		private void UpdateCards()
		{
			for (int i = 0; i < NUM_CARDS; i++)
			{
				CardData card = GetCard(i);
				if (card == null || card.Duration <= 0f)
				{
					continue;
				}

				m_cardTimers[i] -= Time.deltaTime;
				if (m_cardTimers[i] <= 0f)
				{
					SetCard(i, null);
				}
			}
		}

		//-------------------------------------------------------------------------------------------
		// shows the active card (upgrade before booster before debuff) with its remaining time.
		//
		private void UpdateCardDisplay()
		{
			if (Data.CardUpgrade != null)
			{
				NodeUI.ShowCurrentUpgrade(GetRemainingTime(CARD_UPGRADE), GetTotalTime(CARD_UPGRADE));
			}
			else if (Data.CardBooster != null)
			{
				NodeUI.ShowCurrentBooster(GetRemainingTime(CARD_BOOSTER), GetTotalTime(CARD_BOOSTER));
			}
			else if (Data.CardDebuff != null)
			{
				NodeUI.ShowCurrentDebuff(GetRemainingTime(CARD_DEBUFF), GetTotalTime(CARD_DEBUFF));
			}
			else if (m_showsCard)
			{
				NodeUI.HideCard();
			}

			m_showsCard = Data.CardUpgrade != null || Data.CardBooster != null || Data.CardDebuff != null;
		}

		private void UpdateFullEffect()
		{
			bool full = Container.VirusCount >= Data.Space;
			if (full == m_full)
			{
				return;
			}

			m_full = full;
			if (m_visuals)
			{
				m_visuals.ToggleFullEffect(full);
			}
		}

		private CardData GetCard(int _slot)
		{
			switch (_slot)
			{
				case CARD_UPGRADE:
					return Data.CardUpgrade;
				case CARD_BOOSTER:
					return Data.CardBooster;
				default:
					return Data.CardDebuff;
			}
		}

		private void SetCard(int _slot, CardData _card)
		{
			switch (_slot)
			{
				case CARD_UPGRADE:
					Data.CardUpgrade = _card;
					break;
				case CARD_BOOSTER:
					Data.CardBooster = _card;
					break;
				default:
					Data.CardDebuff = _card;
					break;
			}

			m_cardTimers[_slot] = _card != null ? _card.Duration : 0f;
			Data.RecalulateValues();
		}

		//-------------------------------------------------------------------------------------------
		// a card that lasts for the rest of the level shows as full.
		//
		private float GetRemainingTime(int _slot)
		{
			return GetCard(_slot).Duration > 0f ? m_cardTimers[_slot] : 1f;
		}

		private float GetTotalTime(int _slot)
		{
			return GetCard(_slot).Duration > 0f ? GetCard(_slot).Duration : 1f;
		}

		private Color GetOwnerColor()
		{
			return GraphicManager.Instance.PlayerColors[Owner.Id];
		}
	}
}
