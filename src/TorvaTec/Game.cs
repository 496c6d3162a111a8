using System;
using GarneRa.FSM;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Starts the game and runs its flow: a state machine whose states show their GameUI panel,
	/// set up and tear down the playfield and record the results of a level.
	/// </summary>
	public class Game : MonoBehaviour
	{
		public static readonly int		STATE_LOADING					= GarneRa.utility.Enum.Init(0);
		public static readonly int		STATE_MAIN_MENU					= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_PLANET_SELECTION			= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_SETTINGS					= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_SHOP						= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_PLAYING					= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_PAUSED					= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_WIN						= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_LOSE						= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_LEVEL_EDIT				= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_TEST_LEVEL				= GarneRa.utility.Enum.Inc();
		public static readonly int		STATE_DEVELOPER_TRANSMISSION	= GarneRa.utility.Enum.Inc();

		public static Color				PickSelectionColor				= new Color(0.3f, 1f, 0.3f, 1f);
		public static Color				InvalidPickSelectionColor		= new Color(1f, 0.25f, 0.25f, 1f);

		/// <summary>
		/// The level the level editor writes for a test run (see LevelEditor.OnTestLevel).
		/// </summary>
		public const string				TEST_LEVEL						= "Levels/TestLevel.bytes";
		public const string				PREFS_CONNECT_TO_GAME_SERVICES	= "ConnectToGameServices";
		/// <summary>
		/// Coins for winning a difficulty that was beaten before, per difficulty step.
		/// </summary>
		public const int				COINS_PER_DIFFICULTY			= 25;
		/// <summary>
		/// Rewards are tripled once the paid mode is reached.
		/// </summary>
		public const int				PAID_MODE_REWARD_FACTOR			= 3;

		private static readonly string[] DIFFICULTY_TEXTS				= { "Easy", "Normal", "Hard", "Very Hard", "Insane" };

		private Player					m_player;
		private Playfield				m_playfield;
		private UITransitions			m_uiTransitions;
		private DialogPanel				m_dialogPanel;
		private float					m_levelStartTime;
		private bool					m_testLevelPlayed;

		public static Game				Instance						{ get; private set; }
		public FSM						GameFsm							{ get; private set; }
		public PlanetData				PlanetData						{ get; private set; }
		public int						Planet							{ get; set; }
		public int						Difficulty						{ get; set; }
		public GearData					SelectedGear					{ get; set; }
		public bool						ConnectToGameServices			{ get; set; }

		public bool ConnectedToCloud
		{
			get { return ConnectToGameServices && Social.localUser.authenticated; }
		}

		public Player Player
		{
			get { return m_player ?? (m_player = FindObjectOfType<Player>()); }
		}

		public Playfield Playfield
		{
			get { return m_playfield ?? (m_playfield = FindObjectOfType<Playfield>()); }
		}

		#region public api

		/// <summary>
		/// True while a level (or a level editor test) runs and no story dialog is open.
		/// </summary>
		public bool IsPlaying()
		{
			int state = GameFsm.GetState();
			if (state != STATE_PLAYING && state != STATE_TEST_LEVEL)
				return false;

			if (m_dialogPanel == null && GameUI.Instance != null && GameUI.Instance.DialogPanel != null)
				m_dialogPanel = GameUI.Instance.DialogPanel.GetComponent<DialogPanel>();

			return m_dialogPanel == null || !m_dialogPanel.gameObject.activeSelf || !m_dialogPanel.DialogActive;
		}

		/// <summary>
		/// Frame rate from the power save option, anti-aliasing from the best quality option.
		/// </summary>
		public void UpdateQualitySettings()
		{
			PersistentPlayerData data = Player.PersistentData;
			if (data == null)
				return;

			Application.targetFrameRate	= data.PowerSave ? SettingsPanel.MOBILE_FRAMERATE_BATTERY_SAVE : SettingsPanel.MOBILE_FRAMERATE_NOBATTERY_SAVE;
			QualitySettings.antiAliasing	= data.BestQuality ? SettingsPanel.MOBILE_ANTIALIASING_HIGH_QUALITY : SettingsPanel.MOBILE_ANTIALIASING_LOW_QUALITY;
		}

		public string GetDifficultyText(int _difficulty)
		{
			if (_difficulty < 0 || _difficulty >= DIFFICULTY_TEXTS.Length)
				return _difficulty.ToString();

			return DIFFICULTY_TEXTS[_difficulty];
		}

		/// <summary>
		/// Removes the level from the playfield and closes a story dialog that is still open.
		/// </summary>
		public void DestroyPlayfield()
		{
			Time.timeScale = 1f;

			if (Playfield != null)
				Playfield.Destroy();

			if (GameUI.Instance != null && GameUI.Instance.DialogPanel != null)
				GameUI.Instance.DialogPanel.SetActive(false);
		}

		#endregion

		#region start

		private void Awake()
		{
			Instance				= this;
			Planet					= 1;
			InitStateMachine();
		}

		private void Start()
		{
			GameFsm.SetState(STATE_LOADING);

			ConnectToGameServices	= PlayerPrefs.GetInt(PREFS_CONNECT_TO_GAME_SERVICES, 0) == 1;
			if (ConnectToGameServices && !Social.localUser.authenticated)
			{
				Social.localUser.Authenticate(OnSignedIn);
			}
			else
			{
				LoadSaveGame();
			}
		}

		private void Update()
		{
			GameFsm.Update();
		}

		private void OnSignedIn(bool _success)
		{
			if (_success && !AchievementManager.Instance.AchievementLoaded)
				AchievementManager.Instance.LoadAllAchievementsFromService();

			LoadSaveGame();
		}

		private void LoadSaveGame()
		{
			SaveGameManager.Instance.Load(OnSaveGameLoaded);
		}

		/// <summary>
		/// Gets the save from the SaveGameManager (null: nothing saved yet, a new game starts).
		/// </summary>
		private void OnSaveGameLoaded(PersistentPlayerData _data)
		{
			Player.PersistentData	= _data ?? new PersistentPlayerData();

			StoryManager.Instance.RemoveSavedTriggeredDialogs();
			AudioSystem.Instance.SetMusicVolume(Player.PersistentData.TempMusicVolume);
			AudioSystem.Instance.SetSfxVolume(Player.PersistentData.TempSfxVolume);
			UpdateQualitySettings();

			GameFsm.SetState(STATE_MAIN_MENU);
		}

		#endregion

		#region state machine

		private void InitStateMachine()
		{
			GameFsm					= new FSM("Game");

			GameFsm.AddState		(STATE_LOADING, StateLoading, "Loading");
			GameFsm.AddState		(STATE_MAIN_MENU, StateMainMenu, "MainMenu");
			GameFsm.AddState		(STATE_PLANET_SELECTION, StatePlanetSelection, "PlanetSelection");
			GameFsm.AddState		(STATE_SETTINGS, StateSettings, "Settings");
			GameFsm.AddState		(STATE_SHOP, StateShop, "Shop");

			GameFsm.AddState		(STATE_PLAYING, StatePlaying, "Playing");
			GameFsm.AddTransition	(STATE_PLAYING, LevelWon, STATE_WIN);
			GameFsm.AddTransition	(STATE_PLAYING, LevelLost, STATE_LOSE);

			GameFsm.AddState		(STATE_PAUSED, StatePaused, "Paused");
			GameFsm.AddState		(STATE_WIN, StateWin, "Win");
			GameFsm.AddState		(STATE_LOSE, StateLose, "Lose");
			GameFsm.AddState		(STATE_LEVEL_EDIT, StateLevelEdit, "LevelEdit");

			GameFsm.AddState		(STATE_TEST_LEVEL, StateTestLevel, "TestLevel");
			GameFsm.AddTransition	(STATE_TEST_LEVEL, LevelOver, STATE_LEVEL_EDIT);

			GameFsm.AddState		(STATE_DEVELOPER_TRANSMISSION, StateDeveloperTransmission, "DeveloperTransmission");
		}

		private void StateLoading(int _event)
		{
			if (_event == FSM.ON_ENTER)
				ShowPanel(null);
		}

		private void StateMainMenu(int _event)
		{
			if (_event == FSM.ON_ENTER)
				DestroyPlayfield();

			HandlePanel(_event, GameUI.Instance.MainMenuPanel);
		}

		private void StatePlanetSelection(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				DestroyPlayfield();
				HandOutRewardedGears();
			}

			HandlePanel(_event, GameUI.Instance.PlanetSelectionPanel);
		}

		private void StateSettings(int _event)
		{
			HandlePanel(_event, GameUI.Instance.SettingsPanel);
		}

		private void StateShop(int _event)
		{
			HandlePanel(_event, GameUI.Instance.ShopPanel);
		}

		private void StatePlaying(int _event)
		{
			if (_event == FSM.ON_ENTER && !IsResuming())
			{
				if (!StartLevel())
					return;
			}

			HandlePanel(_event, GameUI.Instance.PlayingPanel);
		}

		private void StatePaused(int _event)
		{
			Time.timeScale = _event == FSM.ON_ENTER ? 0f : 1f;
			HandlePanel(_event, GameUI.Instance.PausedPanel);
		}

		private void StateWin(int _event)
		{
			if (_event == FSM.ON_ENTER)
				RecordWin();

			HandlePanel(_event, GameUI.Instance.WinPanel);
		}

		private void StateLose(int _event)
		{
			if (_event == FSM.ON_ENTER)
				RecordLoss();

			HandlePanel(_event, GameUI.Instance.LosePanel);
		}

		/// <summary>
		/// Starts the editor on an empty level, or on the tested level when a test run ends.
		/// </summary>
		private void StateLevelEdit(int _event)
		{
			HandlePanel(_event, GameUI.Instance.LevelEditorPanel);

			if (_event != FSM.ON_ENTER)
				return;

			Playfield.Destroy();
			Playfield.Init(0, 0, Screen.width, Screen.height, 1);
			GameUI.Instance.LevelEditorPanel.GetComponent<LevelEditor>().Init();

			if (m_testLevelPlayed)
				Playfield.LoadLevel(TEST_LEVEL);
			m_testLevelPlayed = false;
		}

		private void StateTestLevel(int _event)
		{
			if (_event == FSM.ON_ENTER && !IsResuming())
			{
				m_testLevelPlayed	= true;
				LoadLevel(TEST_LEVEL);
				InitPlayer();
				Playfield.ActivatePlayerAis();
			}

			HandlePanel(_event, GameUI.Instance.PlayingPanel);
		}

		private void StateDeveloperTransmission(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				Player.PersistentData.DeveloperTransmisson = true;
				SaveGameManager.Instance.Save(Player.PersistentData);
			}

			HandlePanel(_event, GameUI.Instance.DeveloperTransmissionPanel);
		}

		private bool LevelWon()
		{
			return Playfield.Initialized && Playfield.GameStatus == Playfield.GAMESTATUS_WON;
		}

		private bool LevelLost()
		{
			return Playfield.Initialized && Playfield.GameStatus == Playfield.GAMESTATUS_LOST;
		}

		private bool LevelOver()
		{
			return LevelWon() || LevelLost();
		}

		/// <summary>
		/// Coming back from the pause screen to the level that is still set up.
		/// </summary>
		private bool IsResuming()
		{
			return GameFsm.GetLastState() == STATE_PAUSED && Playfield.Initialized;
		}

		#endregion

		#region levels

		/// <summary>
		/// Sets up the selected planet's level: the selected gear is used up (a retry after a lost
		/// level keeps it), the player gets its cards, the AIs start and a pending story dialog
		/// opens. Returns false when the planet is unknown.
		/// </summary>
		private bool StartLevel()
		{
			PlanetData planet;
			if (!GetComponent<PlanetSystemDatabase>().PlanetDatabase.TryGetValue(Planet, out planet))
			{
				Debug.LogError("unknown planet: " + Planet);
				GameFsm.SetState(STATE_PLANET_SELECTION);
				return false;
			}

			PlanetData				= planet;
			Difficulty				= Math.Max(0, Math.Min(Difficulty, planet.Difficulties - 1));

			PersistentPlayerData data = Player.PersistentData;
			if (SelectedGear != null && !Player.GearRecovered && data.Gears.ContainsKey(SelectedGear.Id))
				data.RemoveGear(SelectedGear.Id);
			Player.GearRecovered	= false;

			LoadLevel("Levels/" + planet.Name.Replace(" ", string.Empty) + ".bytes");
			InitPlayer();
			Playfield.ActivatePlayerAis();
			m_levelStartTime		= Time.time;

			StoryManager.Instance.ShowPendingDialog(planet.Id);
			return true;
		}

		private void LoadLevel(string _path)
		{
			DestroyPlayfield();
			Playfield.Init(0, 0, Screen.width, Screen.height, 1);
			Playfield.LoadLevel(_path);
		}

		/// <summary>
		/// Gives the player the level's human player and the selected gear. A level without a
		/// human player is lost at once, so the player is left as it is.
		/// </summary>
		private void InitPlayer()
		{
			if (Playfield.HumanPlayers == null || Playfield.HumanPlayers.Count == 0)
			{
				Debug.LogError("level has no human player: " + Playfield.LevelName);
				return;
			}

			Player.Init(Playfield.HumanPlayers[0], SelectedGear);
		}

		/// <summary>
		/// A difficulty won for the first time earns its stars and a gear draw (key = difficulty,
		/// see WinPanel); a replay earns coins, which WinPanel shows as RewardedCoins.
		/// </summary>
		private void RecordWin()
		{
			PersistentPlayerData data	= Player.PersistentData;
			int planet					= PlanetData.Id;
			int factor					= data.PointsForPaidMode >= GachaManager.NeededPointsForPaidMode ? PAID_MODE_REWARD_FACTOR : 1;
			int previous				= data.LevelDifficulty.ContainsKey(planet) ? (int)data.LevelDifficulty[planet] : -1;
			int coins					= 0;

			data.AddPlayedLevel(planet);
			data.SetBestTime(planet, Time.time - m_levelStartTime);

			if (Difficulty > previous)
			{
				data.NumStarsEarned		+= Difficulty - previous;
				bool finished			= Difficulty >= PlanetData.Difficulties - 1;
				data.SetDifficultyForPlanet(planet, Difficulty, finished, PlanetData.Elite);
			}

			if (Difficulty > previous && !Playfield.Tutorial)
			{
				data.AddGachaDraws(Difficulty, factor);
			}
			else
			{
				coins					= COINS_PER_DIFFICULTY * (Difficulty + 1) * factor;
				data.SoftCurrency		+= coins;
			}

			GameUI.Instance.WinPanel.GetComponent<WinPanel>().RewardedCoins = coins;
			SaveGameManager.Instance.Save(data);
			SaveGameManager.Instance.SaveBackup(data);
		}

		private void RecordLoss()
		{
			Player.PersistentData.AddPlayedLevel(PlanetData.Id);
			SaveGameManager.Instance.Save(Player.PersistentData);
		}

		/// <summary>
		/// Gear granted by a doubled level reward goes to the inventory.
		/// </summary>
		private void HandOutRewardedGears()
		{
			PersistentPlayerData data = Player.PersistentData;
			if (data == null || data.GearsRewarded.Count == 0)
				return;

			foreach (var id in data.GearsRewarded)
				data.AddGear(id, 1);

			data.ClearGearsRewarded();
			SaveGameManager.Instance.Save(data);
		}

		#endregion

		#region panels

		/// <summary>
		/// On enter the state's panel is shown and the others hidden; enter and leave run the
		/// panel's UI transitions.
		/// </summary>
		private void HandlePanel(int _event, GameObject _panel)
		{
			if (_event == FSM.ON_ENTER)
				ShowPanel(_panel);

			if (_panel == null)
				return;

			if (m_uiTransitions == null)
				m_uiTransitions = FindObjectOfType<UITransitions>();

			CanvasGroup canvasGroup = _panel.GetComponent<CanvasGroup>();
			if (m_uiTransitions != null && canvasGroup != null)
				m_uiTransitions.TransitionUI(_event, canvasGroup);
		}

		private static void ShowPanel(GameObject _panel)
		{
			if (GameUI.Instance == null)
				return;

			foreach (var panel in GameUI.Instance.StatePanels)
			{
				if (panel != null && panel != _panel)
					panel.SetActive(false);
			}

			if (_panel != null)
				_panel.SetActive(true);
		}

		#endregion
	}
}
