// Stand-in for Unity's player loop, Time, coroutines and yield instructions. Not Unity API:
// PlayerLoop.Step runs one frame (Start, Update, coroutines, LateUpdate, OnFrame, end-of-frame
// coroutines, deferred Destroy); PlayerLoop.Reset clears the scene for tests.
// Unity's messages are found by reflection, private ones and those declared
// in base classes too; an exception in one is logged (or rethrown when ThrowExceptions is set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<GameObject> s_deferred = new List<GameObject>();
		static int s_deferDepth;

		// deltaTime, unscaledDeltaTime; raised after LateUpdate.
		public static event Action<float, float> OnFrame;

		// Rethrow exceptions from messages and coroutines instead of logging them (tests).
		public static bool ThrowExceptions { get; set; }

		public static void Step(float _deltaTime = 1f / 30f)
		{
			Time.BeginFrame(_deltaTime);
			Input.BeginFrame();
			foreach (MonoBehaviour b in Behaviours.ToArray())
			{
				if (b.m_started || !b.m_enableSent || b.m_destroyed)
					continue;
				b.m_started = true;
				if (Call(b, FindMethod(b.GetType(), "Start", false), null) is IEnumerator routine && b.gameObject.activeInHierarchy)
					StartCoroutine(b, routine);
			}
			// No FixedUpdate is sent and no physics step runs; Unity calls FixedUpdate before
			// Update at fixedDeltaTime intervals, while this stub only stores fixedDeltaTime.
			RunMessage("Update");
			RunCoroutines(false);
			RunMessage("LateUpdate");
			try
			{
				OnFrame?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);
			}
			catch (Exception e)
			{
				Report(e);
			}
			RunCoroutines(true);
			for (int pass = 0; pass < 10 && s_pendingDestroy.Count > 0; pass++)
			{
				List<KeyValuePair<Object, float>> due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
				if (due.Count == 0)
					break;
				s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
				foreach (KeyValuePair<Object, float> p in due)
					DestroyNow(p.Key);
			}
		}

		public static void Reset()
		{
			bool rethrow = ThrowExceptions;
			ThrowExceptions = false;
			try
			{
				foreach (GameObject go in Objects.ToArray())
					if (!go.m_destroyed && go.transform.parent == null)
						DestroyNow(go);
			}
			finally
			{
				ThrowExceptions = rethrow;
			}
			Objects.Clear();
			Behaviours.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			s_deferred.Clear();
			s_deferDepth = 0;
			Resources.ClearPrefabs();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Social.Reset();
			PlayerPrefs.Unload();
			Application.HasQuit = false;
		}

		//-------------------------------------------------------------------------------------------
		// messages
		internal static void SendToAll(string _message, object _arg)
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (b.m_awoken && !b.m_destroyed && b.gameObject.activeInHierarchy)
					Send(b, _message, _arg, true);
		}

		static void RunMessage(string _message)
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (b.m_started && b.m_enableSent && !b.m_destroyed)
					Call(b, FindMethod(b.GetType(), _message, false), null);
		}

		internal static bool Send(MonoBehaviour _target, string _message, object _arg = null, bool _hasArg = false)
		{
			Message message = FindMethod(_target.GetType(), _message, _hasArg);
			Call(_target, message, _arg);
			return message != null;
		}

		sealed class Message
		{
			public MethodInfo Method;
			public Type Parameter;
		}

		static readonly Dictionary<(Type, string, bool), Message> s_methods = new Dictionary<(Type, string, bool), Message>();

		static Message FindMethod(Type _type, string _name, bool _hasArg)
		{
			if (s_methods.TryGetValue((_type, _name, _hasArg), out Message found))
				return found;
			MethodInfo withArg = null, withoutArg = null;
			for (Type t = _type; t != null && t != typeof(MonoBehaviour) && withoutArg == null && withArg == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != _name || m.IsGenericMethodDefinition)
						continue;
					int count = m.GetParameters().Length;
					if (count == 0)
						withoutArg = m;
					else if (count == 1 && _hasArg)
						withArg = m;
				}
			}
			MethodInfo method = withArg ?? withoutArg;
			return s_methods[(_type, _name, _hasArg)] = method == null ? null
				: new Message { Method = method, Parameter = method == withArg ? withArg.GetParameters()[0].ParameterType : null };
		}

		static object Call(MonoBehaviour _target, Message _message, object _arg)
		{
			if (_message == null)
				return null;
			object[] args = null;
			if (_message.Parameter != null)
				args = new[] { _arg ?? (_message.Parameter.IsValueType ? Activator.CreateInstance(_message.Parameter) : null) };
			try
			{
				return _message.Method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Report(e);
				return null;
			}
		}

		static void Report(Exception _e)
		{
			if (ThrowExceptions)
				ExceptionDispatchInfo.Capture(_e).Throw();
			Debug.LogException(_e);
		}

		//-------------------------------------------------------------------------------------------
		// activation: Awake once the object is first active, OnEnable/OnDisable as the state changes
		internal static void BeginDefer() { s_deferDepth++; }
		internal static void Deferred(GameObject _go) { if (!s_deferred.Contains(_go)) s_deferred.Add(_go); }

		internal static void EndDefer()
		{
			if (--s_deferDepth > 0)
				return;
			GameObject[] list = s_deferred.ToArray();
			s_deferred.Clear();
			foreach (GameObject go in list)
				if (!go.m_destroyed)
					RefreshHierarchy(go);
		}

		internal static void RefreshHierarchy(GameObject _go)
		{
			if (s_deferDepth > 0)
			{
				Deferred(_go);
				return;
			}
			foreach (Component c in _go.m_components.ToArray())
				Refresh(c);
			foreach (Transform child in _go.transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf)
					RefreshHierarchy(child.m_gameObject);
		}

		internal static void Refresh(Component _c)
		{
			GameObject go = _c.m_gameObject;
			if (s_deferDepth > 0)
			{
				Deferred(go);
				return;
			}
			if (_c.m_destroyed)
				return;
			if (!_c.m_awoken && go.activeInHierarchy)
			{
				_c.m_awoken = true;
				if (_c is MonoBehaviour mb)
					Send(mb, "Awake");
			}
			if (_c is Behaviour b)
			{
				bool on = b.m_awoken && b.enabled && !b.m_destroyed && go.activeInHierarchy;
				if (on != b.m_enableSent)
				{
					b.m_enableSent = on;
					if (b is MonoBehaviour m)
						Send(m, on ? "OnEnable" : "OnDisable");
				}
			}
			if (_c is MonoBehaviour owner && !go.activeInHierarchy)
				StopCoroutines(owner, null, null);
		}

		//-------------------------------------------------------------------------------------------
		// destroying
		internal static void QueueDestroy(Object _obj, float _delay)
		{
			s_pendingDestroy.Add(new KeyValuePair<Object, float>(_obj, Time.time + _delay));
		}

		internal static void DestroyNow(Object _obj)
		{
			if (_obj.m_destroyed)
				return;
			var all = new List<GameObject>();
			if (_obj is GameObject go)
			{
				Gather(go, all);
				foreach (GameObject g in all)
					g.m_destroying = true;
			}
			else if (_obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
				return;
			}
			var comps = new List<Component>();
			if (_obj is Component single)
				comps.Add(single);
			foreach (GameObject g in all)
				comps.AddRange(g.m_components);
			foreach (Component c in comps)
			{
				if (c is Behaviour b && b.m_enableSent)
				{
					b.m_enableSent = false;
					if (b is MonoBehaviour m)
						Send(m, "OnDisable");
				}
				if (c is MonoBehaviour owner)
					StopCoroutines(owner, null, null);
			}
			foreach (Component c in comps)
				if (c.m_awoken && c is MonoBehaviour m)
					Send(m, "OnDestroy");
			if (_obj is GameObject root)
			{
				root.transform.m_parent?.m_children.Remove(root.transform);
				root.transform.m_parent = null;
			}
			_obj.m_destroyed = true;
			foreach (GameObject g in all)
			{
				g.m_destroyed = true;
				Objects.Remove(g);
			}
			foreach (Component c in comps)
			{
				c.m_destroyed = true;
				c.m_gameObject.m_components.Remove(c);
				if (c is MonoBehaviour b)
					Behaviours.Remove(b);
			}
		}

		static void Gather(GameObject _go, List<GameObject> _all)
		{
			_all.Add(_go);
			foreach (Transform child in _go.transform.m_children)
				Gather(child.m_gameObject, _all);
		}

		// Takes a hierarchy out of the scene (a prefab template): no messages, no Find, no physics.
		internal static void MakeAsset(GameObject _go)
		{
			var all = new List<GameObject>();
			Gather(_go, all);
			foreach (GameObject g in all)
			{
				Objects.Remove(g);
				foreach (Component c in g.m_components)
					if (c is MonoBehaviour b)
						Behaviours.Remove(b);
			}
		}

		//-------------------------------------------------------------------------------------------
		// coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			var co = new Coroutine(_owner, _routine);
			s_coroutines.Add(co);
			co.Advance();
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour _owner, Coroutine _co, IEnumerator _routine)
		{
			foreach (Coroutine c in s_coroutines)
				if (c.m_owner == (object)_owner && ((_co == null && _routine == null) || c == _co || c.m_root == _routine))
					c.m_done = true;
		}

		static void RunCoroutines(bool _endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done)
					continue;
				if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy)
					co.m_done = true;
				else if (co.Ready(_endOfFrame))
					co.Advance();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void ReportCoroutine(Exception _e) { Report(_e); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		bool m_endOfFrame, m_realtime;
		float m_resumeAt;
		Coroutine m_waitFor;
		List<Coroutine> m_waiters;
		int m_lastFrame;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_owner = _owner;
			m_root = _routine;
			m_stack.Push(_routine);
		}

		internal bool Ready(bool _endOfFrame)
		{
			if (_endOfFrame || m_endOfFrame)
				return _endOfFrame && m_endOfFrame;
			if (m_lastFrame == Time.frameCount)
				return false;
			if (m_waitFor != null)
				return m_waitFor.m_done;
			return (m_realtime ? Time.unscaledTime : Time.time) >= m_resumeAt;
		}

		internal void Advance()
		{
			m_lastFrame = Time.frameCount;
			m_waitFor = null;
			m_endOfFrame = m_realtime = false;
			m_resumeAt = float.NegativeInfinity;
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					m_done = true;
					PlayerLoop.ReportCoroutine(e);
					break;
				}
				if (!more)
				{
					m_stack.Pop();
					m_done = m_stack.Count == 0;
					continue;
				}
				switch (top.Current)
				{
					case WaitForSeconds w:
						m_resumeAt = Time.time + w.m_seconds;
						return;
					case WaitForSecondsRealtime w:
						m_resumeAt = Time.unscaledTime + w.m_seconds;
						m_realtime = true;
						return;
					case WaitForEndOfFrame _:
						m_endOfFrame = true;
						return;
					case Coroutine c:
						m_waitFor = c;
						(c.m_waiters = c.m_waiters ?? new List<Coroutine>()).Add(this);
						return;
					case IEnumerator nested:
						m_stack.Push(nested);
						continue;
					default:
						return;
				}
			}
			// a coroutine waiting for this one goes on in the same frame
			foreach (Coroutine waiter in m_waiters ?? new List<Coroutine>())
				if (!waiter.m_done && waiter.m_waitFor == this && waiter.m_owner.gameObject.activeInHierarchy)
					waiter.Advance();
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float _seconds) { m_seconds = _seconds; }
	}

	/// <summary>
	/// It has no constructor that takes seconds, so m_seconds stays 0 and a yield resumes on the
	/// next frame; Unity's constructor takes the real-time seconds to wait.
	/// </summary>
	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void BeginFrame(float _dt)
		{
			frameCount++;
			unscaledDeltaTime = _dt;
			// The step is not capped here; Unity limits deltaTime to Time.maximumDeltaTime.
			deltaTime = _dt * timeScale;
			unscaledTime += _dt;
			time += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
