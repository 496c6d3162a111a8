using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The line a finger drags from a city, in screen space. It keeps the cities that the start
	/// city can connect to selected while the line exists.
	/// </summary>
	public class LineData : MonoBehaviour
	{
		public City                 StartCity       { get; private set; }
		public City                 EndCity         { get; set; }
		public Vector2              Start           { get; private set; }   // screen position where the line began
		public Vector2              End             { get; private set; }   // current screen position of the finger

		private readonly List<City> m_cityList      = new List<City>();     // cities the start city can connect to
		private int                 m_width;
		private Color               m_color;

		public void Init(Vector2 _position, City _startCity, int _width, Color _color)
		{
			StartCity   = _startCity;
			EndCity     = null;
			Start       = _position;
			End         = _position;
			m_width     = _width;
			m_color     = _color;
			m_cityList.Clear();
		}

		//-------------------------------------------------------------------------------------------
		// selects every city that _start can connect to and deselects those it no longer can. The
		// end city keeps the highlight the player gave it.
		//
		public void UpdateCityList(City _start, City _end, List<City> _cities, List<Barrier> _barriers)
		{
			foreach (City city in _cities)
			{
				if (city == _start)
				{
					continue;
				}

				bool connectable = NodeConnectionHandler.Connectable(_cities, _barriers, _start, city);
				if (connectable)
				{
					if (!m_cityList.Contains(city))
					{
						m_cityList.Add(city);
					}

					if (city != _end && !city.IsSelected())
					{
						city.Select(true);
					}
				}
				else if (m_cityList.Remove(city) && city != _end)
				{
					city.Select(false);
				}
			}
		}

		public void Move(Vector2 _position, Color _color)
		{
			End     = _position;
			m_color = _color;
		}

		public bool IsInConnectionList(City _city)
		{
			return m_cityList.Contains(_city);
		}

		public void UpdateLineColor(Color _color)
		{
			m_color = _color;
		}

		//-------------------------------------------------------------------------------------------
		// deselects the listed cities and forgets the line's cities. The caller despawns the line.
		//
		public void Kill()
		{
			foreach (City city in m_cityList)
			{
				city.Select(false);
			}

			m_cityList.Clear();
			StartCity   = null;
			EndCity     = null;
		}
	}
}
