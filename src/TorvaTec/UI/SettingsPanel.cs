/*
 * Drives the settings screen: OnEnable copies the audio volumes and the stored left-handed,
 * quality and power-save flags into the controls. The On* handlers write each change back to the
 * player's persistent data and apply it at once to audio, anti-aliasing or frame rate. Button_Back
 * saves that data and returns the game state machine to its previous state. In debug builds a
 * debug panel offers cheats, a save reset and a save test, and the currency labels mirror the
 * persistent data. Restoring a backup uses a shared yes/no requester that OnEnable creates, so
 * OnEnable must run before OnRestoreSaveGame.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TorvaTec.Story;
using GarneRa.utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class SettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// Anti-aliasing sample counts and target frame rates that OnChangeBestQuality and
        /// OnChangePowerSaveToggle apply.
        /// </summary>
        public const int MOBILE_ANTIALIASING_LOW_QUALITY = 0;
        public const int MOBILE_ANTIALIASING_HIGH_QUALITY = 2;
        public const int MOBILE_FRAMERATE_BATTERY_SAVE = 30;
        public const int MOBILE_FRAMERATE_NOBATTERY_SAVE = 60;

        public const int PC_ANTIALIASING_LOW_QUALITY = 2;
        public const int PC_ANTIALIASING_HIGH_QUALITY = 8;

        public GameObject DebugPanel;

        public Toggle LeftHandedToggle;
        public Toggle BestQualityToggle;
        public Toggle PowerSaveToggle;

        public TextMeshProUGUI VersionNumber;
        public TextMeshProUGUI CurrencyLabel;
        public TextMeshProUGUI StarsLabel;
        public TextMeshProUGUI GearLabel;

        public Slider MusicVolumeSlider;
        public Slider SfxVolumeSlider;
        public TextMeshProUGUI MusicVolumeSliderLabel;
        public TextMeshProUGUI SfxVolumeSliderLabel;

        public CanvasGroup WaitingPanel;
        public CanvasGroup SaveTestPanel;

        /// <summary>
        /// Handed to BottomNavigation.InitButtons in Start; an instance field initializer can only
        /// refer to static members, which is why Button_Back is static.
        /// </summary>
        private readonly Action[] m_buttonMethodsToInit =
        {
            Button_Back
        };

        /// <summary>
        /// Saves before switching state so settings changed on this screen persist, and reapplies
        /// quality settings before returning to the last state.
        /// </summary>
        public static void Button_Back()
        {
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
            MasterAudio.PlaySoundAndForget("ui_button_back", 1, null, 0.0f);
            Game.Instance.UpdateQualitySettings();
            Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
        }

        public void CheatStars()
        {
            // Each cheat entry point returns at once outside debug builds, even if its button is
            // wired.
            if (!Debug.isDebugBuild)
            {
                return;
            }

            PersistentPlayerData data = Game.Instance.Player.PersistentData;
            data.NumStarsEarned += 10;
            UpdateCurrencies();
        }

        public void CheatCurrency()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }

            PersistentPlayerData data = Game.Instance.Player.PersistentData;
            data.SoftCurrency += 50;
            UpdateCurrencies();
        }

        public void CheatGear()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }

            PersistentPlayerData data = Game.Instance.Player.PersistentData;
            data.AddGachaDraws(GachaManager.DRAW_PAID, 1);
            UpdateCurrencies();
        }

        public void ResetSaveGame()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }

            Game.Instance.Player.PersistentData.ResetSaveGame();
            AchievementManager.Instance.ResetAllAchievements();
            UpdateCurrencies();
        }

        public void OnChangeMusicVolumeSlider()
        {
            MasterAudio.PlaySoundAndForget("ui_slider", 1, null, 0.0f);
            AudioSystem.Instance.SetMusicVolume(MusicVolumeSlider.value);
            // The label shows the slider value truncated to a whole percent, e.g. 0.755 gives
            // (int)75.5 = 75, "Music Volume:75%".
            MusicVolumeSliderLabel.text = "Music Volume:" + (int) (MusicVolumeSlider.value*100) + "%";
        }

        public void OnChangeLeftHanded()
        {
            MasterAudio.PlaySoundAndForget("ui_button", 1, null, 0.0f);
            Game.Instance.Player.PersistentData.LeftHanded = LeftHandedToggle.isOn;

            // In debug builds each toggle change also uploads the current save file data, and
            // FileUploaded reports the outcome in a native message.
            if (Debug.isDebugBuild)
            {
                GetComponent<FileUploader>().StartUpload(SaveGameManager.Instance.GetSaveFileData(), FileUploaded);
            }
        }

        public void OnChangeBestQuality()
        {
            MasterAudio.PlaySoundAndForget("ui_button", 1, null, 0.0f);
            Game.Instance.Player.PersistentData.BestQuality = BestQualityToggle.isOn;
            // Persists the flag and applies it immediately: on gives 2 samples, off gives 0, which
            // turns anti-aliasing off.
            QualitySettings.antiAliasing = BestQualityToggle.isOn
                ? MOBILE_ANTIALIASING_HIGH_QUALITY
                : MOBILE_ANTIALIASING_LOW_QUALITY;
        }

        /// <summary>
        /// Static, so one requester is shared by every SettingsPanel; it is created under the first
        /// enabled panel's transform and reused afterwards.
        /// </summary>
        private static YesNoRequesterPanel m_yesNoRequester;

        public void OnRestoreSaveGame()
        {
            // Yes leads to RestoreSaveGame and No only fades the waiting panel out; the waiting
            // panel shows while the question is open, and BackupLoadingFinished hides it after a
            // restore.
            m_yesNoRequester.Show("Do you really want to overwrite your current game with the backup savegame?",
                RestoreSaveGame, HideWaitingPanel);
            ShowWaitingPanel();
        }

        void RestoreSaveGame()
        {
            SaveGameManager.Instance.LoadBackup(BackupLoadingFinished);
        }

        public void TestSave()
        {
            SaveTestPanel.GetComponent<TestSaveGamePanel>().Show(Vector3.zero);
        }

        /// <summary>
        /// A null result still replaces the player data, with a fresh PersistentPlayerData; saved
        /// dialog triggers and achievements are cleared only when a backup actually loaded.
        /// UpdatePersistentData then refreshes every control from the new data.
        /// </summary>
        void BackupLoadingFinished(PersistentPlayerData _data)
        {
            HideWaitingPanel();
            Game.Instance.Player.PersistentData = _data ?? new PersistentPlayerData();
            if (_data != null)
            {
                StoryManager.Instance.RemoveSavedTriggeredDialogs();
                AchievementManager.Instance.RemoveSavedAchievements();
            }

            UpdatePersistentData();
        }

        public void OnChangePowerSaveToggle()
        {
            MasterAudio.PlaySoundAndForget("ui_button", 1, null, 0.0f);
            Game.Instance.Player.PersistentData.PowerSave = PowerSaveToggle.isOn;
            // 30 fps with power save on, 60 with it off, applied as Unity's target frame rate.
            Application.targetFrameRate = PowerSaveToggle.isOn
                ? MOBILE_FRAMERATE_BATTERY_SAVE
                : MOBILE_FRAMERATE_NOBATTERY_SAVE;
        }

        private void FileUploaded(bool _success)
        {
            MNAndroidNative.showMessage("FileUploader", _success ? "file sucessfully uploaded" : "file failed to upload");
        }

        private void Start()
        {
            // Expects a BottomNavigation among the children; without one, nav is null and the next
            // call throws.
            BottomNavigation nav = GetComponentInChildren<BottomNavigation>();
            nav.InitButtons(m_buttonMethodsToInit);
            nav.ShowButtons();
            VersionNumber.text = "V1.0.4.43";
        }

        private void ShowWaitingPanel()
        {
            WaitingPanel.gameObject.SetActive(true);
            // Alpha is reset to 0 so the fade always starts from transparent, even if a previous
            // hide had not finished.
            WaitingPanel.alpha = 0;
            WaitingPanel.DOFade(1, 0.25f);
        }

        private void HideWaitingPanel()
        {
            // The object is deactivated only once the fade completes, so the panel stays visible
            // while it fades out.
            WaitingPanel.DOFade(0, 0.25f).OnComplete(() => { WaitingPanel.gameObject.SetActive(false); });
        }

        private void OnEnable()
        {
            AchievementManager.Instance.RevealAchievement("YOUR_ACHIEVEMENT_ID_SETTINGS");
            UpdatePersistentData();
            // Debug controls appear only in debug builds, matching the guards in the cheat
            // methods.
            DebugPanel.SetActive(Debug.isDebugBuild);

            if (m_yesNoRequester == null)
            {
                m_yesNoRequester = Utils.InstantiateFromResource<YesNoRequesterPanel>(
                    "UIPrefabs/UIStatePanels/SubPanels/YesNoRequesterPanel", transform, "YesNoRequester");
                m_yesNoRequester.gameObject.SetActive(false);
                Utils.ResetItemTransform(m_yesNoRequester.transform);
                // Positions the requester 330 units below its anchor after its transform has been
                // reset.
                m_yesNoRequester.rectTransform().anchoredPosition = new Vector3(0, -330, 0);
            }
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Pulls current state into the controls: volumes from AudioSystem, the three flags from
        /// persistent data and, in debug builds, the currency labels.
        /// </summary>
        private void UpdatePersistentData()
        {
            MusicVolumeSlider.value = AudioSystem.Instance.GetMusicVolume();
            SfxVolumeSlider.value = AudioSystem.Instance.GetSfxVolume();
            LeftHandedToggle.isOn = Game.Instance.Player.PersistentData.LeftHanded;
            BestQualityToggle.isOn = Game.Instance.Player.PersistentData.BestQuality;
            PowerSaveToggle.isOn = Game.Instance.Player.PersistentData.PowerSave;
            if (Debug.isDebugBuild)
            {
                UpdateCurrencies();
            }
        }

        public void OnChangeSfxVolumeSlider()
        {
            MasterAudio.PlaySoundAndForget("ui_slider", 1, null, 0.0f);
            AudioSystem.Instance.SetSfxVolume(SfxVolumeSlider.value);
            SfxVolumeSliderLabel.text = "SFX Volume:" + (int) (SfxVolumeSlider.value*100) + "%";
        }

        private void UpdateCurrencies()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }
            PersistentPlayerData data = Game.Instance.Player.PersistentData;
            CurrencyLabel.text = data.SoftCurrency.ToString();
            StarsLabel.text = data.NumStarsEarned.ToString();
            int draws = 0;
            // The gear label shows pending draws summed over all keys; e.g. 3 draws under one key
            // and 7 under another show "Gear Draws: 10".
            foreach (var d in data.GachaDraws)
            {
                draws += (int) d.Value;
            }
            GearLabel.text = "Gear Draws: " + draws;
        }
    }
}
