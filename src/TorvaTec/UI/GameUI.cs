using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// The UI root: one panel per game state (Game shows the current state's panel and hides the
    /// others) plus the story dialog.
    /// </summary>
    public class GameUI : MonoBehaviour
    {
        public GameObject MainMenuPanel;
        public GameObject PlanetSelectionPanel;
        public GameObject SettingsPanel;
        public GameObject ShopPanel;
        public GameObject PlayingPanel;
        public GameObject PausedPanel;
        public GameObject WinPanel;
        public GameObject LosePanel;
        public GameObject LevelEditorPanel;
        public GameObject DialogPanel;
        public GameObject DeveloperTransmissionPanel;
        public GameObject TestSaveGamePanel;

        public static GameUI Instance { get; private set; }

        /// <summary>
        /// Every state panel, in one list for hiding them all.
        /// </summary>
        public GameObject[] StatePanels
        {
            get
            {
                return new[]
                {
                    MainMenuPanel, PlanetSelectionPanel, SettingsPanel, ShopPanel, PlayingPanel, PausedPanel,
                    WinPanel, LosePanel, LevelEditorPanel, DeveloperTransmissionPanel
                };
            }
        }

        /// <summary>
        /// Makes the whole UI invisible (e.g. for a level screenshot) without disabling any panel,
        /// so their scripts keep running.
        /// </summary>
        public void HideUI(bool _hide)
        {
            var canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            canvasGroup.alpha = _hide ? 0 : 1;
        }

        private void Awake()
        {
            Instance = this;
        }
    }
}
