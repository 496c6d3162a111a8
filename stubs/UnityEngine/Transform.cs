// Stand-in for Unity's UnityEngine.Transform and RectTransform: the parent/child tree with local
// position, rotation and scale, and world values derived from them. Every GameObject's transform is
// a RectTransform; its anchoredPosition is the local position's x and y.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		internal void CopyLocal(Transform _src)
		{
			m_localPosition = _src.m_localPosition;
			m_localRotation = _src.m_localRotation;
			m_localScale = _src.m_localScale;
			if (this is RectTransform rt && _src is RectTransform srt)
				rt.CopyRect(srt);
		}

		//-------------------------------------------------------------------------------------------
		// local and world values
		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value.normalized; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>
		/// Scales are multiplied component by component up the chain, ignoring rotation; Unity
		/// derives lossyScale from the world matrix, so the two differ under rotated, non-uniformly
		/// scaled parents.
		/// </summary>
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 _p)
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, _p);
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 _p)
		{
			Vector3 p = m_parent == null ? _p : m_parent.InverseTransformPoint(_p);
			p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
		}

		static float Div(float _a, float _b) { return _b == 0f ? 0f : _a / _b; }

		public Vector3 TransformDirection(Vector3 _d) { return rotation * _d; }

		public void Rotate(Vector3 _eulers, Space _relativeTo = Space.Self)
		{
			if (_relativeTo == Space.Self)
				localRotation = m_localRotation * Quaternion.Euler(_eulers);
			else
				rotation = Quaternion.Euler(_eulers) * rotation;
		}

		public void LookAt(Transform _target, Vector3 _worldUp) { LookAt(_target.position, _worldUp); }

		public void LookAt(Vector3 _worldPosition, Vector3 _worldUp)
		{
			Vector3 dir = _worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, _worldUp);
		}

		//-------------------------------------------------------------------------------------------
		// hierarchy
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform _parent) { SetParent(_parent, true); }

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			if (_parent == m_parent)
				return;
			for (Transform t = _parent; t != null; t = t.m_parent)
				if (t == this)
				{
					Debug.LogError("Can't make a transform a child of itself or of its children");
					return;
				}
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = _parent;
			_parent?.m_children.Add(this);
			if (_worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			PlayerLoop.RefreshHierarchy(m_gameObject);
		}

		public Transform Find(string _name)
		{
			Transform t = this;
			foreach (string part in _name.Split('/'))
			{
				t = t.m_children.Find(c => c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		internal RectTransform() { }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// anchoredPosition here is just the local x and y, ignoring anchors, pivot and parent
		/// size; in Unity it is measured from the anchor reference point, so the two agree only
		/// when that point is the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		internal void CopyRect(RectTransform _src)
		{
			sizeDelta = _src.sizeDelta;
			pivot = _src.pivot;
			anchorMin = _src.anchorMin;
			anchorMax = _src.anchorMax;
		}
	}
}
