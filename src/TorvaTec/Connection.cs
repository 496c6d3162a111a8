using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A connection from one city to another. It sends a unit every SendSpeed seconds while its
	/// start city has units; units travel at LineSpeed and support or attack the end city. An
	/// active barrier on the line stops sending and destroys the units that reach it.
	/// </summary>
	public class Connection : MonoBehaviour
	{
		public static readonly Color    LINE_COLOR_INVALID  = new Color(1f, 0.2f, 0.2f, 1f);   // line to a city that cannot be connected
		public static readonly Color    LINE_COLOR_CUT      = new Color(1f, 1f, 1f, 0.5f);     // line that cuts connections

		public City                     StartCity           { get; private set; }
		public City                     EndCity             { get; private set; }
		public Vector3                  StartPoint          { get { return StartCity.Position; } }
		public Vector3                  EndPoint            { get { return EndCity.Position; } }

		private readonly List<Unit>     m_units             = new List<Unit>();
		private float                   m_sendTimer;
		private bool                    m_alive;

		/// <summary>
		/// A unit on its way: the distance it has travelled, and its owner and attack from when it
		/// was sent.
		/// </summary>
		private class Unit
		{
			public float        Distance;
			public float        Attack;
			public PlayerData   Owner;
		}

		public void Init(City _startCity, City _endCity)
		{
			StartCity   = _startCity;
			EndCity     = _endCity;
			name        = "Connection_" + _startCity.name + "_" + _endCity.name;
			m_sendTimer = 0f;
			m_alive     = true;
			m_units.Clear();
		}

		//-------------------------------------------------------------------------------------------
		// stops the connection and destroys its object; units on their way are lost.
		//
		public void Kill()
		{
			m_alive = false;
			m_units.Clear();
			Destroy(gameObject);
		}

		private void Update()
		{
			if (!m_alive || !Game.Instance.IsPlaying())
			{
				return;
			}

			float length    = Vector3.Distance(StartPoint, EndPoint);
			float blockedAt = GetBlockedDistance();

			MoveUnits(length, blockedAt);
			SendUnit(blockedAt < length);
		}

		private void MoveUnits(float _length, float _blockedAt)
		{
			float step = StartCity.Data.LineSpeed * Time.deltaTime;
			for (int i = 0; i < m_units.Count; i++)
			{
				Unit unit       = m_units[i];
				unit.Distance  += step;
				if (unit.Distance < _blockedAt && unit.Distance < _length)
				{
					continue;
				}

				m_units.RemoveAt(i);
				--i;
				if (unit.Distance < _blockedAt)
				{
					EndCity.ReceiveUnit(unit.Owner, unit.Attack);
				}
			}
		}

		private void SendUnit(bool _blocked)
		{
			m_sendTimer -= Time.deltaTime;
			if (_blocked || m_sendTimer > 0f || StartCity.Container.VirusCount < 1f)
			{
				return;
			}

			m_sendTimer                         = StartCity.Data.SendSpeed;
			StartCity.Container.VirusCount     -= 1f;
			m_units.Add(new Unit { Distance = 0f, Attack = StartCity.Data.Attack, Owner = StartCity.Owner });
		}

		//-------------------------------------------------------------------------------------------
		// distance along the line to the nearest active barrier, float.MaxValue if none.
		//
		private float GetBlockedDistance()
		{
			float result = float.MaxValue;
			float distance;
			foreach (Barrier barrier in Game.Instance.Playfield.BarrierList)
			{
				if (barrier.IsActive() && NodeConnectionHandler.IsOnLine(barrier, StartPoint, EndPoint, out distance) && distance < result)
				{
					result = distance;
				}
			}

			return result;
		}
	}
}
