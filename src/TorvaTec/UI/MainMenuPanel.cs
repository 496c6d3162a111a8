/*
 * Runs the main menu: its buttons, a Google Play sign-in toggle and the quit confirmation.
 * OnEnable refreshes the sign-in label and, on first need, creates a shared yes/no requester that
 * QuitGame later uses. Start hands the static start and settings actions to the bottom navigation.
 * Sign-in results are stored both in Game.Instance and in PlayerPrefs. Achievements, leaderboards
 * and quests open only while the local user is authenticated; otherwise a tooltip appears at the
 * pressed button.
 */
using System;
using DarkTonic.MasterAudio;
using GooglePlayGames;
using GarneRa.UI.Tooltip;
using GarneRa.utility;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Utils = GarneRa.utility.Utils;

namespace TorvaTec.UI
{
    using UnityEngine.UI;

    public class MainMenuPanel : MonoBehaviour
    {
        public Button AchievementButton;
        public Button QuestButton;
        public Button LeaderboardButton;
        public UIToolTip ToolTip;
        public TextMeshProUGUI GameCenterGooglePlayLabel;
        public TextMeshProUGUI GameCenterGooglePlayConnected;
        public Button GameCenterGooglePlayButton;
        public Image GooglePlayIcon;
        public Image GameCenterIcon;

        /// <summary>
        /// Static, so one requester serves every instance; QuitGame needs OnEnable to have created
        /// it first.
        /// </summary>
        private static YesNoRequesterPanel m_yesNoRequester;

        /// <summary>
        /// Static actions, given to BottomNavigation.InitButtons in Start in this order.
        /// </summary>
        private readonly Action[] m_buttonMethodsToInit = { Button_Start, Button_Settings2 };

        private void OnEnable()
        {
            // The rewarded video is cached again each time the menu is shown.
            RewardedAds.Instance.CacheRewardedVideo();

            // button functionality is not set correctly (first click is ignored after disabling the Main menu)
            // disable and enable the GO again to fix this
            GameCenterGooglePlayButton.gameObject.SetActive(false);
            GameCenterGooglePlayButton.gameObject.SetActive(true);

            GooglePlayIcon.gameObject.SetActive(true);
            GameCenterIcon.gameObject.SetActive(false);
            GameCenterGooglePlayLabel.text = "Google Play";
            // The label names the action the button will perform next, not the current state.
            GameCenterGooglePlayConnected.text = Social.localUser.authenticated ? "Sign out" : "Sign in";

            // Unity's overloaded null check also treats a destroyed requester as null, so a
            // destroyed requester is rebuilt under this panel.
            if (m_yesNoRequester == null)
            {
                m_yesNoRequester = Utils.InstantiateFromResource<YesNoRequesterPanel>("UIPrefabs/UIStatePanels/SubPanels/YesNoRequesterPanel", transform, "YesNoRequester");
                m_yesNoRequester.gameObject.SetActive(false);
                m_yesNoRequester.transform.ResetItemTransform();
                // The requester is created hidden, its transform is reset, and it is then anchored
                // at y -330.
                m_yesNoRequester.rectTransform().anchoredPosition = new Vector3(0, -330, 0);
            }

            QuestButton.gameObject.SetActive(true);
        }

        public void OnGameCenterGooglePlayButton()
        {
            // now using Google Play Games on Android devices
            if (!Social.localUser.authenticated)
            {
                // When signed out, the button starts authentication with a result callback. When
                // signed in, it signs out and stores 0 so the choice persists.
                Social.localUser.Authenticate(OnGooglePlayConnectionResult);
            }
            else
            {
                // Signing out clears both the runtime flag and the saved preference, and saves at
                // once.
                PlayGamesPlatform.Instance.SignOut();
                Game.Instance.ConnectToGameServices = false;
                PlayerPrefs.SetInt(Game.PREFS_CONNECT_TO_GAME_SERVICES, 0);
                PlayerPrefs.Save();
                GameCenterGooglePlayConnected.text = "Sign in";
            }
        }

        private void OnGooglePlayConnectionResult(bool _success)
        {
            // A failed attempt leaves the flag, the preference and the label unchanged.
            if (!_success)
            {
                return;
            }
            // On success the flag follows the actual authentication state and is saved as 1 or 0.
            Game.Instance.ConnectToGameServices = Social.localUser.authenticated;
            PlayerPrefs.SetInt(Game.PREFS_CONNECT_TO_GAME_SERVICES, Game.Instance.ConnectToGameServices ? 1 : 0);
            PlayerPrefs.Save();
            GameCenterGooglePlayConnected.text = Social.localUser.authenticated ? "Sign out" : "Sign in";
            // Achievements are fetched from the service only if they are not already loaded.
            if (Social.localUser.authenticated && !AchievementManager.Instance.AchievementLoaded)
            {
                AchievementManager.Instance.LoadAllAchievementsFromService();
            }
        }

        private void Start()
        {
            var bottomNavigation = GetComponentInChildren<BottomNavigation>();
            bottomNavigation.InitButtons(m_buttonMethodsToInit);
            bottomNavigation.ShowButtons();
        }

        public static void Button_Quit()
        {
            // Serves as the yes action of the quit requester.
            Application.Quit();
        }

        public static void QuitGame()
        {
            // Asks for confirmation first: Button_Quit runs on yes, and null is passed for no.
            m_yesNoRequester.Show(
                "Do you really want to leave the game?", Button_Quit, null);
        }

        private static void Button_Start()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            // Each menu action plays the button sound and then switches the game state machine.
            Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
        }

        private static void Button_Editor2()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_LEVEL_EDIT);
        }

        private static void Button_Settings2()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_SETTINGS);
        }

        public void ShowAchievements()
        {
            var connected = false;
            var platformName = "GC/GPS";

            // Connection means the local user is authenticated; without it, a tooltip at the
            // button names the service to connect to.
            connected = Social.localUser.authenticated;
            platformName = "Google Play Game Services";

            if (connected)
            {
                AchievementManager.Instance.ShowAchievements();
            }
            else
            {
                ToolTip.Show(AchievementButton.transform.position, "Please connect to " + platformName + " first!");
            }
        }

        public void ShowLeaderBoard()
        {
            var connected = false;
            var platformName = "GC/GPS";

            connected = Social.localUser.authenticated;
            platformName = "Google Play Game Services";

            if (connected)
            {
                AchievementManager.Instance.ShowLeaderBoard();
            }
            else
            {
                ToolTip.Show(LeaderboardButton.transform.position, "Please connect to " + platformName + " first!");
            }
        }

        public void ShowQuests()
        {
            // Same check as the achievements and leaderboard buttons, but this one opens the quest
            // list.
            var connected = Social.localUser.authenticated;
            var platformName = "Google Play Game Services";

            if (connected)
            {
                GooglePlayQuestManager.Instance.ShowAllQuests();
            }
            else
            {
                ToolTip.Show(QuestButton.transform.position, "Please connect to " + platformName + " first!");
            }
        }
    }
}
