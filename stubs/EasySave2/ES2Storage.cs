// Stands in for Easy Save 2's save locations: PlayerPrefs (base64 text), File (under Application.persistentDataPath
// unless the path is absolute), Memory (this process only) and Resources (read-only TextAssets).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal static class ES2Storage
{
	private static readonly Dictionary<string, byte[]> m_memory = new Dictionary<string, byte[]>();

	public static string FilePath(string _identifier)
	{
		return Path.IsPathRooted(_identifier) ? _identifier : Path.Combine(Application.persistentDataPath, _identifier);
	}

	/// <summary>
	/// "Levels/Level1.bytes" is the TextAsset "Levels/Level1".
	/// </summary>
	private static string ResourcePath(string _identifier)
	{
		string extension = Path.GetExtension(_identifier);
		return string.IsNullOrEmpty(extension) ? _identifier : _identifier.Substring(0, _identifier.Length - extension.Length);
	}

	public static bool Exists(string _identifier, ES2Settings _settings)
	{
		switch (_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.PlayerPrefs:
				return PlayerPrefs.HasKey(_identifier);
			case ES2Settings.SaveLocation.File:
				return File.Exists(FilePath(_identifier));
			case ES2Settings.SaveLocation.Resources:
				return Resources.Load<TextAsset>(ResourcePath(_identifier)) != null;
			default:
				return m_memory.ContainsKey(_identifier);
		}
	}

	/// <summary>
	/// The stored bytes; throws FileNotFoundException when there are none.
	/// </summary>
	public static byte[] Load(string _identifier, ES2Settings _settings)
	{
		switch (_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.PlayerPrefs:
				if (!PlayerPrefs.HasKey(_identifier))
					break;
				try
				{
					return Convert.FromBase64String(PlayerPrefs.GetString(_identifier));
				}
				catch (FormatException)
				{
					throw new IOException("ES2: PlayerPrefs entry " + _identifier + " is not a save.");
				}
			case ES2Settings.SaveLocation.File:
				if (File.Exists(FilePath(_identifier)))
					return File.ReadAllBytes(FilePath(_identifier));
				break;
			case ES2Settings.SaveLocation.Resources:
				TextAsset asset = Resources.Load<TextAsset>(ResourcePath(_identifier));
				if (asset != null)
					return asset.bytes;
				break;
			default:
				byte[] bytes;
				if (m_memory.TryGetValue(_identifier, out bytes))
					return (byte[])bytes.Clone();
				break;
		}

		throw new FileNotFoundException("ES2: " + _identifier + " does not exist in " + _settings.saveLocation + ".");
	}

	public static void Save(string _identifier, ES2Settings _settings, byte[] _bytes)
	{
		switch (_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.PlayerPrefs:
				PlayerPrefs.SetString(_identifier, Convert.ToBase64String(_bytes));
				PlayerPrefs.Save();
				break;
			case ES2Settings.SaveLocation.File:
				string path = FilePath(_identifier);
				string folder = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(folder))
					Directory.CreateDirectory(folder);
				File.WriteAllBytes(path, _bytes);
				break;
			case ES2Settings.SaveLocation.Resources:
				throw new InvalidOperationException("ES2: Resources are read-only, cannot save " + _identifier + ".");
			default:
				m_memory[_identifier] = (byte[])_bytes.Clone();
				break;
		}
	}

	public static void Delete(string _identifier, ES2Settings _settings)
	{
		switch (_settings.saveLocation)
		{
			case ES2Settings.SaveLocation.PlayerPrefs:
				PlayerPrefs.DeleteKey(_identifier);
				PlayerPrefs.Save();
				break;
			case ES2Settings.SaveLocation.File:
				if (File.Exists(FilePath(_identifier)))
					File.Delete(FilePath(_identifier));
				break;
			case ES2Settings.SaveLocation.Resources:
				throw new InvalidOperationException("ES2: Resources are read-only, cannot delete " + _identifier + ".");
			default:
				m_memory.Remove(_identifier);
				break;
		}
	}
}
