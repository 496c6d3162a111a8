// Stands in for Easy Save 2's ES2Writer: collects values (with or without tags) and stores them on Save.
using System;
using System.Collections.Generic;

public sealed class ES2Writer : IDisposable
{
	public ES2Stream stream;

	private readonly string m_identifier;
	private readonly ES2Settings m_settings;
	private readonly List<ES2Entry> m_entries = new List<ES2Entry>();

	private ES2Writer(string _identifier, ES2Settings _settings)
	{
		m_identifier = _identifier;
		m_settings = _settings ?? new ES2Settings();
		stream = new ES2ByteStream(() => ES2Format.Build(m_entries));
	}

	public static ES2Writer Create(string _identifier, ES2Settings _settings)
	{
		return new ES2Writer(_identifier, _settings);
	}

	public void Write<T>(T _param)
	{
		m_entries.Add(ES2Format.Encode(null, TypeOf(_param), _param));
	}

	/// <summary>
	/// A tag written again replaces its earlier value.
	/// </summary>
	public void Write<T>(T _param, string _tag)
	{
		if (_tag == null)
			throw new ArgumentNullException("_tag");

		ES2Entry entry = ES2Format.Encode(_tag, TypeOf(_param), _param);
		m_entries.RemoveAll(e => e.Tag == _tag);
		m_entries.Add(entry);
	}

	private static Type TypeOf<T>(T _param)
	{
		Type type = typeof(T);
		if ((type == typeof(object) || type.IsInterface || type.IsAbstract) && _param != null)
			type = _param.GetType();
		return type;
	}

	public void Save()
	{
		Save(true);
	}

	/// <summary>
	/// Stores everything written as the whole save, replacing what was there.
	/// </summary>
	public void Save(bool _checkForOverwrite)
	{
		ES2Storage.Save(m_identifier, m_settings, stream.ReadAllBytes());
	}

	public void Dispose()
	{
	}
}
