// Stands in for PoolManager's SpawnPool (PathologicalGames): instances of the prefabs from Resources.Load<GameObject>(name),
// reused after Despawn; OnSpawned / OnDespawned run on the instance's components when they have them.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PathologicalGames
{
	public sealed class SpawnPool : MonoBehaviour
	{
		private readonly Dictionary<string, Stack<Transform>> m_despawned = new Dictionary<string, Stack<Transform>>();
		private readonly Dictionary<Transform, string> m_spawned = new Dictionary<Transform, string>();

		/// <summary>
		/// Spawns under this pool's transform.
		/// </summary>
		public Transform Spawn(string _prefabName)
		{
			return Spawn(_prefabName, transform);
		}

		public Transform Spawn(string _prefabName, Transform _parent)
		{
			Transform instance = null;

			Stack<Transform> despawned;
			if (m_despawned.TryGetValue(_prefabName, out despawned))
			{
				// Instances destroyed while despawned are dropped.
				while (despawned.Count > 0 && !instance)
					instance = despawned.Pop();
			}

			if (!instance)
			{
				GameObject prefab = Resources.Load<GameObject>(_prefabName);
				if (!prefab)
					throw new System.ArgumentException("SpawnPool: no prefab named " + _prefabName + ".");
				instance = ((GameObject)Instantiate(prefab)).transform;
			}

			instance.SetParent(_parent);
			m_spawned[instance] = _prefabName;
			instance.gameObject.SetActive(true);
			SendPoolMessage(instance, "OnSpawned");
			return instance;
		}

		/// <summary>
		/// Deactivates the instance and keeps it for the next Spawn of its prefab.
		/// </summary>
		public void Despawn(Transform _instance)
		{
			string prefabName;
			if (!_instance || !m_spawned.TryGetValue(_instance, out prefabName))
			{
				Debug.LogWarning("SpawnPool: " + (_instance ? _instance.name : "null") + " was not spawned by this pool.");
				return;
			}

			m_spawned.Remove(_instance);
			SendPoolMessage(_instance, "OnDespawned");
			_instance.gameObject.SetActive(false);
			_instance.SetParent(transform);

			Stack<Transform> despawned;
			if (!m_despawned.TryGetValue(prefabName, out despawned))
			{
				despawned = new Stack<Transform>();
				m_despawned.Add(prefabName, despawned);
			}
			despawned.Push(_instance);
		}

		/// <summary>
		/// Calls _message() or _message(SpawnPool) on every component of the instance and its active children.
		/// </summary>
		private void SendPoolMessage(Transform _instance, string _message)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

			foreach (MonoBehaviour component in _instance.GetComponentsInChildren<MonoBehaviour>())
			{
				for (System.Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					MethodInfo method = type.GetMethod(_message, flags, null, System.Type.EmptyTypes, null);
					if (method != null)
					{
						method.Invoke(component, null);
						break;
					}

					method = type.GetMethod(_message, flags, null, new[] { typeof(SpawnPool) }, null);
					if (method != null)
					{
						method.Invoke(component, new object[] { this });
						break;
					}
				}
			}
		}
	}
}
