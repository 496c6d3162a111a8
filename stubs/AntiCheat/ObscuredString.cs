// Stands in for Anti-Cheat Toolkit's ObscuredString: a string whose characters are kept XOR-hidden under a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		private int m_key;
		private char[] m_hidden;

		private ObscuredString(string _value)
		{
			m_key = ObscuredKey.Next();
			m_hidden = Xor(_value.ToCharArray(), m_key);
		}

		private string Value
		{
			get { return new string(Xor(m_hidden, m_key)); }
		}

		private static char[] Xor(char[] _chars, int _key)
		{
			var result = new char[_chars.Length];
			for (int i = 0; i < _chars.Length; i++)
				result[i] = (char)(_chars[i] ^ (char)(_key >> (i % 2 * 8)));
			return result;
		}

		public static implicit operator ObscuredString(string _value)
		{
			return _value == null ? null : new ObscuredString(_value);
		}

		public static implicit operator string(ObscuredString _value)
		{
			return _value == null ? null : _value.Value;
		}

		public bool Equals(ObscuredString _other)
		{
			return !ReferenceEquals(_other, null) && Value == _other.Value;
		}

		public override bool Equals(object _obj)
		{
			return Equals(_obj as ObscuredString);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
