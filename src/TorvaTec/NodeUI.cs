using TMPro;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The world-space display above a node: a city's unit count and active card, a barrier's
	/// switch progress.
	/// </summary>
	public class NodeUI : MonoBehaviour
	{
		public TMP_Text             UnitCount;              // city: number of units
		public NodeProgressBar      BarrierProgress;        // barrier: time until the next switch
		public NodeProgressBar      CardProgress;           // city: remaining time of the shown card
		public GameObject           UpgradeIcon;            // city: shown for an upgrade card
		public GameObject           BoosterIcon;            // city: shown for a booster card
		public GameObject           DebuffIcon;             // city: shown for a debuff card

		private City                m_city;

		public void Init(Node _node)
		{
			m_city = _node as City;
		}

		public void ShowCurrentDebuff(float _remaining, float _total)
		{
			ShowCard(DebuffIcon, _remaining, _total);
		}

		public void ShowCurrentBooster(float _remaining, float _total)
		{
			ShowCard(BoosterIcon, _remaining, _total);
		}

		public void ShowCurrentUpgrade(float _remaining, float _total)
		{
			ShowCard(UpgradeIcon, _remaining, _total);
		}

		public void HideCard()
		{
			ShowCard(null, 0f, 0f);
		}

		//-------------------------------------------------------------------------------------------
		// shows one icon and the progress, or none of them for a null icon.
		//
		private void ShowCard(GameObject _icon, float _remaining, float _total)
		{
			UpgradeIcon.SetActive(UpgradeIcon == _icon);
			BoosterIcon.SetActive(BoosterIcon == _icon);
			DebuffIcon.SetActive(DebuffIcon == _icon);
			CardProgress.gameObject.SetActive(_icon != null);
			CardProgress.MaxValue   = _total;
			CardProgress.Value      = _remaining;
		}

		private void LateUpdate()
		{
			if (m_city != null)
			{
				UnitCount.text = ((int)m_city.Container.VirusCount).ToString();
			}
		}
	}
}
