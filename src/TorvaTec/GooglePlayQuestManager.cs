using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Google Play quests. The service has no quest screen here, so showing them only logs.
	/// </summary>
	public class GooglePlayQuestManager : MonoBehaviour
	{
		public static GooglePlayQuestManager Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		public void ShowAllQuests()
		{
			Debug.Log("GooglePlayQuestManager: ShowAllQuests");
		}
	}
}
