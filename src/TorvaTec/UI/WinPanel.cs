/*
 * Drives the victory screen. OnEnable resets the panel, records analytics and sets up star icons
 * that start fully transparent. It then schedules, after two seconds, one of two paths. If gacha
 * draws are pending, OpenGachaDraws turns them into gear, consumes the stored draws and plays the
 * reward subpanel; OnOpeningGachasDone then fills up to three gear slots. Otherwise the coin
 * reward flies in. Both paths end in ButtonsReady, which reveals navigation and the double-reward
 * ad button. A successful ad grants the reward a second time and can hand off to the
 * developer-transmission state. OnDisable saves player data and stops pending tweens.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using GarneRa;
using GarneRa.utility;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Gesture = HedgehogTeam.EasyTouch.Gesture;

namespace TorvaTec.UI
{
    public class WinPanel : MonoBehaviour
    {
        public Image[] Stars;
        public GameObject[] RewardGearObjects;
        public Image[] GearRarityFrames;
        public Image[] GearRarityColors;
        public Image[] GearIcons;
        public TextMeshProUGUI[] GearCounters;
        public TextMeshProUGUI GearInfo;
        public GameObject Root;
        public GameObject CoinsWon;
        public TextMeshProUGUI CoinsWonText;
        /// <summary>
        /// Set from outside before the panel is shown; it is reset to 0 in OnDisable.
        /// </summary>
        public int RewardedCoins { get; set; }

        public Button ShowAd;
        public RectTransform ShowAdRectTransform;

        public TextMeshProUGUI StatusText;
        public TextMeshProUGUI Difficulty;
        public TextMeshProUGUI PlanetName;

        private BottomNavigation m_bottomNavigation;
        private readonly System.Action[] m_buttonMethodsToInit = { Button_Next };

        private List<GearData> m_rewardedGears;
        private Vector3[] m_originalPositions;
        private Vector3 m_coinsOriginalPosition;
        /// <summary>
        /// Off-screen start point from which the coin display flies in.
        /// </summary>
        private readonly Vector3 m_coinsStartPosition = new Vector3(-540, -360, -1800);
        private readonly Vector3 m_rewardPanelPosition = new Vector3(0, -300, 0);
        /// <summary>
        /// Kept so OnDisable can finish them instead of leaving them pending.
        /// </summary>
        private Tween m_openingTween;
        private Tween m_starTween;

        private ShopGearReward m_showGearReward;
        /// <summary>
        /// Distinct drawn gear mapped to how many times it was drawn; m_rewardedGears keeps every
        /// draw, including repeats.
        /// </summary>
        private Dictionary<GearData, int> m_rewardedShowGears;

        /// <summary>
        /// Captured in Awake so the shifted ad button can be restored in OnDisable.
        /// </summary>
        private Vector3 m_showAdButtonOriginalPosition;

        public void UpdateShowAdButton()
        {
            bool pointsForTransmission =
                Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;

            // Show ad button only if an ad is ready and paid mode is still off
            var canShow = !Game.Instance.Playfield.Tutorial && (m_rewardedGears.Count > 0 || RewardedCoins > 0) &&
                          RewardedAds.Instance.AdsAvailable() && pointsForTransmission;

            ShowAd.gameObject.SetActive(canShow);
        }

        public void OnDoubleReward()
        {
            RewardedAds.Instance.ShowRewardedAd(RewardedAdCallback);
        }

        public void RewardedAdCallback(bool _success)
        {
            if (_success)
            {
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.SUCCESS_COLOR;

                ShowAd.gameObject.SetActive(false);

                // give reward: add points to gacha system
                // randomize key first for anti cheat
                GachaManager.PointsForWatchingAd.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForWatchingAd;

                StatusText.text = RewardedAds.GetSuccessText();

                if (m_rewardedGears.Count == 0) // no gacha: add soft currency
                {
                    // The coin reward is added a second time; the display shows double, so 50
                    // coins becomes "100".
                    Game.Instance.Player.PersistentData.SoftCurrency += RewardedCoins;
                    CoinsWonText.text = (RewardedCoins * 2).ToString();

                    CoinsWon.transform.DOPunchScale(Vector3.one, 0.25f, 10, 1);
                    MasterAudio.PlaySoundAndForget("ui_transition_burst");

                    CheckForDeveloperTransmission();
                }
                else // add rewarded gears
                {
                    foreach (var gear in m_rewardedGears)
                    {
                        // Each drawn gear is granted again, once per draw, so repeats are doubled
                        // too.
                        Game.Instance.Player.PersistentData.AddGearsRewarded(gear.Id);
                    }

                    for (var i = 0; i < RewardGearObjects.Length; i++)
                    {
                        var gearObj = RewardGearObjects[i];
                        if (!gearObj.activeSelf)
                            continue;

                        // Punches are staggered by 0.25 seconds per slot, with sound delayed to
                        // match.
                        gearObj.transform.DOPunchScale(Vector3.one, 0.25f, 10, 1).SetDelay(i * 0.25f);

                        var counter = GearCounters[i];
                        // Strips the "x" suffix, doubles the number and adds the suffix back: "3x"
                        // becomes "6x".
                        counter.text = int.Parse(counter.text.Replace('x', ' ').Trim()) * 2 + "x";

                        MasterAudio.PlaySoundAndForget("ui_transition_burst", 1, null, i * 0.25f);
                    }

                    CheckForDeveloperTransmission();
                }
            }
            else
            {
                UpdateShowAdButton(); // maybe another one is already ready at this point

                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.FAILED_COLOR;
                StatusText.text = RewardedAds.FAILED_TEXT;
            }
        }

        public static void Button_Next()
        {
            Game.Instance.SelectedGear = null;
            Game.Instance.DestroyPlayfield();
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
        }

        private void Awake()
        {
            // Awake runs before the first OnEnable, so the collections and stored positions exist
            // by the time they are used there.
            m_showAdButtonOriginalPosition = ShowAdRectTransform.localPosition;

            m_rewardedGears = new List<GearData>();
            m_rewardedShowGears = new Dictionary<GearData, int>();

            // Sized from GearCounters but filled from RewardGearObjects, so both arrays need at
            // least that many entries.
            m_originalPositions = new Vector3[GearCounters.Length];
            for (var i = 0; i < m_originalPositions.Length; i++)
            {
                m_originalPositions[i] = RewardGearObjects[i].transform.localPosition;
            }

            m_coinsOriginalPosition = CoinsWon.transform.localPosition;
        }

        private void Start()
        {
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.HideButtons();

            // The reward subpanel is loaded from Resources once, parented to this panel, hidden
            // and moved to its fixed position.
            if (m_showGearReward == null)
            {
                m_showGearReward =
                    Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/LevelGearReward",
                        transform, "LevelGearReward");
                m_showGearReward.transform.ResetItemTransform();
                m_showGearReward.gameObject.SetActive(false);
                m_showGearReward.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }
        }

        private void OnEnable()
        {
            m_rewardedShowGears.Clear();
            m_rewardedGears.Clear();

            // if more than 3, we can't show them all
            if (Game.Instance.Player.PersistentData.GachaDraws.Count > GearRarityFrames.Length)
                throw new System.ApplicationException("there should never be more than 3 open gacha draws!");

            EasyTouch.On_LongTapStart += OnLongTapStart;

            foreach (var counter in GearCounters)
            {
                // Set without the "x" suffix; SetRewardGear writes the real "Nx" value later.
                counter.text = "0";
            }

            CoinsWon.SetActive(false);

            bool pointsForTransmission =
                Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
            StatusText.gameObject.SetActive(!pointsForTransmission && !Game.Instance.Playfield.Tutorial);
            if (!pointsForTransmission)
            {
                StatusText.text = "Your rewards are automatically more than doubled now!";
            }

            // Resets the flag LosePanel's retry sets, so it does not carry over past a win.
            Game.Instance.Player.GearRecovered = false;
            // Stays hidden until ButtonsReady decides whether an ad can be offered.
            ShowAd.gameObject.SetActive(false);

            var planetData = Game.Instance.PlanetData;
            if (planetData == null)
                return;

            TrackLevelWon();
            SetPlanetName();

            var difficultyAchievedPreviously = 0;

            var playerData = Game.Instance.Player.PersistentData;
            if (playerData.LevelDifficulty.ContainsKey(planetData.Id))
            {
                // Stored difficulty index plus one gives the number of full stars: a stored 0
                // means only the first star is full.
                difficultyAchievedPreviously = (int)playerData.LevelDifficulty[planetData.Id] + 1;
            }

            for (var i = 0; i < 5; i++)
            {
                Stars[i].rectTransform.localScale = Vector2.one;
                Stars[i].gameObject.SetActive(i < planetData.Difficulties);
                // Stars become fully transparent at once so StarAnimation can fade them in.
                Stars[i].DOFade(0, 0);
            }

            // Null on the first enable, before Start runs; Start hides the buttons itself in that
            // case.
            if (m_bottomNavigation)
                m_bottomNavigation.HideButtons();

            for (var i = 0; i < planetData.Difficulties; i++)
            {
                Stars[i].sprite =
                    SpriteManager.Instance.GetSprite(i + 1 > difficultyAchievedPreviously
                        ? "starEmpty_icon"
                        : "starFull_icon");
            }

            Difficulty.text = "Difficulty beaten: " + Game.Instance.GetDifficultyText(Game.Instance.Difficulty);

            GearInfo.gameObject.SetActive(Game.Instance.Player.PersistentData.GachaDraws.Count > 0);
            HideGearRewards();

            if (Game.Instance.Player.PersistentData.GachaDraws.Count > 0)
            {
                // Only this call and the star animation are stored, so only they are stopped in
                // OnDisable.
                m_openingTween = DOVirtual.DelayedCall(2, OpenGachaDraws);
            }
            else
            {
                DOVirtual.DelayedCall(2, ShowCoinReward);
                m_starTween = DOVirtual.DelayedCall(2, StarAnimation);
            }
        }

        private void SetPlanetName()
        {
            var systemDatabase = Game.Instance.GetComponent<PlanetSystemDatabase>();
            var systemName = systemDatabase.SystemDatabase[Game.Instance.PlanetData.SystemOrGalaxy].Name;
            PlanetName.text = systemName + " " + Game.Instance.PlanetData.Name;
        }

        private void PositionDoubleRewardButton(int _rewardAmount)
        {
            // With zero or one slot the button stays at its original position.
            if (_rewardAmount > 1)
            {
                // Moves the button 80 units right per filled slot: three slots shift it by 240.
                var shiftedPosition = new Vector3(m_showAdButtonOriginalPosition.x + 80 * _rewardAmount,
                    m_showAdButtonOriginalPosition.y, m_showAdButtonOriginalPosition.z);
                ShowAdRectTransform.localPosition = shiftedPosition;
            }
        }

        private void TrackLevelWon()
        {
            var currentGearID = -1;
            if (Game.Instance.Player.CurrentGear != null)
                currentGearID = Game.Instance.Player.CurrentGear.Id;

            const string eventName = "WonLevel";
            var eventValues = new Dictionary<string, object>();
            eventValues.Add("level", Game.Instance.PlanetData.StoryName);
            eventValues.Add("gear", currentGearID);
            eventValues.Add("difficulty", Game.Instance.Difficulty);
            eventValues.Add("medals", Game.Instance.Player.PersistentData.NumStarsEarned);
            Analytics.CustomEvent(eventName, eventValues);

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "WonLevel", "Level", Game.Instance.Planet);
        }

        private void OnDisable()
        {
            // Saves whatever the screen granted, including ad rewards and consumed draws, when the
            // screen closes.
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);

            ShowAdRectTransform.localPosition = m_showAdButtonOriginalPosition;
            RewardedCoins = 0;

            EasyTouch.On_LongTapStart -= OnLongTapStart;

            var tooltip = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip;
            if (tooltip)
                tooltip.gameObject.SetActive(false);

            if (m_openingTween != null)
                m_openingTween.Kill(true);

            // Kill(true) completes the tween before killing it rather than just dropping it.
            if (m_starTween != null)
                m_starTween.Kill(true);
        }

        private void HideGearRewards()
        {
            foreach (var obj in RewardGearObjects)
            {
                obj.SetActive(false);
            }
        }

        private void StarAnimation()
        {
            var planetData = Game.Instance.PlanetData;
            if (planetData == null)
                return;

            var playerData = Game.Instance.Player.PersistentData;
            var difficultyAchievedPreviously = 0;
            if (playerData.LevelDifficulty.ContainsKey(planetData.Id))
            {
                difficultyAchievedPreviously = (int)playerData.LevelDifficulty[planetData.Id] + 1;
            }

            // Stars fade in 0.75 seconds apart. With three difficulties and two earned, star 1
            // fades at 0.75 s with a punch and a sound, and star 2 only fades at 1.5 s.
            for (var i = 0; i < planetData.Difficulties; i++)
            {
                Stars[i].DOFade(1, 0.25f).SetDelay(i * 0.75f);

                if (i + 1 <= difficultyAchievedPreviously)
                {
                    Stars[i].transform.DOPunchScale(Vector3.one * 1.25f, 0.5f, 15, 1).SetDelay(i * 0.75f);
                    MasterAudio.PlaySoundAndForget("ui_booster_appear", 1, null, i * 0.75f);
                }
            }
        }

        private void OnLongTapStart(Gesture _gesture)
        {
            if (!_gesture.IsOverUIElement())
                return;

            if (_gesture.pickedUIElement == null)
                return;

            var reward = _gesture.pickedUIElement.transform.parent;
            if (reward == null)
                return;

            // Only a tap on a child of an object whose name contains "reward_gear" is handled.
            if (!reward.name.Contains("reward_gear"))
                return;

            // The first run of digits in the name is the slot index, so "reward_gear2" gives 2.
            var indexString = Regex.Match(reward.name, @"\d+").Value;
            int index;
            if (!int.TryParse(indexString, out index))
                return;

            // The keys are listed in the same enumeration order OnOpeningGachasDone used to fill
            // the slots, so the index points at the gear shown in that slot.
            var gear = new List<GearData>(m_rewardedShowGears.Keys)[index];
            if (gear == null)
                return;

            GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>().GearCardToolTip.Show(gear,
                reward.transform.position);
        }

        private void ShowCoinReward()
        {
            CoinsWon.SetActive(true);
            CoinsWonText.text = RewardedCoins.ToString();

            CoinsWon.transform.localPosition = m_coinsStartPosition;
            // Navigation and the ad button are revealed only after the coin fly-in finishes.
            CoinsWon.transform.DOLocalMove(m_coinsOriginalPosition, 0.5f).SetEase(Ease.OutBounce).OnComplete(ButtonsReady);
            MasterAudio.PlaySoundAndForget("node_land_impact");
        }

        private void ButtonsReady()
        {
            UpdateShowAdButton();
            m_bottomNavigation.ShowButtons();
        }

        private void OpenGachaDraws()
        {
            if (Game.Instance.Player.PersistentData.GachaDraws.Count == 0)
            {
                ButtonsReady();
                return;
            }

            foreach (var draw in Game.Instance.Player.PersistentData.GachaDraws)
            {
                // Each entry maps a key to the number of draws for it.
                var rarity = draw.Key;
                var amount = draw.Value;
                for (var i = 0; i < amount; i++)
                {
                    GearData gear;

                    // Elite planets ignore the key and always draw from the elite pool with 4.
                    if (Game.Instance.PlanetData.Elite)
                    {
                        gear = GachaManager.Instance.DrawGacha(GachaManager.DRAW_ELITE, 4);
                    }
                    else
                    {
                        // Keys below 6 are passed as the second argument with 0 first; keys of 6
                        // and above are passed first with 0 second.
                        gear = rarity < 6
                            ? GachaManager.Instance.DrawGacha(0, rarity)
                            : GachaManager.Instance.DrawGacha(rarity, 0);
                    }

                    m_rewardedGears.Add(gear);

                    int count;
                    // Equal GearData keys share one slot and their count goes up.
                    if (m_rewardedShowGears.TryGetValue(gear, out count))
                        m_rewardedShowGears[gear]++;
                    else
                        m_rewardedShowGears.Add(gear, 1);
                }
            }

            Root.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            // Draws are removed only after all have been turned into gear, so reopening the panel
            // does not open them again.
            Game.Instance.Player.PersistentData.RemoveAllGachaDraws();

            m_showGearReward.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
            m_showGearReward.gameObject.SetActive(true);
            // The subpanel plays the reveal and then calls OnOpeningGachasDone.
            m_showGearReward.Init(m_rewardedShowGears, 0, OnOpeningGachasDone);
        }

        private void OnOpeningGachasDone()
        {
            var index = 0;
            foreach (var entry in m_rewardedShowGears)
            {
                // Slot order follows dictionary enumeration. Distinct gears beyond the slots are
                // given but not shown, as in the reward panel.
                if (index >= RewardGearObjects.Length)
                    break;
                SetRewardGear(entry.Key, entry.Value, index);
                index++;
            }

            // Shifts the ad button by the number of filled slots so it sits past the last one.
            PositionDoubleRewardButton(index);
            ButtonsReady();

            // Fades the main content back in after OpenGachaDraws faded it out for the reveal.
            Root.GetComponent<CanvasGroup>().DOFade(1, 0.5f);

            // Stars start a second after the slots appear; this replaces the star tween left unset
            // on the gacha path.
            m_starTween = DOVirtual.DelayedCall(1, StarAnimation);
        }

        private void SetRewardGear(GearData _gearData, int _count, int _index)
        {
            GearRarityFrames[_index].sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + _gearData.Rarity);
            GearIcons[_index].sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gearData.IconName);
            GearRarityColors[_index].sprite =
                SpriteManager.Instance.GetSprite("gear_object_" + _gearData.IconName + "_color");
            // Uses the same naming scheme as LosePanel: frame from rarity, icon and tinted overlay
            // from the icon name.
            GearRarityColors[_index].color = GraphicManager.Instance.RarityColors[_gearData.Rarity];

            GearIcons[_index].SetNativeSize();
            GearRarityFrames[_index].SetNativeSize();
            GearRarityColors[_index].SetNativeSize();

            GearCounters[_index].text = _count.ToString() + "x";

            RewardGearObjects[_index].SetActive(true);
        }

        private void CheckForDeveloperTransmission()
        {
            var doubleRewardReached =
                Game.Instance.Player.PersistentData.PointsForPaidMode >= GachaManager.NeededPointsForPaidMode;
            var transmissionCutScene = Game.Instance.Player.PersistentData.DeveloperTransmisson;
            // Switches state only on the first reward that reaches the threshold while the
            // DeveloperTransmisson flag is unset.
            if (!doubleRewardReached || transmissionCutScene)
                return;

            Game.Instance.DestroyPlayfield();
            Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
        }
    }
}
