namespace GarneRa.utility {
	/// <summary>
	/// Counter for building consecutive int constants in static initialisers: Init starts a new
	/// sequence, every Inc returns the next value.
	/// </summary>
	public static class Enum {
		private static int m_counter;

		public static int Init(int _start) {
			m_counter = _start;
			return m_counter;
		}

		public static int Inc() {
			return ++m_counter;
		}
	}
}
