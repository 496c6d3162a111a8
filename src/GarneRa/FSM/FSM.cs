using System;
using System.Collections.Generic;

namespace GarneRa.FSM {
	/// <summary>
	/// A small finite state machine. Each state is a function that receives ON_ENTER and ON_LEAVE,
	/// and transitions are conditions polled in Update, at most one state change per call.
	/// </summary>
	public class FSM {
		public const int ON_ENTER = 0;
		public const int ON_LEAVE = 1;

		public const int NO_STATE = -1;

		private class State {
			public Action<int> Function;
			public string Name;
			public List<KeyValuePair<Func<bool>, int>> Transitions = new List<KeyValuePair<Func<bool>, int>>();
		}

		private readonly Dictionary<int, State> m_states = new Dictionary<int, State>();
		private readonly string m_name;
		private int m_currentState = NO_STATE;
		private int m_lastState = NO_STATE;

		public FSM(string _name) {
			m_name = _name;
		}

		public void AddState(int _state, Action<int> _stateFunction, string _name) {
			m_states[_state] = new State { Function = _stateFunction, Name = _name };
		}

		public void AddTransition(int _fromState, Func<bool> _condition, int _toState) {
			State state;
			if (!m_states.TryGetValue(_fromState, out state))
				throw new ApplicationException(m_name + ": transition from unknown state " + _fromState);

			state.Transitions.Add(new KeyValuePair<Func<bool>, int>(_condition, _toState));
		}

		/// <summary>
		/// Leaves the current state, then enters the new one. While the old state's ON_LEAVE runs,
		/// GetState still returns the old state; during ON_ENTER it returns the new one.
		/// </summary>
		public void SetState(int _state) {
			State next;
			if (!m_states.TryGetValue(_state, out next))
				throw new ApplicationException(m_name + ": unknown state " + _state);

			State current;
			if (m_states.TryGetValue(m_currentState, out current) && current.Function != null)
				current.Function(ON_LEAVE);

			m_lastState = m_currentState;
			m_currentState = _state;

			if (next.Function != null)
				next.Function(ON_ENTER);
		}

		public int GetState() {
			return m_currentState;
		}

		public int GetLastState() {
			return m_lastState;
		}

		/// <summary>
		/// Takes the first transition of the current state whose condition holds.
		/// </summary>
		public void Update() {
			State current;
			if (!m_states.TryGetValue(m_currentState, out current))
				return;

			foreach (var transition in current.Transitions) {
				if (transition.Key()) {
					SetState(transition.Value);
					return;
				}
			}
		}
	}
}
