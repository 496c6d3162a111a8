/*
 * Shows the match HUD: the player's hand of at most three cards inside a gear panel chosen by
 * handedness, plus the deck count, cooldown overlays, AI card pop-ups, card info panels and pause.
 * OnEnable rebuilds everything from Game.Instance.Player through InitCardList. After a card is
 * played, UpdateCardList runs the slot's use animation, and OnSpawnNewCard then refills that slot
 * or hides it. AI cards and info panels come from fixed pools of inactive objects, and a request
 * is dropped when no object in the pool is free. WasPaused carries a pause over so the hand does
 * not animate in again on return.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using GarneRa;
using UnityEngine;

namespace TorvaTec.UI
{
    using UnityEngine.UI;

    public class PlayingPanel : MonoBehaviour
    {
        /// <summary>
        /// Number of card slots per gear panel; PlayCardHandlerList must hold at least this many.
        /// </summary>
        public const int MAX_ACTIVE_CARDS = 3;

        public InfoBar[] CardInfoPanels;

        public GearPlayingPanel GearPanelLeftHanded;
        public GearPlayingPanel GearPanelRightHanded;

        public GameObject LeftHanded;
        public GameObject RightHanded;

        public GearPlayingPanel CurrentGearPanel { get; private set; }
        public bool WasPaused { get; set; }

        public GameObject CardsList;
        public DragHandler[] AiCards;

        /// <summary>
        /// Total card count passed to the last InitCardList call; zero hides both gear panels.
        /// </summary>
        private int m_numCards;

        public void TogglePause()
        {
            // Pausing works only while the playfield's match is running. WasPaused tells the next
            // OnEnable to skip the appear animation.
            if (Game.Instance.Playfield.GameStatus != Playfield.GAMESTATUS_PLAYING)
            {
                return;
            }

            MasterAudio.PlaySoundAndForget("ui_button");
            WasPaused = true;
            Game.Instance.GameFsm.SetState(Game.STATE_PAUSED);
        }

        public void InitCardList(GearData _gear, List<CardData> _cardList, int _numCards, int _numGearCards,
            bool _animate)
        {
            m_numCards = _numCards;
            var leftHanded = (bool) Game.Instance.Player.PersistentData.LeftHanded;

            // Only the panel for the player's hand is active, and neither is active when there are
            // no cards.
            GearPanelRightHanded.gameObject.SetActive(!leftHanded && m_numCards > 0);
            GearPanelLeftHanded.gameObject.SetActive(leftHanded && m_numCards > 0);

            // Set before the null check, so later calls still have a panel even when no gear is
            // equipped.
            CurrentGearPanel = leftHanded ? GearPanelLeftHanded : GearPanelRightHanded;

            // Without a card list the gear is never read, so a null gear is allowed here.
            if (_cardList == null)
            {
                return;
            }

            CurrentGearPanel.GearFrame.sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + _gear.Rarity);
            CurrentGearPanel.GearIcon.sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName);
            CurrentGearPanel.GearIconRarity.sprite =
                SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName + "_color");
            CurrentGearPanel.GearIconRarity.color = GraphicManager.Instance.RarityColors[_gear.Rarity];

            // Example: five active cards fill all three slots, while two fill slots 0 and 1 and
            // leave slot 2 hidden.
            var len = _cardList.Count < MAX_ACTIVE_CARDS ? _cardList.Count : MAX_ACTIVE_CARDS;

            // All slots are hidden first so that cards from an earlier, longer hand do not stay
            // visible.
            for (var i = 0; i < MAX_ACTIVE_CARDS; ++i)
            {
                var cardHandler = CurrentGearPanel.PlayCardHandlerList[i];
                cardHandler.gameObject.SetActive(false);
            }

            for (var i = 0; i < len; ++i)
            {
                var cardHandler = CurrentGearPanel.PlayCardHandlerList[i];
                cardHandler.SetNextCard(_cardList[i], true);
                cardHandler.gameObject.SetActive(true);
                if (_animate)
                {
                    // Each appear animation is given its slot index.
                    cardHandler.GetComponent<DragHandler>().Appear(i);
                }
            }

            UpdateGearCardCount(_numCards, _numGearCards);

            UpdateCoolDownOverlays();
        }

        public void UpdateCardList(PlayCardHandler _cardHandler, CardData _nextCard, int _numCards, int _numGearCards)
        {
            UpdateGearCardCount(_numCards, _numGearCards);
            // The next card fills the same slot when the use animation ends. Each call keeps its
            // own slot and card, so a second card played before then refills its own slot.
            _cardHandler.GetComponent<DragHandler>().PlayUseAnimation(() => OnSpawnNewCard(_cardHandler, _nextCard));

            UpdateCoolDownOverlays();
        }

        public void OnApplicationPause()
        {
            // An app pause during play opens the pause screen, unless a dialog is on screen.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_PLAYING &&
                !GameUI.Instance.DialogPanel.gameObject.activeSelf)
            {
                TogglePause();
            }
        }

        public void UseAiCard(Vector3 _position, CardData _data)
        {
            // When every AI card is already active, this use is not shown.
            var handler = GetFreeAiCard();
            if (handler == null)
            {
                return;
            }

            handler.GetComponent<PlayCardHandler>().SetNextCard(_data, false);
            // Setting both anchors to the viewport point places the card over the world position
            // on the canvas.
            var pos = Camera.main.WorldToViewportPoint(_position);
            handler.rectTransform().anchorMin = pos;
            handler.rectTransform().anchorMax = pos;
            handler.GetComponent<CanvasGroup>().alpha = 1;

            handler.gameObject.SetActive(true);

            // Deactivating the card after its animation makes it free again for GetFreeAiCard.
            handler.PlayUseAnimation(() => { handler.gameObject.SetActive(false); });
        }

        public void ShowCardInfo(Vector3 _position, CardData _cardData, int _playerId)
        {
            // Uses the first inactive panel; when all panels are showing, the info is not shown.
            var panel = GetFreeCardInfoPanel();

            if (panel == null)
            {
                return;
            }

            panel.Show(_position, _cardData, _playerId);
        }

        private void UpdateCoolDownOverlays()
        {
            // Overlay i belongs to card slot i, and a slot without card data keeps its overlay
            // unchanged.
            for (var i = 0; i < CurrentGearPanel.CoolDownOverlayList.Length; i++)
            {
                var cardData = CurrentGearPanel.PlayCardHandlerList[i].CardData;

                if (cardData != null)
                {
                    CurrentGearPanel.CoolDownOverlayList[i].Init(cardData.GetCardFrame("cooldownOverlays"));
                }
            }
        }

        private InfoBar GetFreeCardInfoPanel()
        {
            for (var i = 0; i < CardInfoPanels.Length; ++i)
            {
                if (!CardInfoPanels[i].gameObject.activeSelf)
                {
                    return CardInfoPanels[i];
                }
            }

            return null;
        }

        private DragHandler GetFreeAiCard()
        {
            foreach (var card in AiCards)
            {
                if (!card.gameObject.activeSelf)
                {
                    return card;
                }
            }

            return null;
        }

        private void OnEnable()
        {
            var leftHanded = (bool) Game.Instance.Player.PersistentData.LeftHanded;
            LeftHanded.SetActive(leftHanded);
            RightHanded.SetActive(!leftHanded);

            var player = Game.Instance.Player;

            if (player.CurrentGear != null)
            {
                // The first count adds the cards in hand to the remaining current cards, and the
                // second is the number of cards the gear holds. Returning from a pause skips the
                // appear animation.
                InitCardList(player.CurrentGear, player.ActiveCards,
                    player.ActiveCards.Count + player.CurrentCards.Count, player.CurrentGear.Gear.Count, !WasPaused);
            }
            else
            {
                // Without gear, both gear panels are hidden and no card data is read.
                InitCardList(null, null, 0, 0, false);
            }

            // Reset here so that only the first enable after a pause skips the animation.
            WasPaused = false;

            // Assigned on the PlayCardHandler type, so every handler uses this panel's status bar.
            PlayCardHandler.StatusBar = GetComponent<StatusBar>();

            // The card list appears only when testing a level from the editor with the booster
            // option on; without a LevelEditorPanel, the option counts as off.
            var test = Game.Instance.GameFsm.GetState() == Game.STATE_TEST_LEVEL;
            var testWithBooster = false;

            if (GameUI.Instance.LevelEditorPanel)
            {
                testWithBooster = GameUI.Instance.LevelEditorPanel.GetComponent<LevelEditor>().TestWithBooster;
            }

            CardsList.SetActive(test && testWithBooster);
        }

        private void OnSpawnNewCard(PlayCardHandler _cardHandler, CardData _nextCard)
        {
            _cardHandler.SetNextCard(_nextCard, true);

            // With no next card, the slot stays hidden and the cooldown refresh is skipped.
            if (_nextCard == null)
            {
                _cardHandler.gameObject.SetActive(false);
                return;
            }

            // The refilled slot animates in with index 0.
            _cardHandler.GetComponent<DragHandler>().Appear(0);

            UpdateCoolDownOverlays();
        }

        private void UpdateGearCardCount(int _count, int _numGearCards)
        {
            // Example: counts of 7 and 12 display "7/12".
            CurrentGearPanel.CardCount.text = _count + "/" + _numGearCards;
        }

        private void Awake()
        {
            // Starts false so that the first enable animates the hand in.
            WasPaused = false;
        }
    }
}
