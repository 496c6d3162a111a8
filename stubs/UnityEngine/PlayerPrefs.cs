// Stand-in for Unity's UnityEngine.PlayerPrefs: ints and strings kept in the JSON file
// PlayerPrefs.json under Application.persistentDataPath. Every change is written at once (so a run
// that ends without Save keeps them); it is read again when persistentDataPath changes.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			WriteIndented = true
		};
		static Store s_store;
		static string s_loadedPath;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Data
		{
			get
			{
				if (s_store == null || s_loadedPath != FilePath)
				{
					s_loadedPath = FilePath;
					s_store = File.Exists(s_loadedPath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_loadedPath), s_options) : new Store();
				}
				return s_store;
			}
		}

		/// <summary>
		/// Unload is not part of Unity's PlayerPrefs: it drops the cached store, so the next access
		/// reads PlayerPrefs.json again.
		/// </summary>
		internal static void Unload() { s_store = null; }

		public static int GetInt(string _key, int _default = 0) { return Data.Ints.TryGetValue(_key, out int v) ? v : _default; }
		public static string GetString(string _key, string _default = "") { return Data.Strings.TryGetValue(_key, out string v) ? v : _default; }
		public static bool HasKey(string _key) { return Data.Ints.ContainsKey(_key) || Data.Strings.ContainsKey(_key); }

		public static void SetInt(string _key, int _value) { Remove(_key); Data.Ints[_key] = _value; Save(); }
		public static void SetString(string _key, string _value) { Remove(_key); Data.Strings[_key] = _value ?? string.Empty; Save(); }
		public static void DeleteKey(string _key) { Remove(_key); Save(); }

		public static void Save()
		{
			// Here Save writes a file; Unity uses platform storage such as the Windows registry.
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, s_options));
		}

		static void Remove(string _key)
		{
			Data.Ints.Remove(_key);
			Data.Strings.Remove(_key);
		}
	}
}
