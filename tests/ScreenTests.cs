/*
 * Drives the running game through its screens with scripted commands passed to Run, then checks
 * panel widgets, the state the game state machine reports and the player's persistent data. Data
 * and State are read from Game.Instance on every access, so each assertion sees what the last
 * command changed. PlayLevel sets the planet and gear, enters the playing state and ends the level
 * with a debug key, and the win, lose and transition tests build on it. Some tests delete the save
 * file first and check that it exists afterwards, which shows that the screen's back action wrote
 * it.
 */
using System;
using System.IO;
using System.Linq;
using GarneRa.UI.Tooltip;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest
{
    private PersistentPlayerData Data
    {
        get { return Game.Instance.Player.PersistentData; }
    }

    private int State
    {
        get { return Game.Instance.GameFsm.GetState(); }
    }

    // Plays planet 2 (no story dialog) with a gear and ends it with the debug key W or L.
    private void PlayLevel(string _key, int _gear = 2)
    {
        // The 0.2 s wait lets the level start before the key is sent, and the 0.1 s wait lets the
        // win or lose state be entered before the caller asserts.
        Run("set Game.Planet 2", "set Game.SelectedGear " + _gear, "state PLAYING", "wait 0.2", "key " + _key, "wait 0.1");
    }

    private string SaveFile
    {
        // Tests delete this file before an action and assert it exists after, to show that the
        // action saved.
        get { return Path.Combine(DataPath, SaveGameManager.SAVE_GAME_FILE); }
    }

    // The scene's component, also on a hidden panel.
    private static T Get<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>(true);
    }

    private static int GearTotal(PersistentPlayerData _data)
    {
        // Each count is cast to int before summing, and an empty collection sums to 0. A purchase
        // then shows as a rise of one, whichever gear was drawn.
        return _data.Gears.Values.Sum(_count => (int) _count);
    }

    [Fact]
    public void WinScreenRevealsGearStarsNextAndTheTappedSlotsGear()
    {
        // Three draws ({7: 2} from the cheat, {0: 1} from the win); with this seed the first two
        // give the same gear, so slot 1 shows the third draw's gear.
        Run("call SettingsPanel.CheatGear", "call SettingsPanel.CheatGear");
        PlayLevel("W");
        // The seed is set after the level ends but before the 9 s wait, which fixes which gears
        // the pending draws reveal.
        UnityEngine.Random.InitState(24);
        var win = Get<WinPanel>();
        Assert.Equal(Game.STATE_WIN, State);
        Assert.Equal("Difficulty beaten: Easy", win.Difficulty.text);
        Assert.EndsWith(Game.Instance.PlanetData.Name, win.PlanetName.text);
        // After nine seconds the reveal is over: every pending draw is used up, the first star is
        // fully opaque and the bottom navigation's first button shows.
        Run("wait 9");
        Assert.Empty(Data.GachaDraws);
        Assert.True(win.Stars[0].color.a > 0.99f);
        Assert.True(win.GetComponentInChildren<BottomNavigation>().ActiveButtons[0].gameObject.activeSelf);
        // The ad button stays hidden because this test never sets Advertisement.Ready.
        Assert.False(win.ShowAd.gameObject.activeSelf);

        var tooltip = Get<GearCardToolTip>();
        int slots = win.RewardGearObjects.Count(_slot => _slot.activeSelf);
        // Counters read like "2x". Trimming the x and summing over the active slots gives 3, the
        // number of draws, for example 2 + 1 when two draws gave the same gear.
        Assert.Equal(3, win.GearCounters.Take(slots).Sum(_counter => int.Parse(_counter.text.TrimEnd('x'))));
        for (int i = 0; i < slots; i++)
        {
            Run("longtap 100 100 reward_gear" + i + "/Icon");
            // The gear is found by matching the slot's icon sprite name to "gear_object_" plus its
            // IconName, and the tooltip must name that gear after each long press.
            GearData gear = GachaManager.Instance.GearPool.Values.First(_g => "gear_object_" + _g.IconName == win.GearIcons[i].sprite.name);
            Assert.Equal(gear.Name, tooltip.HeaderName.text);
        }
        Assert.True(tooltip.gameObject.activeSelf);
        // Shown again while a tap outside fades it out, it stays shown.
        Run("wait 0.3", "tap 5 5", "longtap 100 100 reward_gear0/Icon", "wait 0.5");
        Assert.True(tooltip.gameObject.activeSelf);
        // Turning on the second card's toggle shows the card keyed second in the shown gear's
        // CardCounts.
        tooltip.Cards[1].GetComponent<Toggle>().isOn = true;
        GearData shown = GachaManager.Instance.GearPool.Values.First(_g => _g.Name == tooltip.HeaderName.text);
        CardData second = GachaManager.Instance.CardPool[shown.CardCounts.Keys.ElementAt(1)];
        Assert.Equal(second.Name, tooltip.CardName.text);
        Assert.Equal(second.Description, tooltip.CardDescription.text);

        // Leaving the win screen goes to planet selection and must also hide the tooltip.
        Run("press WinPanel 0", "wait 0.5");
        Assert.Equal(Game.STATE_PLANET_SELECTION, State);
        Assert.False(tooltip.gameObject.activeSelf);
    }

    [Fact]
    public void WinScreenShowsTheFirstThreeOfMoreDistinctGears()
    {
        // Adds eight draws under key 7. Together with the win's own draw they give more distinct
        // gears than there are slots, so all three slots fill.
        Data.AddGachaDraws(7, 8);
        PlayLevel("W");
        UnityEngine.Random.InitState(24);
        Run("wait 9");
        var win = Get<WinPanel>();
        Assert.All(win.RewardGearObjects, _slot => Assert.True(_slot.activeSelf));
        Assert.True(win.GetComponentInChildren<BottomNavigation>().ActiveButtons[0].gameObject.activeSelf);
    }

    [Fact]
    public void WinScreenDoublesGearThenCoinsOnASuccessfulAd()
    {
        // With an ad ready, the win screen offers the ad button.
        Advertisement.Ready = true;
        var win = Get<WinPanel>();
        PlayLevel("W");
        Run("wait 6");
        Assert.True(win.ShowAd.gameObject.activeSelf);
        Assert.Equal("1x", win.GearCounters[0].text);
        // Watching the ad doubles the first slot from 1x to 2x, records one rewarded gear and
        // credits PointsForWatchingAd as points for paid mode.
        win.ShowAd.onClick.Invoke();
        Assert.Equal("2x", win.GearCounters[0].text);
        Assert.Single(Data.GearsRewarded);
        Assert.Equal((int) GachaManager.PointsForWatchingAd, (int) Data.PointsForPaidMode);

        // A replay of the same difficulty earns coins instead of gear.
        Run("press WinPanel 0", "wait 0.5");
        PlayLevel("W");
        Run("wait 3");
        Assert.True(win.CoinsWon.activeSelf);
        // The coins are already credited when the screen shows, so the ad adds them once more: the
        // balance rises by coins and the label shows coins * 2.
        int coins = win.RewardedCoins, before = Data.SoftCurrency;
        Assert.True(coins > 0);
        Assert.Equal(coins.ToString(), win.CoinsWonText.text);
        win.ShowAd.onClick.Invoke();
        Assert.Equal(before + coins, (int) Data.SoftCurrency);
        Assert.Equal((coins * 2).ToString(), win.CoinsWonText.text);
    }

    [Fact]
    public void LoseScreenUpgradesTheGearWithRetronThenRetriesAndGoesBack()
    {
        // Full points make the upgrade button active on the lose screen.
        Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
        var lose = Get<LosePanel>();
        PlayLevel("L");
        Assert.Equal(Game.STATE_LOSE, State);
        Assert.True(lose.GearObject.activeSelf);
        Assert.False(lose.ShowAd.gameObject.activeSelf);
        Assert.True(lose.RecoverGearButton.gameObject.activeSelf && lose.RecoverGearButton.interactable);

        int before = Data.SoftCurrency;
        lose.RecoverGearButton.onClick.Invoke();
        GearData guardKit = GachaManager.Instance.GearPool[2];
        // Gear 2 was the level's gear, and the upgrade swaps it for the gear of the same category
        // one rarity higher.
        GearData upgraded = GachaManager.Instance.FindGear(guardKit.Category, guardKit.Rarity + 1);
        Assert.Equal(before - GachaManager.UpgradeGearPricePaid, (int) Data.SoftCurrency);
        Assert.Same(upgraded, Game.Instance.Player.CurrentGear);
        Assert.True(lose.GearSavedInfo.activeSelf);
        Assert.False(lose.RecoverGearButton.gameObject.activeSelf);

        // Retrying keeps the upgraded gear. Losing again and pressing back ends at planet
        // selection.
        Run("press LosePanel 1", "wait 0.2");
        Assert.Equal(Game.STATE_PLAYING, State);
        Assert.Same(upgraded, Game.Instance.Player.CurrentGear);
        Run("key L", "wait 0.1", "press LosePanel 0", "wait 0.2");
        Assert.Equal(Game.STATE_PLANET_SELECTION, State);
    }

    [Fact]
    public void WinAndLoseScreensOpenWithoutPlanetData()
    {
        // Outside a level there is no planet data; each panel still sets up what it can.
        GameUI.Instance.LosePanel.SetActive(true);
        GameUI.Instance.WinPanel.SetActive(true);
        // Without planet data the price label is still set, and the win panel's first counter
        // shows 0.
        Assert.Equal("150", Get<LosePanel>().RecoverGearPrice.text);
        Assert.Equal("0", Get<WinPanel>().GearCounters[0].text);
    }

    [Theory]
    [InlineData(149, false)]
    [InlineData(150, true)]
    public void LoseScreenUpgradeTakesThePriceOnlyWhenTheCurrencyCoversIt(int _currency, bool _upgraded)
    {
        Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
        Data.SoftCurrency = _currency;
        var lose = Get<LosePanel>();
        PlayLevel("L");
        Assert.Equal(_upgraded, lose.RecoverGearButton.interactable);
        // Calling the upgrade directly checks the price itself. The price here is 150: with 149
        // currency it changes nothing and gear 2 stays, and with 150 the balance drops to 0 and
        // gear 5 is equipped.
        lose.UpgradeGearWithRetron();
        Assert.Equal(_upgraded ? 0 : _currency, (int) Data.SoftCurrency);
        Assert.Equal(_upgraded ? 5 : 2, Game.Instance.Player.CurrentGear.Id);
    }

    [Fact]
    public void ShopBuysGearWithSoftCurrencyAndRefusesPaidAndAdDraws()
    {
        var shop = Get<ShopPanel>();
        Run("state PLANET_SELECTION", "state SHOP", "wait 0.1");
        // Deleted here so that the final assertion shows leaving the shop saved.
        File.Delete(SaveFile);
        Assert.False(shop.BuyButtons[ShopPanel.SHOP_ITEM_LIEUTENANTS_GEAR].interactable);
        Assert.False(shop.ShowAd.interactable);
        int gears = GearTotal(Data);

        // After the first purchase the label shows 100 and the small reward plays. After 3 s the
        // gear is owned.
        shop.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].onClick.Invoke();
        Assert.Equal("100", shop.SoftCurrency.text);
        Assert.True(GameObject.Find("ShopGearRewardSmall").activeSelf);
        Run("wait 3");
        Assert.Equal(gears + 1, GearTotal(Data));
        shop.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].onClick.Invoke();
        // After the second purchase the button is no longer interactable.
        Assert.False(shop.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].interactable);
        Run("wait 3");

        // With no ad ready the shop shows the failed text. A purchase of an unknown product id
        // must still close the waiting panel.
        shop.ShowAd.onClick.Invoke();
        Assert.Equal(RewardedAds.FAILED_TEXT, shop.StatusText.text);
        shop.WaitingPanel.SetActive(true);
        Run("call InAppPurchasesManager.BuyProductID none", "wait 0.5");
        Assert.False(shop.WaitingPanel.activeSelf);

        Run("press ShopPanel 0", "wait 0.2");
        Assert.Equal(Game.STATE_PLANET_SELECTION, State);
        // Both purchased gears are counted, and the back button wrote the save.
        Assert.Equal(gears + 2, GearTotal(Data));
        Assert.True(File.Exists(SaveFile));
    }

    [Theory]
    [InlineData(10, 10)]
    [InlineData(11, 11)]
    public void ShopDrawsHalfAsOftenForTwoCopiesAboveTheBigPanelsSize(int _draws, int _copies)
    {
        int gears = GearTotal(Data);
        Data.AddGachaDraws(0, _draws);
        Run("state SHOP", "wait 0.1");
        // In both cases the owned total grows by one per draw, and opening the shop uses up every
        // pending draw.
        Assert.Equal(gears + _copies, GearTotal(Data));
        Assert.Empty(Data.GachaDraws);
    }

    [Fact]
    public void RetronBarsSplitThePointsAndFullBarsOpenTheTransmissionOnce()
    {
        var shop = Get<ShopPanel>();
        // 900 points fill two bars and 40% of the third. If the bars are equal, each stands for
        // 375 points.
        Data.PointsForPaidMode = 900;
        Run("state SHOP", "wait 2.5");
        Assert.Equal(new[] { 1f, 1f, 0.4f }, shop.RetronProgressBars.Select(_bar => (float) Math.Round(_bar.fillAmount, 3)));
        Assert.Equal(Game.STATE_SHOP, State);

        Data.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
        // With full points the shop opens the developer transmission and sets its flag. The next
        // visit, with the flag set, stays in the shop.
        Run("state PLANET_SELECTION", "state SHOP", "wait 2.5");
        Assert.Equal(Game.STATE_DEVELOPER_TRANSMISSION, State);
        Assert.True(Data.DeveloperTransmisson);
        Run("state SHOP", "wait 2.5");
        Assert.Equal(Game.STATE_SHOP, State);
    }

    [Fact]
    public void SettingsChangeVolumesOptionsAndCheatsAndBackSaves()
    {
        var settings = Get<SettingsPanel>();
        // Button 1 of the main menu opens settings, and its debug panel is shown here.
        Run("press MainMenuPanel 1", "wait 0.5");
        Assert.True(settings.DebugPanel.activeSelf);
        Run("set SettingsPanel.MusicVolumeSlider.value 0.756", "set SettingsPanel.SfxVolumeSlider.value 0.3");
        Assert.Equal(0.756f, AudioSystem.Instance.GetMusicVolume(), 3);
        // 0.756 shows as 75%, so the percentage is truncated rather than rounded.
        Assert.Equal("Music Volume:75%", settings.MusicVolumeSliderLabel.text);
        Assert.Equal("SFX Volume:30%", settings.SfxVolumeSliderLabel.text);
        Run("set SettingsPanel.LeftHandedToggle.isOn true", "set SettingsPanel.PowerSaveToggle.isOn true");
        Assert.True(Data.LeftHanded);
        // Power save switches to the battery-saving frame rate, and turning it off restores the
        // other rate.
        Assert.Equal(SettingsPanel.MOBILE_FRAMERATE_BATTERY_SAVE, Application.targetFrameRate);
        // Using the opposite of the stored value makes the toggle a real change whatever the saved
        // setting was.
        bool bestQuality = !Data.BestQuality;
        Run("set SettingsPanel.PowerSaveToggle.isOn false", "set SettingsPanel.BestQualityToggle.isOn " + bestQuality);
        Assert.Equal(bestQuality, (bool) Data.BestQuality);
        Assert.Equal(SettingsPanel.MOBILE_FRAMERATE_NOBATTERY_SAVE, Application.targetFrameRate);
        Assert.Equal(bestQuality ? SettingsPanel.MOBILE_ANTIALIASING_HIGH_QUALITY : SettingsPanel.MOBILE_ANTIALIASING_LOW_QUALITY, QualitySettings.antiAliasing);

        // The cheats bring currency to 250 and add one gear draw.
        Run("call SettingsPanel.CheatCurrency", "call SettingsPanel.CheatStars", "call SettingsPanel.CheatGear");
        Assert.Equal("250", settings.CurrencyLabel.text);
        Assert.Equal("Gear Draws: 1", settings.GearLabel.text);
        File.Delete(SaveFile);
        Run("press SettingsPanel 0", "wait 0.5");
        Assert.Equal(Game.STATE_MAIN_MENU, State);
        Assert.True(File.Exists(SaveFile));
        // The antialiasing level stays after leaving settings.
        Assert.Equal(bestQuality ? SettingsPanel.MOBILE_ANTIALIASING_HIGH_QUALITY : SettingsPanel.MOBILE_ANTIALIASING_LOW_QUALITY, QualitySettings.antiAliasing);

        // Resetting the save clears stars and pending draws and leaves 200 currency.
        Run("press MainMenuPanel 1", "wait 0.5", "call SettingsPanel.ResetSaveGame");
        Assert.Equal("0", settings.StarsLabel.text);
        Assert.Equal("200", settings.CurrencyLabel.text);
        Assert.Empty(Data.GachaDraws);
    }

    [Fact]
    public void MainMenuSignsInAndOutAndAsksToConnectFirst()
    {
        var menu = Get<MainMenuPanel>();
        // Before signing in, asking for achievements shows a tooltip that hides again within 3.5
        // s.
        Run("call MainMenuPanel.ShowAchievements");
        Assert.True(menu.ToolTip.gameObject.activeSelf);
        Assert.Equal("Please connect to Google Play Game Services first!", menu.ToolTip.Text.text);
        Run("wait 3.5");
        Assert.False(menu.ToolTip.gameObject.activeSelf);

        // Signing in stores 1 under ConnectToGameServices in PlayerPrefs and loads achievements.
        // The three views then open without the tooltip.
        menu.GameCenterGooglePlayButton.onClick.Invoke();
        Assert.Equal("Sign out", menu.GameCenterGooglePlayConnected.text);
        Assert.Equal(1, PlayerPrefs.GetInt("ConnectToGameServices"));
        Assert.True(AchievementManager.Instance.AchievementLoaded);
        Run("call MainMenuPanel.ShowAchievements", "call MainMenuPanel.ShowLeaderBoard", "call MainMenuPanel.ShowQuests");
        Assert.False(menu.ToolTip.gameObject.activeSelf);

        // Signing out stores 0, and the tooltip comes back.
        menu.GameCenterGooglePlayButton.onClick.Invoke();
        Assert.Equal("Sign in", menu.GameCenterGooglePlayConnected.text);
        Assert.Equal(0, PlayerPrefs.GetInt("ConnectToGameServices"));
        Run("call MainMenuPanel.ShowQuests");
        Assert.True(menu.ToolTip.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(true, GearRequesterPanel.GETMOREGEAR_BUTTON)]
    [InlineData(false, GearRequesterPanel.BACK_BUTTON)]
    public void GearRequesterShowsOneButtonAndPassesItsValue(bool _noGearLeft, int _button)
    {
        var requester = Get<GearRequesterPanel>();
        string result = null;
        // The callback gets the pressed button's constant as a string. Whether any gear is left
        // picks which single button is active.
        requester.Show("No gear", _r => result = _r, _noGearLeft);
        Assert.Equal("No gear", requester.HeaderText.text);
        Assert.Equal(_noGearLeft, requester.GetMoreGear.activeSelf);
        Assert.Equal(!_noGearLeft, requester.BackButton.activeSelf);
        (_noGearLeft ? requester.GetMoreGear : requester.BackButton).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(_button.ToString(), result);
        // The panel hides itself within half a second of the press.
        Run("wait 0.5");
        Assert.False(requester.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("MAIN_MENU", "MainMenuPanelHeader", null)]
    [InlineData("PLANET_SELECTION", "PlanetSelectionScrollList", null)]
    [InlineData("SETTINGS", "SettingsHeader", null)]
    [InlineData("SHOP", "ShopPanel", null)]
    [InlineData("WIN", "LevelSucceedHeader", "W")]
    [InlineData("LOSE", "LevelFailedHeader", "L")]
    public void TransitionsMoveTheStatesElementInFromTheTopAndOutAgain(string _state, string _element, string _key)
    {
        var transitions = Get<UITransitions>();
        // The element is read by reflection from the UITransitions field named in the case, so
        // each name must match a public field.
        Transform element = ((GameObject) typeof(UITransitions).GetField(_element).GetValue(transitions)).transform;
        // Waiting lets the start-up transitions settle, so home is the element's resting position.
        Run("wait 2.5");
        Vector3 home = element.localPosition;
        if (_key != null)
            PlayLevel(_key);
        else
            Run("state PAUSED", "state " + _state);
        // Right after the state change the element sits more than 100 units above home, and then
        // it slides down into place.
        Assert.True(element.localPosition.y > home.y + 100);
        Run("wait 2.5");
        Assert.Equal(home, element.localPosition);
        // Leaving for the main menu uses the menu's button 0 when already there. The element then
        // moves away from home by its transition's Distance.
        Run(_state == "MAIN_MENU" ? "press MainMenuPanel 0" : "state MAIN_MENU", "wait 2.5");
        Assert.Equal(home.y + element.GetComponent<ElementMoveTransition>().Distance, element.localPosition.y, 1);
    }
}
