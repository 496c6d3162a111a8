using System;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// Drags a card or a level editor palette item with the finger. On release a card for one
    /// city (or one barrier) is played on the city (barrier) under the finger; anything else goes
    /// to Playfield.OnDroppedTrigger. A drop that is not taken flies back to its place.
    /// </summary>
    public class DragHandler : MonoBehaviour
    {
        private const int NO_FINGER = -1;
        private const float RESET_TIME = 0.25f;
        private const float APPEAR_TIME = 0.25f;
        private const float APPEAR_DELAY = 0.1f;
        private const float USE_DELAY = 0.5f;
        private const float USE_TIME = 0.5f;
        private const float BARRIER_EXPLOSION_TIME = 2.5f;

        /// <summary>
        /// Set once the drop has been taken, so that one drop is never played twice.
        /// </summary>
        public bool MessageDelivered { get; set; }

        private PlayCardHandler m_cardHandler;
        private CanvasGroup m_canvasGroup;
        private Vector3 m_startPosition;
        private bool m_hasStartPosition;
        private Tween m_moveTween;
        private Tween m_fadeTween;
        private int m_fingerIndex = NO_FINGER;
        private bool m_used;
        private bool m_showsSelection;

        /// <summary>
        /// Fades the card in at its place; _index delays the cards of a hand one after another.
        /// </summary>
        public void Appear(int _index)
        {
            m_used = false;
            ResetPosition(false);
            KillFade();
            CanvasGroup.alpha = 0f;
            m_fadeTween = CanvasGroup.DOFade(1f, APPEAR_TIME).SetDelay(_index * APPEAR_DELAY);
        }

        /// <summary>
        /// Shows the card where it was played, fades it out and then calls _onComplete.
        /// </summary>
        public void PlayUseAnimation(Action _onComplete)
        {
            m_used = true;
            KillFade();
            m_fadeTween = CanvasGroup.DOFade(0f, USE_TIME).SetDelay(USE_DELAY).OnComplete(_onComplete.Invoke);
        }

        /// <summary>
        /// Puts the item back to its place, flying there if _animate is set.
        /// </summary>
        public void ResetPosition(bool _animate)
        {
            Vector3 start = GetStartPosition();
            KillMove();
            if (_animate)
            {
                m_moveTween = transform.DOLocalMove(start, RESET_TIME);
            }
            else
            {
                transform.localPosition = start;
            }
        }

        private void OnEnable()
        {
            EasyTouch.On_TouchStart += OnTouchStart;
            EasyTouch.On_TouchDown += OnTouchDown;
            EasyTouch.On_TouchUp += OnTouchUp;
            EasyTouch.On_Cancel += OnTouchCancel;
        }

        private void OnDisable()
        {
            EasyTouch.On_TouchStart -= OnTouchStart;
            EasyTouch.On_TouchDown -= OnTouchDown;
            EasyTouch.On_TouchUp -= OnTouchUp;
            EasyTouch.On_Cancel -= OnTouchCancel;
            if (m_fingerIndex != NO_FINGER)
            {
                EndDrag();
                ResetPosition(false);
            }
        }

        private void OnTouchStart(Gesture _gesture)
        {
            if (m_fingerIndex != NO_FINGER || m_used || _gesture.pickedUIElement != gameObject)
            {
                return;
            }

            // Cards are dragged only while their slot holds a card of the player.
            if (CardHandler != null && !CardHandler.Interactive)
            {
                return;
            }

            GetStartPosition();
            KillMove();
            m_fingerIndex = _gesture.fingerIndex;
            MessageDelivered = false;

            if (CardHandler != null && Game.Instance.IsPlaying())
            {
                Game.Instance.Player.ShowSelectionForCards(CardHandler.CardData);
                m_showsSelection = true;
            }
        }

        private void OnTouchDown(Gesture _gesture)
        {
            if (_gesture.fingerIndex != m_fingerIndex)
            {
                return;
            }

            transform.position = _gesture.position;

            if (CardHandler == null)
            {
                return;
            }

            City city = PickCity(_gesture);
            if (city != null)
            {
                PlayCardHandler.StatusBar.SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, city);
            }
            PlayCardHandler.StatusBar.ToggleStatusBar(city != null);
        }

        private void OnTouchUp(Gesture _gesture)
        {
            if (_gesture.fingerIndex != m_fingerIndex)
            {
                return;
            }

            EndDrag();

            GameObject picked = CardHandler != null ? _gesture.GetCurrentPickedObject(false) : null;
            City city = picked != null ? picked.GetComponent<City>() : null;
            Barrier barrier = picked != null ? picked.GetComponent<Barrier>() : null;
            if (city != null && IsCardForOneCity(CardHandler.CardData))
            {
                DropOnCity(city);
            }
            else if (barrier != null && CardHandler.CardData.Target == CardData.TargetEnum.BARRIER)
            {
                DropOnBarrier(barrier);
            }
            else
            {
                Game.Instance.Playfield.OnDroppedTrigger(gameObject);
            }

            if (!MessageDelivered)
            {
                ResetPosition(true);
            }
        }

        private void OnTouchCancel(Gesture _gesture)
        {
            if (_gesture.fingerIndex != m_fingerIndex)
            {
                return;
            }

            EndDrag();
            ResetPosition(true);
        }

        private void EndDrag()
        {
            m_fingerIndex = NO_FINGER;
            if (CardHandler == null)
            {
                return;
            }

            PlayCardHandler.StatusBar.ToggleStatusBar(false);
            if (m_showsSelection)
            {
                Game.Instance.Player.HideSelectionForCards();
                m_showsSelection = false;
            }
        }

        /// <summary>
        /// Plays the card on _city as Playfield plays a card dropped on the playfield. In the
        /// level editor the card becomes one of the city's level cards and is not spent.
        /// </summary>
        private void DropOnCity(City _city)
        {
            Player player = Game.Instance.Player;
            bool editing = Game.Instance.GameFsm.GetState() == Game.STATE_LEVEL_EDIT;
            if (!editing && (!Game.Instance.IsPlaying() || !player.Data.IsAllowedToUseCard()))
            {
                return;
            }

            int playerId = editing ? PlayerData.HUMAN_PLAYER_ID : player.Data.Id;
            if (!_city.Boost(CardHandler.CardData, playerId))
            {
                return;
            }

            MessageDelivered = true;
            player.ConsumeCard(CardHandler);
        }

        /// <summary>
        /// A card for one barrier (which Playfield does not take from a drop on the open
        /// playfield) blows up the active barrier it is dropped on.
        /// </summary>
        private void DropOnBarrier(Barrier _barrier)
        {
            Player player = Game.Instance.Player;
            if (!Game.Instance.IsPlaying() || !player.Data.IsAllowedToUseCard() || !_barrier.IsActive())
            {
                return;
            }

            _barrier.Explode(BARRIER_EXPLOSION_TIME, 0f);
            MessageDelivered = true;
            player.ConsumeCard(CardHandler);
        }

        /// <summary>
        /// The cards for one city, which Playfield does not take from a drop on the open playfield.
        /// </summary>
        private static bool IsCardForOneCity(CardData _card)
        {
            return _card.Target == CardData.TargetEnum.PLAYER_NODE || _card.Target == CardData.TargetEnum.ENEMY_NODE;
        }

        private static City PickCity(Gesture _gesture)
        {
            GameObject picked = _gesture.GetCurrentPickedObject(false);
            return picked != null ? picked.GetComponent<City>() : null;
        }

        /// <summary>
        /// Fetched when first needed: the playing panel shows its cards from its own OnEnable,
        /// which can come before the cards' Awake.
        /// </summary>
        private PlayCardHandler CardHandler
        {
            get
            {
                if (m_cardHandler == null)
                {
                    m_cardHandler = GetComponent<PlayCardHandler>();
                }

                return m_cardHandler;
            }
        }

        private CanvasGroup CanvasGroup
        {
            get
            {
                if (m_canvasGroup == null)
                {
                    m_canvasGroup = GetComponent<CanvasGroup>();
                }

                return m_canvasGroup;
            }
        }

        /// <summary>
        /// The item's place, taken the first time it is needed, before the item has been moved.
        /// </summary>
        private Vector3 GetStartPosition()
        {
            if (!m_hasStartPosition)
            {
                m_startPosition = transform.localPosition;
                m_hasStartPosition = true;
            }

            return m_startPosition;
        }

        private void KillMove()
        {
            if (m_moveTween != null)
            {
                m_moveTween.Kill();
                m_moveTween = null;
            }
        }

        private void KillFade()
        {
            if (m_fadeTween != null)
            {
                m_fadeTween.Kill();
                m_fadeTween = null;
            }
        }
    }
}
