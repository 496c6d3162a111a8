using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Holds the units of a city. A city that is not neutral produces one unit every ProdSpeed
	/// seconds until it holds Space units.
	/// </summary>
	public class NodeContainer : MonoBehaviour
	{
		public float                    VirusCount          { get; set; }
		public NodeData                 Data                { get; private set; }
		public NodeConnectionHandler    ConnectionHandler   { get; private set; }

		private City                    m_city;
		private float                   m_prodTimer;

		private void Awake()
		{
			Data                = GetComponent<NodeData>();
			ConnectionHandler   = GetComponent<NodeConnectionHandler>();
			m_city              = GetComponent<City>();
		}

		private void Update()
		{
			if (!Game.Instance.IsPlaying() || !m_city.Ready || m_city.Owner.IsNeutral() || m_city.NewOwner != null)
			{
				return;
			}

			// A full container starts a whole production interval once it has room again.
			if (VirusCount >= Data.Space)
			{
				m_prodTimer = Data.ProdSpeed;
				return;
			}

			m_prodTimer -= Time.deltaTime;
			if (m_prodTimer > 0f)
			{
				return;
			}

			m_prodTimer += Data.ProdSpeed;
			VirusCount   = Mathf.Min(VirusCount + 1f, Data.Space);
		}
	}
}
