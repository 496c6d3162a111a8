/*
 * A debug panel that fades in above a given position and maps numbered button presses to
 * SaveGameManager calls. These calls delete, or write corrupted copies of, the main and backup
 * saves in cloud, preferences or file storage. Once enabled, a tap outside any UI element fades
 * the panel out and deactivates it, and tap listening starts only 0.25 s after enabling.
 */
using UnityEngine;
using DG.Tweening;

namespace TorvaTec
{
	public class TestSaveGamePanel : MonoBehaviour
	{
		/// <summary>
		/// Buttons
		/// </summary>
		private const int BUTTON_DEL_ALL = 0;
		private const int BUTTON_DEL_BK_CLOUD = 1;
		private const int BUTTON_DEL_BK_PREF = 2;
		private const int BUTTON_DEL_BK_FILE = 3;
		private const int BUTTON_DEL_CLOUD = 4;
		private const int BUTTON_DEL_PREF = 5;
		private const int BUTTON_DEL_FILE = 6;

		private const int BUTTON_CRR_ALL = 7;
		private const int BUTTON_CRR_BK_CLOUD = 8;
		private const int BUTTON_CRR_BK_PREF = 9;
		private const int BUTTON_CRR_BK_FILE = 10;
		private const int BUTTON_CRR_CLOUD = 11;
		private const int BUTTON_CRR_PREF = 12;
		private const int BUTTON_CRR_FILE = 13;

		private CanvasGroup m_canvasGroup;
		private Tween m_tapDelay;

		public void Show(Vector3 _position)
		{
			if (m_canvasGroup == null)
				m_canvasGroup = GetComponent<CanvasGroup>();
			// Raises the anchor by half the panel's height, so a 400-unit-tall panel moves up by
			// 200.
			_position.y += this.rectTransform().sizeDelta.y * 0.5f;

			this.rectTransform().anchoredPosition = _position;
			gameObject.SetActive(true);

			m_canvasGroup.alpha = 0.0f;
			m_canvasGroup.DOFade(1.0f, 0.25f);
		}

		public void PressedButton(string _button)
		{
			// int.Parse throws on text that is not a number, and an id outside 0–13 matches no
			// case, so nothing happens.
			int button = int.Parse(_button);
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			switch (button)
			{
				case BUTTON_DEL_ALL:
					// The delete-all button starts a new save game instead of making the separate
					// per-source delete calls.
					SaveGameManager.Instance.StartNewSaveGame();
					break;
				case BUTTON_DEL_BK_CLOUD:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.CLOUD, true);
					break;
				case BUTTON_DEL_BK_PREF:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					break;
				case BUTTON_DEL_BK_FILE:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.FILE, true);
					break;
				case BUTTON_DEL_CLOUD:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.CLOUD, true);
					break;
				case BUTTON_DEL_PREF:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					break;
				case BUTTON_DEL_FILE:
					SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.FILE, true);
					break;
				case BUTTON_CRR_ALL:
					// Writes five corrupted copies, covering every file and storage pair except
					// the main file in the cloud.
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.CLOUD, false);
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.FILE, false);
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.FILE, false);
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					break;
				case BUTTON_CRR_BK_CLOUD:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.CLOUD, false);
					break;
				case BUTTON_CRR_BK_PREF:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					break;
				case BUTTON_CRR_BK_FILE:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.BACKUP_SAVE_GAME_FILE, (int)eDataSource.FILE, true);
					break;
				case BUTTON_CRR_CLOUD:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.CLOUD, true);
					break;
				case BUTTON_CRR_PREF:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.PREFERENCES, true);
					break;
				case BUTTON_CRR_FILE:
					SaveGameManager.Instance.SaveCorrupted(data, SaveGameManager.SAVE_GAME_FILE, (int)eDataSource.FILE, false);
					break;
			}
		}

		public void Hide()
		{
			if (!gameObject.activeSelf)
				return;
			// The panel stays active until the fade completes; deactivating it then triggers
			// OnDisable, which unsubscribes from taps.
			m_canvasGroup.DOFade(0.0f, 0.25f).OnComplete(OnHideComplete);
		}

		void OnHideComplete()
		{
			gameObject.SetActive(false);
		}

		void OnEnable()
		{
			// The last argument makes the 0.25 s delay ignore time scale, so the tap handler is
			// attached even while the game is paused.
			m_tapDelay = DOVirtual.DelayedCall(0.25f, delegate {
				HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap += OnSimpleTap;
			}, true);
		}

		void OnDisable()
		{
			// Killing the delay stops a panel disabled within 0.25 s from subscribing later;
			// removing a handler that was never added does nothing.
			m_tapDelay.Kill();
			HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap -= OnSimpleTap;
		}

		void OnSimpleTap(HedgehogTeam.EasyTouch.Gesture _gesture)
		{
			// Taps over UI, including this panel's own buttons, do not hide it.
			if (_gesture.IsOverUIElement())
				return;
			Hide();
		}
	}
}
