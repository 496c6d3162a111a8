// Stands in for Easy Save 2's byte format (ours, not the original one). A save is
//   "ES2S", int32 body length, uint32 FNV-1a checksum of the body, body
// and the body is a list of entries:
//   byte 1 with tag / 0 without, [string tag], string type name, int32 payload length, payload
// written with BinaryWriter. A tag is found by walking the entries; a wrong length, checksum,
// type name or payload size makes the read throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

internal sealed class ES2Entry
{
	public string Tag;
	public string Type;
	public byte[] Payload;
}

internal static class ES2Format
{
	private static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("ES2S");

	#region save layout

	public static byte[] Build(List<ES2Entry> _entries)
	{
		var body = new MemoryStream();
		using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
		{
			foreach (var entry in _entries)
			{
				writer.Write((byte)(entry.Tag != null ? 1 : 0));
				if (entry.Tag != null)
					writer.Write(entry.Tag);
				writer.Write(entry.Type);
				writer.Write(entry.Payload.Length);
				writer.Write(entry.Payload);
			}
		}

		byte[] bodyBytes = body.ToArray();
		var result = new MemoryStream();
		using (var writer = new BinaryWriter(result))
		{
			writer.Write(MAGIC);
			writer.Write(bodyBytes.Length);
			writer.Write(Checksum(bodyBytes));
			writer.Write(bodyBytes);
		}
		return result.ToArray();
	}

	public static List<ES2Entry> Parse(byte[] _bytes)
	{
		if (_bytes == null)
			throw new ArgumentNullException("_bytes");
		if (_bytes.Length < 12 || _bytes[0] != MAGIC[0] || _bytes[1] != MAGIC[1] || _bytes[2] != MAGIC[2] || _bytes[3] != MAGIC[3])
			throw new InvalidDataException("ES2: the data is not an ES2 save.");

		int length = BitConverter.ToInt32(_bytes, 4);
		uint checksum = BitConverter.ToUInt32(_bytes, 8);
		if (length != _bytes.Length - 12)
			throw new InvalidDataException("ES2: the save is truncated or too long.");

		var bodyBytes = new byte[length];
		Array.Copy(_bytes, 12, bodyBytes, 0, length);
		if (Checksum(bodyBytes) != checksum)
			throw new InvalidDataException("ES2: the save is corrupted.");

		var entries = new List<ES2Entry>();
		try
		{
			using (var reader = new BinaryReader(new MemoryStream(bodyBytes), Encoding.UTF8))
			{
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					var entry = new ES2Entry();
					byte tagged = reader.ReadByte();
					if (tagged > 1)
						throw new InvalidDataException("ES2: bad entry.");
					entry.Tag = tagged == 1 ? reader.ReadString() : null;
					entry.Type = reader.ReadString();
					int size = reader.ReadInt32();
					if (size < 0 || size > reader.BaseStream.Length - reader.BaseStream.Position)
						throw new InvalidDataException("ES2: bad entry size.");
					entry.Payload = reader.ReadBytes(size);
					entries.Add(entry);
				}
			}
		}
		catch (EndOfStreamException)
		{
			throw new InvalidDataException("ES2: the save ends inside an entry.");
		}
		return entries;
	}

	private static uint Checksum(byte[] _bytes)
	{
		uint hash = 2166136261;
		foreach (byte b in _bytes)
			hash = (hash ^ b) * 16777619;
		return hash;
	}

	#endregion

	#region values

	/// <summary>
	/// The type written into an entry. Obscured types are stored as their plain type, so either can read them.
	/// </summary>
	public static string TypeName(Type _type)
	{
		if (_type == typeof(int) || _type == typeof(ObscuredInt))			return "int";
		if (_type == typeof(long))											return "long";
		if (_type == typeof(float) || _type == typeof(ObscuredFloat))		return "float";
		if (_type == typeof(double) || _type == typeof(ObscuredDouble))	return "double";
		if (_type == typeof(bool) || _type == typeof(ObscuredBool))		return "bool";
		if (_type == typeof(string) || _type == typeof(ObscuredString))	return "string";
		if (_type == typeof(Vector3))										return "Vector3";
		if (typeof(Transform).IsAssignableFrom(_type))						return "Transform";

		if (_type.IsArray && _type.GetArrayRank() == 1)
			return TypeName(_type.GetElementType()) + "[]";

		if (_type.IsGenericType)
		{
			Type definition = _type.GetGenericTypeDefinition();
			Type[] args = _type.GetGenericArguments();
			if (definition == typeof(List<>))
				return "List<" + TypeName(args[0]) + ">";
			if (definition == typeof(HashSet<>))
				return "HashSet<" + TypeName(args[0]) + ">";
			if (definition == typeof(Dictionary<,>))
				return "Dictionary<" + TypeName(args[0]) + "," + TypeName(args[1]) + ">";
		}

		// Any type not listed above ends here with an exception, while Easy Save 2 itself can also
		// save types such as Vector2, Quaternion and Color, which this stub rejects.
		throw new NotSupportedException("ES2: cannot save the type " + _type.FullName + ".");
	}

	public static ES2Entry Encode(string _tag, Type _type, object _value)
	{
		var stream = new MemoryStream();
		using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			WriteValue(writer, _type, _value);

		return new ES2Entry { Tag = _tag, Type = TypeName(_type), Payload = stream.ToArray() };
	}

	public static object Decode(ES2Entry _entry, Type _type)
	{
		string expected = TypeName(_type);
		if (_entry.Type != expected)
			throw new InvalidDataException("ES2: " + (_entry.Tag ?? "the entry") + " holds " + _entry.Type + ", not " + expected + ".");

		try
		{
			using (var reader = new BinaryReader(new MemoryStream(_entry.Payload), Encoding.UTF8))
			{
				object value = ReadValue(reader, _type);
				if (reader.BaseStream.Position != reader.BaseStream.Length)
					throw new InvalidDataException("ES2: " + (_entry.Tag ?? "the entry") + " is longer than its value.");
				return value;
			}
		}
		catch (EndOfStreamException)
		{
			throw new InvalidDataException("ES2: " + (_entry.Tag ?? "the entry") + " is shorter than its value.");
		}
	}

	/// <summary>
	/// Sets the saved position, rotation and scale on _transform.
	/// </summary>
	public static void DecodeInto(ES2Entry _entry, Transform _transform)
	{
		if (_entry.Type != "Transform")
			throw new InvalidDataException("ES2: " + (_entry.Tag ?? "the entry") + " holds " + _entry.Type + ", not Transform.");

		try
		{
			using (var reader = new BinaryReader(new MemoryStream(_entry.Payload), Encoding.UTF8))
			{
				Vector3 position = ReadVector3(reader);
				var rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				Vector3 scale = ReadVector3(reader);
				if (reader.BaseStream.Position != reader.BaseStream.Length)
					throw new InvalidDataException("ES2: the Transform entry is too long.");

				_transform.position = position;
				_transform.rotation = rotation;
				_transform.localScale = scale;
			}
		}
		catch (EndOfStreamException)
		{
			throw new InvalidDataException("ES2: the Transform entry is too short.");
		}
	}

	private static Vector3 ReadVector3(BinaryReader _reader)
	{
		return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
	}

	private static void WriteVector3(BinaryWriter _writer, Vector3 _v)
	{
		_writer.Write(_v.x);
		_writer.Write(_v.y);
		_writer.Write(_v.z);
	}

	private static void WriteValue(BinaryWriter _writer, Type _type, object _value)
	{
		if (_type == typeof(int))				{ _writer.Write((int)_value); return; }
		if (_type == typeof(ObscuredInt))		{ _writer.Write((int)(ObscuredInt)_value); return; }
		if (_type == typeof(long))				{ _writer.Write((long)_value); return; }
		if (_type == typeof(float))				{ _writer.Write((float)_value); return; }
		if (_type == typeof(ObscuredFloat))		{ _writer.Write((float)(ObscuredFloat)_value); return; }
		if (_type == typeof(double))			{ _writer.Write((double)_value); return; }
		if (_type == typeof(ObscuredDouble))	{ _writer.Write((double)(ObscuredDouble)_value); return; }
		if (_type == typeof(bool))				{ _writer.Write((bool)_value); return; }
		if (_type == typeof(ObscuredBool))		{ _writer.Write((bool)(ObscuredBool)_value); return; }

		if (_type == typeof(string) || _type == typeof(ObscuredString))
		{
			string text = _value is ObscuredString ? (string)(ObscuredString)_value : (string)_value;
			_writer.Write(text != null);
			if (text != null)
				_writer.Write(text);
			return;
		}

		if (_type == typeof(Vector3))
		{
			WriteVector3(_writer, (Vector3)_value);
			return;
		}

		if (typeof(Transform).IsAssignableFrom(_type))
		{
			var t = (Transform)_value;
			WriteVector3(_writer, t.position);
			Quaternion q = t.rotation;
			_writer.Write(q.x);
			_writer.Write(q.y);
			_writer.Write(q.z);
			_writer.Write(q.w);
			WriteVector3(_writer, t.localScale);
			return;
		}

		// Collections: count (-1 for null), then the elements (keys and values).
		if (_value == null)
		{
			_writer.Write(-1);
			return;
		}

		if (_type.IsArray)
		{
			var array = (Array)_value;
			_writer.Write(array.Length);
			foreach (object item in array)
				WriteValue(_writer, _type.GetElementType(), item);
			return;
		}

		Type[] args = _type.GetGenericArguments();
		if (_type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
		{
			var dictionary = (IDictionary)_value;
			_writer.Write(dictionary.Count);
			foreach (DictionaryEntry pair in dictionary)
			{
				WriteValue(_writer, args[0], pair.Key);
				WriteValue(_writer, args[1], pair.Value);
			}
			return;
		}

		// List<T> and HashSet<T>
		var items = new List<object>();
		foreach (object item in (IEnumerable)_value)
			items.Add(item);
		_writer.Write(items.Count);
		foreach (object item in items)
			WriteValue(_writer, args[0], item);
	}

	private static object ReadValue(BinaryReader _reader, Type _type)
	{
		if (_type == typeof(int))				return _reader.ReadInt32();
		if (_type == typeof(ObscuredInt))		return (ObscuredInt)_reader.ReadInt32();
		if (_type == typeof(long))				return _reader.ReadInt64();
		if (_type == typeof(float))				return _reader.ReadSingle();
		if (_type == typeof(ObscuredFloat))		return (ObscuredFloat)_reader.ReadSingle();
		if (_type == typeof(double))			return _reader.ReadDouble();
		if (_type == typeof(ObscuredDouble))	return (ObscuredDouble)_reader.ReadDouble();
		if (_type == typeof(bool))				return ReadBool(_reader);
		if (_type == typeof(ObscuredBool))		return (ObscuredBool)ReadBool(_reader);

		if (_type == typeof(string) || _type == typeof(ObscuredString))
		{
			string text = ReadBool(_reader) ? _reader.ReadString() : null;
			return _type == typeof(string) ? (object)text : (ObscuredString)text;
		}

		if (_type == typeof(Vector3))
			return ReadVector3(_reader);
		if (typeof(Transform).IsAssignableFrom(_type))
			throw new NotSupportedException("ES2: a Transform is read into an existing one: Read<Transform>(transform).");

		int count = _reader.ReadInt32();
		if (count == -1)
			return null;
		// Every element takes at least one byte, so a larger count is a damaged save.
		if (count < 0 || count > _reader.BaseStream.Length - _reader.BaseStream.Position)
			throw new InvalidDataException("ES2: bad collection size.");

		if (_type.IsArray)
		{
			Array array = Array.CreateInstance(_type.GetElementType(), count);
			for (int i = 0; i < count; i++)
				array.SetValue(ReadValue(_reader, _type.GetElementType()), i);
			return array;
		}

		Type[] args = _type.GetGenericArguments();
		object collection = Activator.CreateInstance(_type);
		if (_type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
		{
			var dictionary = (IDictionary)collection;
			for (int i = 0; i < count; i++)
			{
				object key = ReadValue(_reader, args[0]);
				object value = ReadValue(_reader, args[1]);
				if (key == null || dictionary.Contains(key))
					throw new InvalidDataException("ES2: bad dictionary key.");
				dictionary.Add(key, value);
			}
			return collection;
		}

		// List<T> and HashSet<T>
		var add = _type.GetMethod("Add");
		for (int i = 0; i < count; i++)
			add.Invoke(collection, new[] { ReadValue(_reader, args[0]) });
		return collection;
	}

	private static bool ReadBool(BinaryReader _reader)
	{
		byte b = _reader.ReadByte();
		if (b > 1)
			throw new InvalidDataException("ES2: bad bool.");
		return b == 1;
	}

	#endregion
}
