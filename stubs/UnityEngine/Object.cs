// Stand-in for Unity's UnityEngine.Object: the base of every engine object. Holds the name, the
// "fake null" (an object compares equal to null and converts to false once destroyed), deferred
// Destroy, FindObject(s)OfType and Instantiate. A prefab registered with Resources.RegisterPrefab
// is instantiated by running its factory; any other GameObject is cloned component by component.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		readonly int m_instanceId = ++s_nextId;
		string m_name = string.Empty;
		internal bool m_destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string _name) { m_name = _name ?? string.Empty; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_instanceId; }
		public override bool Equals(object _other) { return _other is Object o ? this == o : _other == null && IsNull(this); }

		static bool IsNull(Object _o) { return ReferenceEquals(_o, null) || _o.m_destroyed; }

		public static implicit operator bool(Object _o) { return !IsNull(_o); }

		public static bool operator ==(Object _a, Object _b)
		{
			if (ReferenceEquals(_a, _b))
				return true;
			bool aNull = IsNull(_a), bNull = IsNull(_b);
			return aNull && bNull;
		}

		public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

		//-------------------------------------------------------------------------------------------
		// destroying
		public static void Destroy(Object _obj) { Destroy(_obj, 0f); }
		public static void Destroy(Object _obj, float _delay)
		{
			if (!IsNull(_obj))
				PlayerLoop.QueueDestroy(_obj, _delay);
		}

		//-------------------------------------------------------------------------------------------
		// finding
		public static T FindObjectOfType<T>(bool _includeInactive = false) where T : Object
		{
			foreach (T t in FindAll<T>(_includeInactive))
				return t;
			return null;
		}

		public static T[] FindObjectsOfType<T>(bool _includeInactive = false) where T : Object
		{
			return new List<T>(FindAll<T>(_includeInactive)).ToArray();
		}

		static IEnumerable<T> FindAll<T>(bool _includeInactive) where T : Object
		{
			foreach (GameObject go in PlayerLoop.Objects.ToArray())
			{
				if (go.m_destroyed || (!_includeInactive && !go.activeInHierarchy))
					continue;
				if (go is T g)
					yield return g;
				foreach (Component c in go.m_components)
					if (c is T t)
						yield return t;
			}
		}

		//-------------------------------------------------------------------------------------------
		// instantiating
		public static T Instantiate<T>(T _original) where T : Object { return (T)Clone(_original, null, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T _original, Transform _parent) where T : Object { return Instantiate(_original, _parent, false); }
		public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
		{
			return (T)Clone(_original, _parent, _worldPositionStays, Vector3.zero, Quaternion.identity);
		}

		static Object Clone(Object _original, Transform _parent, bool _stays, Vector3 _pos, Quaternion _rot, bool _place = false)
		{
			if (IsNull(_original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = _original as GameObject ?? (_original as Component)?.gameObject;
			if (source == null)
			{
				// This is a shallow copy, so lists, arrays and other reference fields stay shared
				// with the original; Unity instead builds the copy from the object's serialized
				// data.
				Object copy = (Object)_original.MemberwiseClone();
				copy.m_destroyed = false;
				copy.name = _original.name + "(Clone)";
				return copy;
			}
			GameObject result;
			PlayerLoop.BeginDefer();
			try
			{
				var map = new Dictionary<Object, Object>();
				if (source.m_factory != null)
				{
					result = source.m_factory();
					map[source] = result;
					foreach (Component c in source.m_components)
						map[c] = result.GetComponent(c.GetType());
				}
				else
				{
					result = CloneHierarchy(source, map);
					foreach (KeyValuePair<Object, Object> pair in map)
						if (pair.Key is Component c && !(c is Transform))
							CopyFields(c, (Component)pair.Value, map);
				}
				result.name = source.name + "(Clone)";
				if (_parent != null)
					result.transform.SetParent(_parent, _stays);
				if (_place)
				{
					result.transform.position = _pos;
					result.transform.rotation = _rot;
				}
				PlayerLoop.Deferred(result);
				if (_original is GameObject)
					return result;
				return map.TryGetValue(_original, out Object found) && found != null ? found : result.GetComponent(_original.GetType());
			}
			finally
			{
				PlayerLoop.EndDefer();
			}
		}

		static GameObject CloneHierarchy(GameObject _src, Dictionary<Object, Object> _map)
		{
			var dst = new GameObject(_src.name) { tag = _src.tag, layer = _src.layer };
			dst.m_activeSelf = _src.m_activeSelf;
			_map[_src] = dst;
			_map[_src.transform] = dst.transform;
			dst.transform.CopyLocal(_src.transform);
			foreach (Component c in _src.m_components)
				if (!(c is Transform))
					_map[c] = dst.AddComponent(c.GetType());
			foreach (Transform child in _src.transform)
				CloneHierarchy(child.gameObject, _map).transform.SetParent(dst.transform, false);
			return dst;
		}

		static void CopyFields(Component _src, Component _dst, Dictionary<Object, Object> _map)
		{
			for (Type t = _src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				// Every instance field is copied here, including private and non-serialized ones,
				// and plain reference objects are shared rather than duplicated; Unity copies only
				// serialized fields, and the rest get their initial values. Each UnityEvent also
				// becomes a new empty one here, whereas Unity keeps the persistent listeners held
				// in the serialized data.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(_src);
					if (value is Object o && _map.TryGetValue(o, out Object mapped))
						value = mapped;
					else if (value is Events.UnityEventBase)
						value = Activator.CreateInstance(value.GetType());
					f.SetValue(_dst, value);
				}
			}
		}
	}

	// Stand-in for Unity's attributes: markers only.
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string _menuName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ImageEffectTransformsToLDR : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

	/// <summary>
	/// It declares no constructor, so its fields can only be set by name; Unity's RequireComponent
	/// has constructors that take one to three component types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
	}
}
