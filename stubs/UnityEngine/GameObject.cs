// Stand-in for Unity's UnityEngine.GameObject: a named, tagged holder of components whose transform
// is always a RectTransform. SetActive sends Awake/OnEnable/OnDisable down the hierarchy; AddComponent
// sends Awake and OnEnable at once when the object is active. Prefab templates (Resources) carry the
// factory that Instantiate runs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_destroying;
		internal Func<GameObject> m_factory;
		readonly RectTransform m_transform;
		string m_tag = "Untagged";

		public GameObject(string _name, params Type[] _components)
		{
			name = _name;
			m_transform = new RectTransform { m_gameObject = this };
			m_components.Add(m_transform);
			PlayerLoop.Objects.Add(this);
			foreach (Type t in _components)
				AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any value is kept here; Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Any string is kept here and null gives "Untagged"; Unity throws for a tag not
			// defined in the Tag Manager.
			set { m_tag = value ?? "Untagged"; }
		}

		//-------------------------------------------------------------------------------------------
		// activation
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.parent)
					if (!t.m_gameObject.m_activeSelf || t.m_gameObject.m_destroying)
						return false;
				return !m_destroyed;
			}
		}

		public void SetActive(bool _value)
		{
			if (m_activeSelf == _value)
				return;
			m_activeSelf = _value;
			PlayerLoop.RefreshHierarchy(this);
		}

		//-------------------------------------------------------------------------------------------
		// components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type _type)
		{
			if (_type.IsAbstract || !typeof(Component).IsAssignableFrom(_type) || typeof(Transform).IsAssignableFrom(_type))
				throw new ArgumentException("Can't add component of type " + _type.Name);
			foreach (RequireComponent req in _type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null)
						AddComponent(needed);
			var c = (Component)Activator.CreateInstance(_type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour b)
				PlayerLoop.Behaviours.Add(b);
			PlayerLoop.Refresh(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T t && !c.m_destroyed)
					return t;
			return default(T);
		}

		public Component GetComponent(Type _type)
		{
			foreach (Component c in m_components)
				if (_type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var result = new List<T>();
			Collect(result, false, false);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool _includeInactive)
		{
			var result = new List<T>();
			Collect(result, true, _includeInactive, true);
			return result.Count > 0 ? result[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
		{
			var result = new List<T>();
			Collect(result, true, _includeInactive);
			return result.ToArray();
		}

		// Depth first, the object itself first; inactive objects only when asked.
		bool Collect<T>(List<T> _result, bool _children, bool _includeInactive, bool _firstOnly = false)
		{
			if (_includeInactive || !_children || activeInHierarchy)
			{
				foreach (Component c in m_components)
				{
					if (c is T t && !c.m_destroyed)
					{
						_result.Add(t);
						if (_firstOnly)
							return true;
					}
				}
			}
			if (_children)
				foreach (Transform child in m_transform.m_children.ToArray())
					if (child.m_gameObject.Collect(_result, true, _includeInactive, _firstOnly) && _firstOnly)
						return true;
			return false;
		}

		//-------------------------------------------------------------------------------------------
		// finding (active objects of the scene)
		public static GameObject Find(string _name)
		{
			string[] path = _name.Trim('/').Split('/');
			foreach (GameObject go in PlayerLoop.Objects)
			{
				if (go.name != path[path.Length - 1] || !go.activeInHierarchy)
					continue;
				Transform t = go.transform;
				int i = path.Length - 2;
				for (; i >= 0 && t.parent != null && t.parent.name == path[i]; i--)
					t = t.parent;
				if (i < 0 && (!_name.StartsWith("/") || t.parent == null))
					return go;
			}
			return null;
		}
	}
}
