using UnityEngine;

namespace GarneRa.utility {
	public static class Utils {
		/// <summary>
		/// Instantiates the prefab at Resources/_path under _parent, names it and returns its
		/// component T (null if the prefab has none).
		/// </summary>
		public static T InstantiateFromResource<T>(string _path, Transform _parent, string _name) where T : Component {
			GameObject prefab = Resources.Load<GameObject>(_path);
			if (prefab == null)
				throw new System.ApplicationException("prefab not found: " + _path);

			GameObject instance = Object.Instantiate(prefab, _parent);
			instance.name = _name;
			return instance.GetComponent<T>();
		}

		/// <summary>
		/// Local position zero, no rotation, scale one.
		/// </summary>
		public static void ResetItemTransform(this Transform _transform) {
			_transform.localPosition = Vector3.zero;
			_transform.localRotation = Quaternion.identity;
			_transform.localScale = Vector3.one;
		}
	}
}
