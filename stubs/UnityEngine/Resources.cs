// Stand-in for Unity's UnityEngine.Resources and TextAsset. Not Unity API: Resources.RegisterPrefab
// (the host builds prefabs in code). Load<GameObject> gives the prefab's inactive template, which
// Instantiate turns into a new factory() object; Load of a component type builds the template's content
// once (inactive, outside the scene) and returns its component. Load<TextAsset> reads the file
// Assets/**/Resources/<path>.<any extension> under the working directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		static readonly HashSet<GameObject> s_built = new HashSet<GameObject>();

		public static void RegisterPrefab(string _path, Func<GameObject> _factory)
		{
			var template = new GameObject(Path.GetFileName(_path)) { m_factory = _factory, m_activeSelf = false };
			PlayerLoop.MakeAsset(template);
			s_prefabs[_path] = template;
		}

		internal static void ClearPrefabs()
		{
			s_prefabs.Clear();
			s_built.Clear();
		}

		public static T Load<T>(string _path) where T : Object { return LoadOfType(_path, typeof(T)) as T; }

		static Object LoadOfType(string _path, Type _type)
		{
			if (s_prefabs.TryGetValue(_path, out GameObject template))
			{
				if (_type.IsAssignableFrom(typeof(GameObject)))
					return template;
				if (typeof(Component).IsAssignableFrom(_type))
					return BuildContent(_path, template).GetComponent(_type);
			}
			if (_type.IsAssignableFrom(typeof(TextAsset)))
			{
				// Unlike Unity, which loads text assets from the data built into the player, this
				// stub reads the file from disk under the working directory's Assets folder on
				// each call, and gives null when no Assets folder or matching file exists.
				string file = FindFile(_path);
				if (file != null)
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(_path) };
			}
			return null;
		}

		static GameObject BuildContent(string _path, GameObject _template)
		{
			if (s_built.Contains(_template))
				return _template;
			PlayerLoop.BeginDefer();
			try
			{
				GameObject content = _template.m_factory();
				content.m_activeSelf = false;
				content.m_factory = _template.m_factory;
				content.name = _template.name;
				PlayerLoop.MakeAsset(content);
				s_built.Add(content);
				return s_prefabs[_path] = content;
			}
			finally
			{
				PlayerLoop.EndDefer();
			}
		}

		static string FindFile(string _path)
		{
			if (!Directory.Exists("Assets"))
				return null;
			foreach (string dir in Directory.GetDirectories("Assets", "Resources", SearchOption.AllDirectories))
			{
				string candidate = Path.Combine(dir, _path);
				string folder = Path.GetDirectoryName(candidate);
				if (!Directory.Exists(folder))
					continue;
				foreach (string file in Directory.GetFiles(folder, Path.GetFileName(candidate) + ".*"))
					if (!file.EndsWith(".meta") && Path.GetFileNameWithoutExtension(file) == Path.GetFileName(candidate))
						return file;
				if (File.Exists(candidate))
					return candidate;
			}
			return null;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		internal TextAsset(byte[] _bytes) { m_bytes = _bytes; }

		public byte[] bytes { get { return m_bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}
}
