/*
 * Drives the defeat screen. OnEnable fills the panel each time it is shown: planet name,
 * difficulty text, star icons and the lost gear's card. It also sends analytics and decides which
 * recovery offer to show. The first is a rewarded ad while paid-mode points are below
 * GachaManager.NeededPointsForPaidMode; the second is a soft-currency upgrade once that threshold
 * is reached. Both recovery routes end in UpgradeGear, which swaps the player's gear for one
 * rarity higher. The bottom navigation is wired in Start, and its retry button is re-shown on
 * every enable.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using HedgehogTeam.EasyTouch;
using GarneRa;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Gesture = HedgehogTeam.EasyTouch.Gesture;

namespace TorvaTec.UI
{
    public class LosePanel : MonoBehaviour
    {
        /// <summary>
        /// Index into the navigation's button arrays; 1 is the position of Button_Retry2 in
        /// m_buttonMethodsToInit.
        /// </summary>
        private const int RETRY_BUTTON = 1;

        public Image[] Stars;

        public GameObject GearObject;
        public Image GearRarityFrame;
        public Image GearIcon;
        public Image GearLostIcon;
        public Image GearRarityColor;
        public GameObject GearSavedInfo;

        public Button ShowAd;

        public Button RecoverGearButton;
        public TextMeshProUGUI RecoverGearPrice;

        public TextMeshProUGUI Difficulty;
        public TextMeshProUGUI StatusText;
        public TextMeshProUGUI PlanetName;

        private BottomNavigation m_navigation;
        [HideInInspector]
        private readonly System.Action[] m_buttonMethodsToInit = { Button_Back, Button_Retry2 };

        private void Awake()
        {
        }

        private void Start()
        {
            m_navigation = GetComponentInChildren<BottomNavigation>();

            // Start runs after the first OnEnable, so the ResetBottomNavigation call there is
            // skipped (m_navigation is still null) and this one covers the first showing.
            m_navigation.InitButtons(m_buttonMethodsToInit);
            ResetBottomNavigation();
        }

        private void OnEnable()
        {
            EasyTouch.On_LongTapStart += OnLongTapStart;

            // True while the player is still below the paid-mode threshold; it picks between the
            // ad offer and the currency-upgrade offer.
            var pointsForTransmission =
                Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
            RecoverGearPrice.text = GachaManager.UpgradeGearPricePaid.ToString();

            // The status line appears only once the threshold is reached and there is gear to
            // upgrade; the text below is only rewritten in that case.
            StatusText.gameObject.SetActive(!pointsForTransmission && Game.Instance.Player.CurrentGear != null);
            if (!pointsForTransmission)
            {
                StatusText.text = "Your can upgrade your gear with retron now!";
            }

            GearSavedInfo.SetActive(false);

            ResetBottomNavigation();

            SetGearImages();

            // Must be cleared before UpdateShowAdButton, which hides both offers while
            // GearRecovered is set.
            Game.Instance.Player.GearRecovered = false;
            UpdateShowAdButton();

            var planetData = Game.Instance.PlanetData;
            if (planetData == null)
                return;

            TrackLevelLost();
            SetPlanetName();

            var difficultyAchievedPreviously = 0;

            var playerData = Game.Instance.Player.PersistentData;
            if (playerData.LevelDifficulty.ContainsKey(planetData.Id))
            {
                // The stored value is a zero-based difficulty index, so adding 1 gives a star
                // count: a stored 1 means stars 0 and 1 are full and star 2 is empty.
                difficultyAchievedPreviously = (int)playerData.LevelDifficulty[planetData.Id] + 1;
            }

            for (var i = 0; i < 5; i++)
            {
                // Assumes Stars has at least five entries and the planet has no more than five
                // difficulties.
                Stars[i].gameObject.SetActive(i < planetData.Difficulties);
            }

            for (var i = 0; i < planetData.Difficulties; i++)
            {
                Stars[i].sprite = SpriteManager.Instance.GetSprite(i + 1 > difficultyAchievedPreviously
                    ? "starEmpty_icon"
                    : "starFull_icon");
            }

            Difficulty.text = "Difficulty lost: " + Game.Instance.GetDifficultyText(Game.Instance.Difficulty);
        }

        private void SetPlanetName()
        {
            var systemDatabase = Game.Instance.GetComponent<PlanetSystemDatabase>();
            var systemName = systemDatabase.SystemDatabase[Game.Instance.PlanetData.SystemOrGalaxy].Name;
            // Joined as "<system name> <planet name>", with the system looked up by the planet's
            // SystemOrGalaxy key.
            PlanetName.text = systemName + " " + Game.Instance.PlanetData.Name;
        }

        private void SetGearImages()
        {
            var currentGear = Game.Instance.Player.CurrentGear;

            // Tutorial runs hide the gear card even when the player has gear.
            if (currentGear == null || Game.Instance.Playfield.Tutorial)
            {
                GearObject.SetActive(false);
                return;
            }

            if (Game.Instance.Player.CurrentGear == null)
            {
                GearObject.SetActive(false);
                return;
            }

            GearObject.SetActive(true);

            // Sprite names are built from the gear's rarity and icon name; the tint comes from the
            // rarity colour table.
            GearRarityFrame.sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + currentGear.Rarity);
            GearIcon.sprite = SpriteManager.Instance.GetSprite("gear_object_" + currentGear.IconName);
            GearRarityColor.sprite =
                SpriteManager.Instance.GetSprite("gear_object_" + currentGear.IconName + "_color");
            GearRarityColor.color = GraphicManager.Instance.RarityColors[currentGear.Rarity];

            // Native size is reapplied after each sprite change so the image matches the new
            // sprite's dimensions.
            GearRarityFrame.SetNativeSize();
            GearIcon.SetNativeSize();
            GearRarityColor.SetNativeSize();
        }

        private void TrackLevelLost()
        {
            // -1 is sent when the player had no gear.
            var currentGearID = -1;
            if (Game.Instance.Player.CurrentGear != null)
                currentGearID = Game.Instance.Player.CurrentGear.Id;

            const string eventName = "LostLevel";
            var eventValues = new System.Collections.Generic.Dictionary<string, object>();
            eventValues.Add("level", Game.Instance.PlanetData.StoryName);
            eventValues.Add("gear", currentGearID);
            eventValues.Add("difficulty", Game.Instance.Difficulty);
            eventValues.Add("medals", Game.Instance.Player.PersistentData.NumStarsEarned);
            // The same loss is reported to both Unity Analytics and Google Analytics.
            Analytics.CustomEvent(eventName, eventValues);

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "LevelLost", "Level", Game.Instance.Planet);
        }

        private void OnDisable()
        {
            // Unsubscribing stops the static EasyTouch event from calling this panel while it is
            // hidden.
            EasyTouch.On_LongTapStart -= OnLongTapStart;

            // The tooltip belongs to the planet selection panel and is shared, so it is hidden
            // here to avoid leaving it open over the next screen.
            var tooltip = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip;
            if (tooltip)
                tooltip.gameObject.SetActive(false);
        }

        private void OnLongTapStart(Gesture _gesture)
        {
            if (!_gesture.IsOverUIElement())
                return;

            var gearObj = _gesture.pickedUIElement.transform.parent;
            if (gearObj == null)
                return;

            // Only a long tap on a child of the object named "gear" (the gear card) opens the
            // tooltip.
            if (gearObj.name != "gear")
                return;

            if (Game.Instance.Player.CurrentGear == null)
                return;

            GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip.Show(
                Game.Instance.Player.CurrentGear,
                gearObj.transform.position);
        }

        public void UpdateShowAdButton()
        {
            var pointsForTransmission =
                Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;

            // Gear qualifies for recovery only outside the tutorial, if it exists, has not been
            // recovered this showing, and has rarity below 4.
            var canBeMore = !Game.Instance.Playfield.Tutorial && Game.Instance.Player.CurrentGear != null &&
                            !Game.Instance.Player.GearRecovered && Game.Instance.Player.CurrentGear.Rarity < 4;
            // Show ad button only if an ad is ready and paid mode is still off
            ShowAd.gameObject.SetActive(canBeMore && RewardedAds.Instance.AdsAvailable() && pointsForTransmission);
            // Because pointsForTransmission is used with opposite signs here and on the ad button,
            // at most one of the two offers is visible.
            RecoverGearButton.gameObject.SetActive(!pointsForTransmission && canBeMore);
            // The button stays visible but cannot be pressed while the player cannot afford the
            // upgrade price.
            RecoverGearButton.interactable =
                Game.Instance.Player.PersistentData.SoftCurrency >= GachaManager.UpgradeGearPricePaid;
        }

        public void OnReclaimGear()
        {
            RewardedAds.Instance.ShowRewardedAd(OnRewardedAdCallback);
        }

        public static void Button_Back()
        {
            // Clearing SelectedGear before leaving means the next level starts without the lost
            // gear preselected.
            Game.Instance.SelectedGear = null;
            Game.Instance.DestroyPlayfield();
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
        }

        public static void Button_Retry2()
        {
            // Marks the gear as recovered so the retried run does not offer recovery again;
            // OnEnable clears the flag on the next defeat.
            Game.Instance.Player.GearRecovered = true;
            Game.Instance.DestroyPlayfield();
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_PLAYING);
        }

        public void OnRewardedAdCallback(bool _success)
        {
            if (_success)
            {
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.SUCCESS_COLOR;

                // give reward: add points to gacha system
                var playerData = Game.Instance.Player.PersistentData;
                // Watching the ad both upgrades the gear and adds progress points toward paid
                // mode.
                playerData.PointsForPaidMode += GachaManager.PointsForWatchingAd;
                StatusText.text = RewardedAds.GetSuccessText();
                ShowAd.gameObject.SetActive(false);

                // The upgrade happens before the transmission check, so it applies even if that
                // check leaves the playfield.
                UpgradeGear();
                CheckForDeveloperTransmission();
                // Saved after the possible state change so the new points and gear are persisted
                // either way.
                SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
            }
            else
            {
                // Re-evaluating lets the button come back if another ad became available.
                UpdateShowAdButton(); // maybe another one is already ready at this point

                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.FAILED_COLOR;
                StatusText.text = RewardedAds.FAILED_TEXT;
            }
        }

        public void UpgradeGearWithRetron()
        {
            if (Game.Instance.Player.PersistentData.SoftCurrency < GachaManager.UpgradeGearPricePaid)
                return;

            // The price is deducted before the upgrade, and the button is hidden so it cannot be
            // used twice.
            Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.UpgradeGearPricePaid;
            RecoverGearButton.gameObject.SetActive(false);

            UpgradeGear();
        }

        private void UpgradeGear()
        {
            var currentGear = Game.Instance.Player.CurrentGear;
            // Looks up gear of the same category one rarity higher; UpdateShowAdButton limits
            // offers to rarity below 4, which keeps this at 4 or less.
            Game.Instance.Player.CurrentGear = GachaManager.Instance.FindGear(currentGear.Category, currentGear.Rarity + 1);
            // SelectedGear is set to the upgraded gear so the retry uses it.
            Game.Instance.SelectedGear = Game.Instance.Player.CurrentGear;
            SetGearImages();
            GearSavedInfo.SetActive(true);
        }

        private void ResetBottomNavigation()
        {
            // Called from OnEnable before Start has fetched the navigation.
            if (m_navigation == null)
                return;

            m_navigation.ShowButtons();
            m_navigation.ActiveButtons[RETRY_BUTTON].gameObject.SetActive(true); // retry
            m_navigation.ButtonVisuals[RETRY_BUTTON].gameObject.SetActive(true); // visual
        }

        private void CheckForDeveloperTransmission()
        {
            var doubleRewardReached =
                Game.Instance.Player.PersistentData.PointsForPaidMode >= GachaManager.NeededPointsForPaidMode;
            var transmissionCutScene = Game.Instance.Player.PersistentData.DeveloperTransmisson;
            // Fires only the first time the points reach the threshold while the
            // DeveloperTransmisson flag is still unset.
            if (!doubleRewardReached || transmissionCutScene)
                return;

            Game.Instance.DestroyPlayfield();
            Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
        }
    }
}
