using System.Collections.Generic;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec.Story
{
	/// <summary>
	/// The story dialogs from Data/Dialogs.json. A dialog is pending until the save records it as
	/// triggered; a pending dialog is shown when its planet is played.
	/// </summary>
	public class StoryManager : MonoBehaviour
	{
		private class DialogFile
		{
			public List<DialogData>		Dialogs;
		}

		private readonly List<int>					m_pendingDialogs	= new List<int>();

		public static StoryManager					Instance			{ get; private set; }
		public Dictionary<int, DialogData>			DialogPool			{ get; private set; }

		private void Awake()
		{
			Instance		= this;
			DialogPool		= new Dictionary<int, DialogData>();

			var file		= JsonUtility.FromJson<DialogFile>(Resources.Load<TextAsset>("Data/Dialogs").text);
			foreach (var dialog in file.Dialogs)
			{
				DialogPool[dialog.Id] = dialog;
				m_pendingDialogs.Add(dialog.Id);
			}
		}

		/// <summary>
		/// Rebuilds the pending dialogs from the current save: all dialogs but the triggered ones.
		/// </summary>
		public void RemoveSavedTriggeredDialogs()
		{
			m_pendingDialogs.Clear();
			m_pendingDialogs.AddRange(DialogPool.Keys);

			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			if (data == null)
				return;

			foreach (var id in data.DialogsTriggered)
				m_pendingDialogs.Remove(id);
		}

		public void RemoveTriggeredDialog(int _id)
		{
			m_pendingDialogs.Remove(_id);
		}

		/// <summary>
		/// Opens the first pending dialog of the planet in GameUI's DialogPanel; when it is done the
		/// dialog is recorded as triggered and the panel closes. Returns false if there is none.
		/// </summary>
		public bool ShowPendingDialog(int _planet)
		{
			DialogData dialog = null;
			foreach (var id in m_pendingDialogs.ToArray())
			{
				if (DialogPool[id].Planet != _planet)
					continue;

				// DialogPanel.Init never calls back for an empty dialog, so it is recorded at once
				if (DialogPool[id].DialogLines == null || DialogPool[id].DialogLines.Count == 0)
				{
					Game.Instance.Player.PersistentData.AddDialogTriggered(id);
					continue;
				}

				dialog = DialogPool[id];
				break;
			}

			if (dialog == null)
				return false;

			int dialogId	= dialog.Id;
			GameObject panel = GameUI.Instance.DialogPanel;
			DialogPanel dialogPanel = panel.GetComponent<DialogPanel>();
			// a dialog cut off when its level was left may have left its commanders and text boxes on stage
			foreach (var commander in dialogPanel.Commanders)
				commander.SetActive(false);
			dialogPanel.TextBoxLeft.SetActive(false);
			dialogPanel.TextBoxRight.SetActive(false);

			panel.SetActive(true);
			dialogPanel.Init(dialog, () =>
			{
				Game.Instance.Player.PersistentData.AddDialogTriggered(dialogId);
				panel.SetActive(false);
			});

			return true;
		}
	}
}
