using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The outgoing connections of a city.
	/// </summary>
	public class NodeConnectionHandler : MonoBehaviour
	{
		private readonly List<Connection>   m_connections    = new List<Connection>();
		private City                        m_city;

		//-------------------------------------------------------------------------------------------
		// a copy of the connections, so that callers may cut connections while iterating it.
		//
		public List<Connection> Connections
		{
			get { return new List<Connection>(m_connections); }
		}

		private void Awake()
		{
			m_city = GetComponent<City>();
		}

		//-------------------------------------------------------------------------------------------
		// line of sight: no other city and no active barrier lies on the line between the cities.
		//
		public static bool Connectable(List<City> _cities, List<Barrier> _barriers, City _start, City _end)
		{
			float distance;
			foreach (City city in _cities)
			{
				if (city == _start || city == _end)
				{
					continue;
				}

				if (IsOnLine(city, _start.Position, _end.Position, out distance))
				{
					return false;
				}
			}

			foreach (Barrier barrier in _barriers)
			{
				if (barrier.IsActive() && IsOnLine(barrier, _start.Position, _end.Position, out distance))
				{
					return false;
				}
			}

			return true;
		}

		//-------------------------------------------------------------------------------------------
		// true if the node's collider reaches the line from _start to _end, seen from above.
		// _distance is how far along the line the node lies.
		//
		public static bool IsOnLine(Node _node, Vector3 _start, Vector3 _end, out float _distance)
		{
			Vector3 pos     = _node.Position;
			float lineX     = _end.x - _start.x;
			float lineZ     = _end.z - _start.z;
			float lengthSq  = lineX * lineX + lineZ * lineZ;
			float t         = lengthSq > 0f ? Mathf.Clamp01(((pos.x - _start.x) * lineX + (pos.z - _start.z) * lineZ) / lengthSq) : 0f;
			float dx        = _start.x + lineX * t - pos.x;
			float dz        = _start.z + lineZ * t - pos.z;
			float radius    = _node.GetComponent<Collider>().bounds.extents.x;

			_distance = t * Mathf.Sqrt(lengthSq);
			return dx * dx + dz * dz < radius * radius;
		}

		public bool HasConnectionTo(City _city)
		{
			foreach (Connection connection in m_connections)
			{
				if (connection.EndCity == _city)
				{
					return true;
				}
			}

			return false;
		}

		//-------------------------------------------------------------------------------------------
		// connects the city to _city, unless they are connected already.
		//
		public void AddConnection(City _city)
		{
			if (HasConnectionTo(_city))
			{
				return;
			}

			Connection connection = new GameObject("Connection").AddComponent<Connection>();
			connection.transform.SetParent(transform);
			connection.Init(m_city, _city);
			m_connections.Add(connection);
			Game.Instance.Playfield.RegisterConnection(connection);
		}

		public void CutConnectionToCity(City _city)
		{
			foreach (Connection connection in Connections)
			{
				if (connection.EndCity == _city)
				{
					CutConnection(connection);
				}
			}
		}

		//-------------------------------------------------------------------------------------------
		// removes a connection; units on their way are lost.
		//
		public void CutConnection(Connection _connection)
		{
			if (!m_connections.Remove(_connection))
			{
				return;
			}

			Game.Instance.Playfield.RemoveConnection(_connection);
			_connection.Kill();
		}

		public void CutAllConnections()
		{
			foreach (Connection connection in Connections)
			{
				CutConnection(connection);
			}
		}
	}
}
