// Stands in for Easy Save 2's ES2Reader: reads values in order, or by tag, from a save. Damaged data throws.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed class ES2Reader : IDisposable
{
	public ES2Stream stream;

	private readonly List<ES2Entry> m_entries;
	private int m_next;

	private ES2Reader(byte[] _bytes)
	{
		m_entries = ES2Format.Parse(_bytes);
		byte[] bytes = (byte[])_bytes.Clone();
		stream = new ES2ByteStream(() => (byte[])bytes.Clone());
	}

	public static ES2Reader Create(string _identifier, ES2Settings _settings)
	{
		return new ES2Reader(ES2Storage.Load(_identifier, _settings ?? new ES2Settings()));
	}

	/// <summary>
	/// Here _settings is ignored, so the bytes are parsed as they stand; Easy Save 2 applies the
	/// settings, such as decryption, when it reads from bytes.
	/// </summary>
	public static ES2Reader Create(byte[] _bytes, ES2Settings _settings)
	{
		return new ES2Reader(_bytes);
	}

	public bool TagExists(string _tag)
	{
		return m_entries.Exists(e => e.Tag == _tag);
	}

	private ES2Entry Next()
	{
		if (m_next >= m_entries.Count)
			throw new EndOfStreamException("ES2: there is nothing more to read.");
		return m_entries[m_next++];
	}

	private ES2Entry Find(string _tag)
	{
		ES2Entry entry = m_entries.FindLast(e => e.Tag == _tag);
		if (entry == null)
			throw new KeyNotFoundException("ES2: the tag " + _tag + " does not exist.");
		return entry;
	}

	public T Read<T>()
	{
		return (T)ES2Format.Decode(Next(), typeof(T));
	}

	public T Read<T>(string _tag)
	{
		return (T)ES2Format.Decode(Find(_tag), typeof(T));
	}

	/// <summary>
	/// Reads into an existing object; only a Transform (position, rotation, scale).
	/// </summary>
	public void Read<T>(T _c) where T : class
	{
		var transform = _c as Transform;
		if (transform == null)
			throw new NotSupportedException("ES2: only a Transform can be read into.");
		ES2Format.DecodeInto(Next(), transform);
	}

	public List<T> ReadList<T>()
	{
		return Read<List<T>>();
	}

	public List<T> ReadList<T>(string _tag)
	{
		return Read<List<T>>(_tag);
	}

	public HashSet<T> ReadHashSet<T>()
	{
		return Read<HashSet<T>>();
	}

	public HashSet<T> ReadHashSet<T>(string _tag)
	{
		return Read<HashSet<T>>(_tag);
	}

	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
	{
		return Read<Dictionary<TKey, TValue>>();
	}

	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(string _tag)
	{
		return Read<Dictionary<TKey, TValue>>(_tag);
	}

	public void Dispose()
	{
	}
}
