// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent lists of runtime
// listeners (AddListener, RemoveAllListeners, Invoke).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 _arg0);

	public abstract class UnityEventBase { }

	/// <summary>
	/// No RemoveListener here, unlike Unity's UnityEvent.
	/// </summary>
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction _call) { m_listeners.Add(_call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in m_listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> _call) { m_listeners.Add(_call); }

		public void Invoke(T0 _arg0)
		{
			foreach (UnityAction<T0> call in m_listeners.ToArray())
				call(_arg0);
		}
	}
}
