/*
 * Runs the shop screen, where gear draws are bought with soft currency, in-app purchases or a
 * rewarded ad. Each purchase first adds pending draws to the player's persistent data.
 * OpenGachaDraws turns all pending draws into gear through GachaManager, clears them, fades the
 * shop out and hands the results to one of two reward panels. When that panel reports back,
 * OnOpeningGachasDone restores the shop, animates the progress bars from the paid-mode points and
 * saves. OnEnable also opens any draws still pending, and a full bar can move the state machine to
 * the developer transmission state.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using GarneRa.utility;
using TMPro;

namespace TorvaTec.UI
{
    public class ShopPanel : MonoBehaviour
    {
        /// <summary>
        /// Minimum product count before SetIapProducts enables the two paid buy buttons.
        /// </summary>
        public const int EXPECTED_IAP_PRODUCTS = 2;

        /// <summary>
        /// Indexes into BuyButtons and Prices; they are also passed to the reward panels to say
        /// which item was bought.
        /// </summary>
        public const int SHOP_ITEM_BASIC_GEAR = 0;
        public const int SHOP_ITEM_LIEUTENANTS_GEAR = 1;
        public const int SHOP_ITEM_COMMANDERS_GEAR = 2;
        public const int SHOP_ITEM_ADVERTISEMENT_GEAR = 3;

        /// <summary>
        /// Seconds between polls of ad availability in Update.
        /// </summary>
        public const float AD_AVAILABLE_TIMER = 1.0f;
        public Button[] BuyButtons;

        public Button ShowAd;

        /// <summary>
        /// Points one progress bar represents; UpdateRetronBar fills the bars one after another in
        /// steps of this size.
        /// </summary>
        public ObscuredInt RetronBarFillValue = 375;
        public Product ProductLieutentantGear;
        public Product ProductCommandersGear;

        public GameObject Root;
        public TextMeshProUGUI SoftCurrency;
        public TextMeshProUGUI[] Prices;
        public TextMeshProUGUI StatusText;

        public GameObject WaitingPanel;
        public Image[] RetronProgressBars;


        private BottomNavigation m_bottomNavigation;
        private ShopGearReward m_showGearRewardSmall;
        private ShopGearReward m_showGearRewardBig;

        /// <summary>
        /// Anchored position of both reward panels, and the local position Start gives the bottom
        /// navigation.
        /// </summary>
        private readonly Vector3 m_rewardPanelPosition = new Vector3(150, 0, 0);
        private readonly Vector3 m_bottomNavigationPosition = new Vector3(600, -100, 0);

        private readonly Action[] m_buttonMethodsToInit =
        {
            Button_Back
        };

        /// <summary>
        /// Gear drawn by OpenGachaDraws mapped to its copy count; it holds one opening and is
        /// emptied in OnOpeningGachasDone and OnEnable.
        /// </summary>
        private Dictionary<GearData, int> m_rewardedGearList;
        private readonly List<GearData> m_removeList = new List<GearData>();

        /// <summary>
        /// Counts down in Update and restarts at AD_AVAILABLE_TIMER.
        /// </summary>
        private float m_adAvailableTimer;

        public void UpdateShowAdButton()
        {
            ShowAd.interactable = RewardedAds.Instance.AdsAvailable();
        }

        /// <summary>
        /// On success the ad button's component is disabled until OnOpeningGachasDone re-enables
        /// it, the ad's paid-mode points and draws are credited, and the draws open at once. On
        /// failure the button's interactable state is refreshed and a failure status is shown.
        /// </summary>
        public void RewardedAdCallback(bool _success)
        {
            if (_success)
            {
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.SUCCESS_COLOR;
                ShowAd.enabled = false;
                // RandomizeCryptoKey re-encrypts the obscured value under a fresh key; the value
                // read on the next line is unchanged.
                GachaManager.PointsForWatchingAd.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForWatchingAd;
                StatusText.text = RewardedAds.GetSuccessText();
                Game.Instance.Player.PersistentData.AddGachaDraws(GachaManager.DRAW_ADVERTISEMENT, GachaManager.AdvertisementGearGachas);
                OpenGachaDraws(SHOP_ITEM_ADVERTISEMENT_GEAR);
            }
            else
            {
                UpdateShowAdButton();
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.FAILED_COLOR;
                StatusText.text = RewardedAds.FAILED_TEXT;
            }
        }
        
        /// <summary>
        /// Static because m_buttonMethodsToInit is a field initializer and can only name static
        /// members; it returns to the last state without saving.
        /// </summary>
        public static void Button_Back()
        {
            MasterAudio.PlaySoundAndForget("ui_button_back", 1, null, 0.0f);
            Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
        }

        /// <summary>
        /// Registered with InAppPurchasesManager in Awake as the success callback. It matches the
        /// product id, adds pending draws under key 7 and paid-mode points, and opens the draws
        /// only if the shop root is active; otherwise they stay pending and OnEnable opens them
        /// later. The data is saved whether or not the id matched.
        /// </summary>
        private void PurchaseSuccess(Product _product)
        {
            HideWaitingPanel();

            if (_product.definition.id == "net.zalrenia.neowars_consumable_0")
            {
                Game.Instance.Player.PersistentData.AddGachaDraws(7, GachaManager.LieutenantsGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForLieutenantsPackage;

                if (Root.gameObject.activeSelf)
                {
                    OpenGachaDraws(SHOP_ITEM_LIEUTENANTS_GEAR);
                }
            }
            else if (_product.definition.id == "net.zalrenia.neowars_consumable_1")
            {
                Game.Instance.Player.PersistentData.AddGachaDraws(7, GachaManager.CommandersGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();

                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForCommanderPackage;

                if (Root.gameObject.activeSelf)
                {
                    OpenGachaDraws(SHOP_ITEM_COMMANDERS_GEAR);
                }
            }
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
        }

        private void PurchaseFailure(Product _product)
        {
            HideWaitingPanel();
        }

        /// <summary>
        /// The dictionary must exist before OnEnable clears it, and Awake runs first.
        /// </summary>
        private void Awake()
        {
            m_rewardedGearList = new Dictionary<GearData, int>();
            InAppPurchasesManager.Instance.SetActionCallbacks(PurchaseSuccess, PurchaseFailure);
        }

        private void Start()
        {
            // Start runs after the first OnEnable, so the bottom navigation is first found here;
            // later enables reinitialise it in OnEnable.
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.transform.localPosition = m_bottomNavigationPosition;
            m_bottomNavigation.ShowButtons();
        }

        public void OnBuyGearViaAds()
        {
            MasterAudio.PlaySoundAndForget("ui_button", 1, null, 0.0f);
            RewardedAds.Instance.ShowRewardedAd(RewardedAdCallback);
        }

        /// <summary>
        /// Spends the price, refreshes the label and disables the button once the remaining
        /// currency is below the price; with a price of 100, 150 drops to 50 and the button greys
        /// out. The draws are added under key 0.
        /// </summary>
        public void OnBuyGearWithSoftCurrency()
        {
            MasterAudio.PlaySoundAndForget("ui_button", 1, null, 0.0f);
            Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.BasicGearPrice;
            SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable =
                Game.Instance.Player.PersistentData.SoftCurrency >= GachaManager.BasicGearPrice;
            Game.Instance.Player.PersistentData.AddGachaDraws(0, GachaManager.BasicGearGachas);
            OpenGachaDraws(SHOP_ITEM_BASIC_GEAR);
        }

        /// <summary>
        /// Converts every pending draw into gear, whatever item was bought; _shopItem is only
        /// passed on to the reward panel. The reward panels it reads must already have been created
        /// by OnEnable.
        /// </summary>
        private void OpenGachaDraws(int _shopItem)
        {
            foreach (var pair in Game.Instance.Player.PersistentData.GachaDraws)
            {
                int rarity = pair.Key;
                int multiplyReward = 1;
                int amount = (int) pair.Value;
                // Above the big panel's capacity, half as many draws are made and each counts
                // twice. For example, 20 pending draws become 10 draws of 2 copies each, and 21
                // become 11 draws whose last counts once.
                if (pair.Value > m_showGearRewardBig.PanelSize)
                {
                    amount = ((int) pair.Value + 1) / 2;
                    multiplyReward = 2;
                }

                for (var i = 0; i < amount; i++)
                {
                    // copies is the part of pair.Value not yet covered by earlier iterations,
                    // capped at multiplyReward.
                    int copies = Mathf.Min(multiplyReward, (int) pair.Value - i * multiplyReward);
                    // Keys below 6 all go through the same soft-currency draw; from 6 up the key
                    // is passed as the rarity. Basic purchases add under key 0 and in-app packages
                    // under key 7.
                    GearData gear = rarity < 6
                        ? GachaManager.Instance.DrawGacha(0, GachaManager.SoftcurrencyGachaValue)
                        : GachaManager.Instance.DrawGacha(rarity, 0);
                    // Drawing the same gear again adds to its count rather than making a second
                    // entry.
                    if (m_rewardedGearList.ContainsKey(gear))
                    {
                        m_rewardedGearList[gear] += copies;
                    }
                    else
                    {
                        m_rewardedGearList.Add(gear, copies);
                    }
                }
            }

            // Pending draws are removed only after all have been converted, so OnEnable does not
            // open them again.
            Game.Instance.Player.PersistentData.RemoveAllGachaDraws();

            Root.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            if (m_bottomNavigation)
            {
                m_bottomNavigation.HideButtons();
            }

            // The small panel is used when the number of distinct gear entries fits in it and the
            // big panel otherwise; both report back to OnOpeningGachasDone.
            if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
            {
                m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardSmall.gameObject.SetActive(true);
                m_showGearRewardSmall.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
            }
            else
            {
                m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardBig.gameObject.SetActive(true);
                m_showGearRewardBig.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
            }
        }

        /// <summary>
        /// Undoes what OpenGachaDraws changed: re-enables the ad button, empties the reward list,
        /// fades the shop back in and shows the navigation. The save stores the data now that
        /// pending draws have been removed.
        /// </summary>
        private void OnOpeningGachasDone()
        {
            ShowAd.enabled = true;
            m_rewardedGearList.Clear();
            Root.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
            m_bottomNavigation.ShowButtons();
            UpdateShowAdButton();
            UpdateRetronBar();
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
        }

        private void CheckForGuaranteedRarities(int _shopItem, int[] _rarityCounts)
        {
            int amount = 0;
            int guaranteedRarity = 0;

            if (_shopItem == SHOP_ITEM_LIEUTENANTS_GEAR)
            {
                guaranteedRarity = (int) GachaManager.LieutenantsRarity;
                amount = (int) GachaManager.LieutenantsGearMinRares;
                for (int i = guaranteedRarity; i < 5; i++)
                {
                    amount -= _rarityCounts[i];
                }
            }
            else if (_shopItem == SHOP_ITEM_COMMANDERS_GEAR)
            {
                guaranteedRarity = (int) GachaManager.CommandersRarity;
                amount = (int) GachaManager.CommandersGearMinEpics;
                for (int i = guaranteedRarity; i < 5; i++)
                {
                    amount -= _rarityCounts[i];
                }
            }

            if (amount <= 0)
            {
                return;
            }

            int counter = 0;
            m_removeList.Clear();
            foreach (KeyValuePair<GearData, int> pair in m_rewardedGearList)
            {
                if (pair.Key.Rarity >= guaranteedRarity)
                {
                    continue;
                }

                m_removeList.Add(pair.Key);
                counter += pair.Value;
                if (counter >= amount)
                {
                    break;
                }
            }

            foreach (GearData remove in m_removeList)
            {
                if (m_rewardedGearList[remove] > amount)
                {
                    m_rewardedGearList[remove] -= amount;
                }
                else
                {
                    m_rewardedGearList.Remove(remove);
                }
            }

            m_removeList.Clear();

            for (int i = 0; i < amount; i++)
            {
                GearData addGear = GachaManager.Instance.DrawGachaWithGuaranteedRarity(guaranteedRarity);
                if (m_rewardedGearList.ContainsKey(addGear))
                {
                    m_rewardedGearList[addGear]++;
                }
                else
                {
                    m_rewardedGearList.Add(addGear, 1);
                }
            }
        }

        /// <summary>
        /// With no product list, or fewer than EXPECTED_IAP_PRODUCTS products, the paid buttons are
        /// disabled and fixed price strings are shown. Otherwise both are enabled, and each
        /// matching product is kept and supplies its localized price.
        /// </summary>
        private void SetIapProducts()
        {
            List<Product> products = InAppPurchasesManager.Instance.Products;
            if (products == null || products.Count < EXPECTED_IAP_PRODUCTS)
            {
                BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = false;
                BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = false;
                Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = "$ 0.99";
                Prices[SHOP_ITEM_COMMANDERS_GEAR].text = "$ 2.99";
                return;
            }

            BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = true;
            BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = true;
            foreach (Product prod in products)
            {
                if (prod.definition.id == "net.zalrenia.neowars_consumable_0")
                {
                    ProductLieutentantGear = prod;
                    Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = prod.metadata.localizedPriceString;
                }
                else if (prod.definition.id == "net.zalrenia.neowars_consumable_1")
                {
                    ProductCommandersGear = prod;
                    Prices[SHOP_ITEM_COMMANDERS_GEAR].text = prod.metadata.localizedPriceString;
                }
            }
        }

        private void OnEnable()
        {
            // Restarting the timer and refreshing at once means the ad button is right on entry,
            // not only after the first second.
            m_adAvailableTimer = AD_AVAILABLE_TIMER;
            UpdateShowAdButton();
            AchievementManager.Instance.RevealAchievement("YOUR_ACHIEVEMENT_ID_SHOP_1");
            AchievementManager.Instance.RevealAchievement("YOUR_ACHIEVEMENT_ID_SHOP_2");
            AchievementManager.Instance.RevealAchievement("YOUR_ACHIEVEMENT_ID_SHOP_3");
            HideWaitingPanel();
            UpdateRetronBar();
            // Null on the first enable because Start has not run yet; Start initialises the
            // navigation then.
            if (m_bottomNavigation)
            {
                m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
                m_bottomNavigation.ShowButtons();
            }

            m_rewardedGearList.Clear();
            // Reward panels are created once from Resources prefabs and stay hidden until
            // OpenGachaDraws shows one.
            if (m_showGearRewardBig == null)
            {
                m_showGearRewardBig =
                    Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardBig",
                        transform, "ShopGearRewardBig");
                Utils.ResetItemTransform(m_showGearRewardBig.transform);
                m_showGearRewardBig.gameObject.SetActive(false);
                m_showGearRewardBig.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }
            if (m_showGearRewardSmall == null)
            {
                m_showGearRewardSmall =
                    Utils.InstantiateFromResource<ShopGearReward>(
                        "UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardSmall", transform, "ShopGearRewardSmall");
                Utils.ResetItemTransform(m_showGearRewardSmall.transform);
                m_showGearRewardSmall.gameObject.SetActive(false);
                m_showGearRewardSmall.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }
            StatusText.gameObject.SetActive(false);

            SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();
            Prices[SHOP_ITEM_BASIC_GEAR].text = GachaManager.BasicGearPrice.ToString();
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable =
                Game.Instance.Player.PersistentData.SoftCurrency >= GachaManager.BasicGearPrice;

            SetIapProducts();
            UpdateShowAdButton();

            // Only draws still pending, such as those from a purchase that completed while the
            // shop was hidden, are opened here.
            if (Game.Instance.Player.PersistentData.GachaDraws.Count == 0)
            {
                return;
            }

            // The number of pending draws, summed over the rarity keys, tells the two paid items
            // apart.
            int draws = 0;
            foreach (var pair in Game.Instance.Player.PersistentData.GachaDraws)
            {
                draws += (int) pair.Value;
            }

            OpenGachaDraws(draws <= GachaManager.LieutenantsGearGachas
                ? SHOP_ITEM_LIEUTENANTS_GEAR
                : SHOP_ITEM_COMMANDERS_GEAR);
        }

        /// <summary>
        /// Fills each bar from the running remainder of points: with the default 375 per bar and
        /// 500 points, the first bar fills fully, 125 remains, the second fills to about 0.33 and
        /// later bars to 0. The remainder is clamped between 0 and NeededPointsForPaidMode. Each
        /// bar animates for 0.5 s, starting 0.5 s after the previous one after an initial 0.5 s
        /// delay. Only the last bar's tween calls RetronBarFillComplete, so with no bars it is
        /// never called.
        /// </summary>
        private void UpdateRetronBar()
        {
            float points = Game.Instance.Player.PersistentData.PointsForPaidMode;
            for (var i = 0; i < RetronProgressBars.Length; i++)
            {
                RetronProgressBars[i].fillAmount = 0;
                float fillValue = Mathf.Clamp01(points / RetronBarFillValue);
                points = Mathf.Clamp(points - RetronBarFillValue, 0, GachaManager.NeededPointsForPaidMode);
                Tween tween = RetronProgressBars[i].DOFillAmount(fillValue, 0.5f).SetDelay(i * 0.5f + 0.5f);
                if (i == RetronProgressBars.Length - 1)
                {
                    tween.OnComplete(RetronBarFillComplete);
                }
            }
        }

        /// <summary>
        /// Switches to the developer transmission state once points reach NeededPointsForPaidMode,
        /// unless the persistent flag DeveloperTransmisson is already set.
        /// </summary>
        private void RetronBarFillComplete()
        {
            float points = Game.Instance.Player.PersistentData.PointsForPaidMode;
            if (points < GachaManager.NeededPointsForPaidMode ||
                Game.Instance.Player.PersistentData.DeveloperTransmisson == true)
            {
                return;
            }

            Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
        }

        /// <summary>
        /// Fades out, then deactivates; OnEnable calls it so the panel is hidden on entry, and both
        /// purchase callbacks call it once a result arrives.
        /// </summary>
        private void HideWaitingPanel()
        {
            WaitingPanel.GetComponent<CanvasGroup>()
                .DOFade(0, 0.25f)
                .OnComplete(() => { WaitingPanel.SetActive(false); });
        }

        private void ShowWaitingPanel()
        {
            WaitingPanel.SetActive(true);
            WaitingPanel.GetComponent<CanvasGroup>().alpha = 0;
            WaitingPanel.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
        }

        /// <summary>
        /// Polls RewardedAds once every AD_AVAILABLE_TIMER seconds rather than every frame.
        /// </summary>
        private void Update()
        {
            m_adAvailableTimer -= Time.deltaTime;
            if (m_adAvailableTimer <= 0)
            {
                m_adAvailableTimer = AD_AVAILABLE_TIMER;
                UpdateShowAdButton();
            }
        }
    }
}
