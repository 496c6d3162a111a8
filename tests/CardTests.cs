/*
 * Tests of the card hand run a started game through the host's command lines and then read the
 * player, playfield and panel objects directly. Play builds a gear from card names and puts it
 * into Game.Instance.SelectedGear before it starts planet 2, so the hand is dealt from that list
 * in its order. Drag and DragHand press on a named object, move it to a screen point and let it
 * go, and At turns a node's world position into such a point. xUnit makes a new instance for each
 * test, so every test begins from the scene GameTest builds. A test that changes state again
 * returns to MAIN_MENU before it calls Play.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardTests : GameTest
{
    // Beta (planet 2): city 0 is the player's, city 1 the AI's, cities 2 to 4 are neutral, one barrier.
    private const string OPEN = "700 700";

    private static Player Player => Game.Instance.Player;
    private static Playfield Field => Game.Instance.Playfield;
    private static PlayingPanel Panel => GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>();
    private static GearPlayingPanel Hand => Panel.CurrentGearPanel;
    /// <summary>
    /// These are read again on every access, so they follow the current Playfield after a restart.
    /// </summary>
    private static City Own => Field.CityList[0];
    private static City Enemy => Field.CityList[1];

    /// <summary>
    /// The asserts use Assert.Same, so a city's card slot must hold this pool instance itself.
    /// </summary>
    private static CardData Card(string _name) => GachaManager.Instance.CardPool[_name];

    // Starts Beta with a gear of these cards (in this order), or without gear; the AI is held still
    // unless it is asked for.
    private void Play(string[] _cards, bool _withAi = false)
    {
        // Null starts the level without gear, and then both hand panels stay hidden. Otherwise the
        // names become pool cards in this order, which is the order the hand is dealt and refilled
        // in.
        Game.Instance.SelectedGear = _cards == null ? null : new GearData
        {
            Id = 99, Name = "Test", IconName = "test", Gear = new List<CardData>(Array.ConvertAll(_cards, Card))
        };
        Run("set Game.Planet 2", "state PLAYING", "wait 2");
        Field.AiPlayers.ForEach(_ai => _ai.enabled = _withAi);
    }

    private static string At(Node _node)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(_node.Position);
        // Invariant culture writes the numbers with a dot on any machine, for example "812.5
        // 433.25"; the depth z is dropped.
        return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
    }

    private void Drag(string _slot, string _to, bool _release = true)
    {
        Run("touch down 0 1500 100 " + _slot, "touch move 0 " + _to + " " + _slot);
        // With _release false the finger stays down, so a test can check the target highlight
        // during the drag and send the touch up itself.
        if (_release)
            Run("touch up 0 " + _to + " " + _slot);
    }

    private void DragHand(int _slot, string _to) => Drag("PlayCardHandlerList" + _slot, _to);

    [Fact]
    public void HandShowsGearCardsOnTheSetHandWithCountAndCooldownAndHidesWithoutGear()
    {
        Run("set Game.SelectedGear 2", "set Game.Planet 2", "state PLAYING", "wait 2");
        Assert.True(Panel.GearPanelRightHanded.gameObject.activeInHierarchy);
        Assert.False(Panel.GearPanelLeftHanded.gameObject.activeInHierarchy);
        Assert.Equal("5/5", Hand.CardCount.text);
        Assert.All(Hand.PlayCardHandlerList, _h => Assert.Equal("Shield", _h.Name.text));
        Assert.All(Hand.CoolDownOverlayList, _o => Assert.Equal(0f, _o.GetComponent<Image>().fillAmount));
        DragHand(0, At(Own));
        // Playing one card puts every slot under the cooldown overlay, not only the slot that was
        // used.
        Assert.All(Hand.CoolDownOverlayList, _o => Assert.InRange(_o.GetComponent<Image>().fillAmount, 0.95f, 1f));

        // Left-handed play is set in the settings screen, and the next Play is expected to pick it
        // up.
        Run("state SETTINGS", "wait 0.5", "set SettingsPanel.LeftHandedToggle.isOn true", "state MAIN_MENU", "wait 0.5");
        Play(new[] { "Jammer", "Rally" });
        Assert.True(Panel.GearPanelLeftHanded.gameObject.activeInHierarchy);
        Assert.False(Panel.GearPanelRightHanded.gameObject.activeInHierarchy);
        Assert.Equal("2/2", Hand.CardCount.text);
        // Two cards fill two of the three slots. The count reads cards left out of gear size, so
        // 2/2 here and 3/4 after one of four is played.
        Assert.Equal(new[] { true, true, false }, Array.ConvertAll(Hand.PlayCardHandlerList, _h => _h.gameObject.activeSelf));
        Assert.Equal("Rally", Hand.PlayCardHandlerList[1].Name.text);

        Run("state MAIN_MENU", "wait 0.5");
        Play(null);
        Assert.False(Panel.GearPanelLeftHanded.gameObject.activeInHierarchy);
        Assert.False(Panel.GearPanelRightHanded.gameObject.activeInHierarchy);
    }

    [Fact]
    public void CardDraggedOntoACityShowsTargetsAppliesIsConsumedAndRefilledOrFliesBack()
    {
        Play(new[] { "Shield", "Shield", "Assault", "Bunker" });
        PlayCardHandler slot = Hand.PlayCardHandlerList[0];
        Vector3 home = slot.transform.localPosition;

        // Where it does not apply (a card for an own city on the enemy's), it flies back.
        Drag("PlayCardHandlerList0", At(Enemy), false);
        Assert.True(Own.IsSelected());
        Assert.False(Enemy.IsSelected());
        // Letting go over a city the card cannot target clears the highlight, applies nothing and
        // keeps three cards in the hand.
        Run("touch up 0 " + At(Enemy) + " PlayCardHandlerList0");
        Assert.False(Own.IsSelected());
        Run("wait 0.5");
        Assert.Equal(home, slot.transform.localPosition);
        Assert.Equal(3, Player.ActiveCards.Count);
        Assert.Null(Enemy.Data.CardDebuff);

        DragHand(0, At(Own));
        Assert.Same(Card("Shield"), Own.Data.CardBooster);
        Assert.Equal("3/4", Hand.CardCount.text);
        // The played card leaves the list and the next gear card is appended, so Shield, Shield,
        // Assault becomes Shield, Assault, Bunker.
        Assert.Equal(new[] { "Shield", "Assault", "Bunker" }, Player.ActiveCards.ConvertAll(_c => _c.Name));
        // The slot shows the played card until its use animation ends. After 1.5 s it holds Bunker
        // and is back at its home position.
        Assert.Equal("Shield", slot.Name.text);
        Run("wait 1.5");
        Assert.Equal("Bunker", slot.Name.text);
        Assert.Equal(home, slot.transform.localPosition);

        // During the cooldown a card flies back and stays in the hand.
        Vector3 home1 = Hand.PlayCardHandlerList[1].transform.localPosition;
        // A card dragged during the cooldown is refused: it flies home and the count stays at 3/4.
        DragHand(1, At(Own));
        Run("wait 0.5");
        Assert.Equal(home1, Hand.PlayCardHandlerList[1].transform.localPosition);
        Assert.Equal("3/4", Hand.CardCount.text);
        Assert.Same(Card("Shield"), Own.Data.CardBooster);
    }

    [Fact]
    public void CardsChangeTheCityStatsForTheirDurationAndTheCityShowsThem()
    {
        Play(new[] { "Jammer", "Bunker" });
        DragHand(0, At(Enemy));
        // Jammer sets the enemy's line speed to 1.5, and the speed goes back to 3 when the card
        // ends.
        Assert.Same(Card("Jammer"), Enemy.Data.CardDebuff);
        Assert.Equal(1.5f, Enemy.Data.LineSpeed);
        // Clears the cooldown the Jammer started, so the second card can be played at once.
        Player.Data.ResetCoolDown();
        DragHand(1, At(Own));
        Assert.Equal(75, Own.Data.Space);
        Run("wait 0.1");
        Assert.True(Enemy.NodeUI.DebuffIcon.activeSelf);
        Assert.True(Own.NodeUI.UpgradeIcon.activeSelf);

        // After 15 s the Jammer has run out, and its progress bar and icon are hidden.
        Run("wait 15");
        Assert.Null(Enemy.Data.CardDebuff);
        Assert.Equal(3f, Enemy.Data.LineSpeed);
        Assert.False(Enemy.NodeUI.DebuffIcon.activeSelf);
        Assert.False(Enemy.NodeUI.CardProgress.gameObject.activeSelf);
        // An upgrade without a duration lasts for the rest of the level.
        Assert.Equal(75, Own.Data.Space);
        Assert.True(Own.NodeUI.UpgradeIcon.activeSelf);
    }

    [Fact]
    public void AiWithGearPlaysItsCardsAndThePanelShowsThem()
    {
        Play(null, true);
        DragHandler shown = Panel.AiCards[0];
        // Checks every 0.5 s for at most 60 rounds, which is 30 s of play, until the AI's first
        // card shows.
        for (int i = 0; i < 60 && !shown.gameObject.activeSelf; i++)
            Run("wait 0.5");
        Assert.True(shown.gameObject.activeSelf);
        string card = shown.GetComponent<PlayCardHandler>().CardData.Name;
        Assert.False(shown.GetComponent<PlayCardHandler>().Interactive);
        InfoBar info = Panel.CardInfoPanels[0];
        // Barrier-destruction cards skip this check. Any other card shows its name in the colour
        // of the AI that owns the enemy city.
        if (Card(card).Effect != CardData.EffectEnum.BARRIER_DESTRUCTION)
        {
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal(card, info.Text.text);
            Assert.Equal(GraphicManager.Instance.PlayerColors[Enemy.Owner.Id], info.Text.color);
        }
        Assert.False(Field.PlayerList[2].IsAllowedToUseCard());
        Run("wait 1.5");
        Assert.False(shown.gameObject.activeSelf);
    }

    [Fact]
    public void EditorAndTestPlayWithTheCardListPutDroppedCardsBackAndLevelCardsApplyOnLanding()
    {
        Run("state LEVEL_EDIT", "wait 0.5");
        Run("touch down 0 100 100 Player1", "touch move 0 600 540 Player1", "touch up 0 600 540");
        Run("touch down 0 100 100 Player2", "touch move 0 1320 540 Player2", "touch up 0 1320 540", "wait 1");
        Run("call LevelEditor.OnCardSelectorSelection");
        Transform shield = Find<LevelEditor>().Cards.transform.Find("Shield");
        Vector3 home = shield.localPosition;
        Drag("Cards/Shield", "600 540");
        Drag("Cards/Jammer", OPEN);
        Run("wait 0.5");
        Assert.Equal(home, shield.localPosition);
        Assert.Same(Card("Shield"), Own.Data.CardBooster);
        Assert.All(Field.CityList, _c => Assert.Null(_c.Data.CardDebuff));

        // The test play loads the level with the city's card, which applies when the city lands.
        Run("set LevelEditor.TestWithBoosterButton.isOn true", "call LevelEditor.OnTestLevel", "wait 0.1");
        Assert.Null(Own.Data.CardBooster);
        Run("wait 1");
        Assert.Same(Card("Shield"), Own.Data.CardBooster);
        Assert.Equal(1.5f, Own.Data.Defense);
        Assert.True(Panel.CardsList.activeSelf);

        Transform overdrive = Panel.CardsList.transform.Find("Overdrive");
        home = overdrive.localPosition;
        Drag("CardsList/Overdrive", "600 540");
        Run("wait 0.5");
        Assert.Same(Card("Overdrive"), Own.Data.CardBooster);
        Assert.Equal(home, overdrive.localPosition);
        Assert.True(Player.Data.IsAllowedToUseCard());
    }

    // Dropped on the open playfield: cards for one city or barrier are refused, the others apply
    // to every city that takes them or blow up the barriers.
    [Theory]
    [InlineData("Shield", false)]
    [InlineData("Jammer", false)]
    [InlineData("Breach", false)]
    [InlineData("Annex", true)]
    [InlineData("Rally", true)]
    [InlineData("Demolition", true)]
    public void PlayfieldDropFollowsTheCardsTarget(string _card, bool _applies)
    {
        Play(new[] { _card, "Shield", "Shield", "Assault" });
        PlayCardHandler slot = Hand.PlayCardHandlerList[0];
        // Gives the slot straight to the playfield's drop handler instead of dragging it.
        Field.OnDroppedTrigger(slot.gameObject);
        Run("wait 1");
        // A card that applies leaves the hand and starts the cooldown. A refused card stays in the
        // hand and leaves the player free to play.
        Assert.Equal(_applies, !Player.ActiveCards.Contains(Card(_card)));
        Assert.Equal(_applies, !Player.Data.IsAllowedToUseCard());
        Assert.Equal(_applies && _card == "Demolition", !Field.BarrierList[0].IsActive());
        foreach (City city in Field.CityList)
        {
            NodeData data = city.Data;
            // Rally is expected on every city and Annex only on cities with a neutral owner, in
            // any of the three card slots.
            bool taken = _card == "Rally" || (_card == "Annex" && city.Owner.IsNeutral());
            Assert.Equal(_applies && taken, new[] { data.CardUpgrade, data.CardBooster, data.CardDebuff }.Contains(Card(_card)));
        }

        // A drop that was already taken is not played again.
        if (_applies)
        {
            Player.Data.ResetCoolDown();
            // The same slot is dropped again after the cooldown is cleared; a count still at 3/4
            // shows the card was not used twice.
            Field.OnDroppedTrigger(slot.gameObject);
            Assert.Equal("3/4", Hand.CardCount.text);
        }
    }

    [Fact]
    public void CooldownRunsTenSecondsOfPlayOnly()
    {
        Play(new[] { "Shield", "Shield", "Shield", "Shield" });
        DragHand(0, At(Own));
        // After 5 s of play and 10 s paused, the timer still reads about 5, so paused time does
        // not count toward the ten seconds.
        Run("wait 5", "state PAUSED", "wait 10", "state PLAYING");
        Assert.InRange(Player.Data.CardCoolDownTimer, 4.8f, 5.1f);
        DragHand(1, At(Own));
        // This play, with 5 s of cooldown left, is refused: the hand and the deck still hold 3 of
        // the 4 cards.
        Assert.Equal(3, Player.ActiveCards.Count + Player.CurrentCards.Count);
        Run("wait 5.2");
        DragHand(1, At(Own));
        Assert.Equal(2, Player.ActiveCards.Count + Player.CurrentCards.Count);
    }

    [Fact]
    public void HandIsNotRefilledOnceTheDeckRunsOut()
    {
        Play(new[] { "Shield", "Shield", "Shield", "Assault" });
        DragHand(0, At(Own));
        Run("wait 1.5");
        Assert.Equal("Assault", Hand.PlayCardHandlerList[0].Name.text);
        Player.Data.ResetCoolDown();
        // Nothing is left to draw, so after this play the hand holds two cards and the count reads
        // 2/4.
        DragHand(1, At(Own));
        Assert.Equal("2/4", Hand.CardCount.text);
        Assert.Empty(Player.CurrentCards);
        Assert.Equal(2, Player.ActiveCards.Count);
        Run("wait 1.5");
        // With no card to draw, the emptied slot is hidden and holds no card, while slot 2 is left
        // as it was.
        Assert.False(Hand.PlayCardHandlerList[1].gameObject.activeSelf);
        Assert.Null(Hand.PlayCardHandlerList[1].CardData);
        Assert.True(Hand.PlayCardHandlerList[2].gameObject.activeSelf);

        // Two cards played within one use animation each empty their own slot.
        Player.Data.ResetCoolDown();
        DragHand(0, At(Own));
        Player.Data.ResetCoolDown();
        DragHand(2, At(Own));
        Run("wait 1.5");
        Assert.All(Hand.PlayCardHandlerList, _h => Assert.False(_h.gameObject.activeSelf));
    }

    [Fact]
    public void ConsumingACardThatIsNotInTheHandIsAnError()
    {
        Play(new[] { "Shield", "Shield", "Shield", "Shield" });
        PlayCardHandler notInHand = Panel.CardsList.GetComponentInChildren<PlayCardHandler>(true);
        // This card is not in the hand, so the call throws. The asserts then expect no card
        // removed and no cooldown started.
        Assert.Throws<ApplicationException>(() => Player.ConsumeCard(notInHand));
        Assert.Equal(4, Player.ActiveCards.Count + Player.CurrentCards.Count);
        Assert.True(Player.Data.IsAllowedToUseCard());
    }
}
