// Stands in for Anti-Cheat Toolkit's ObscuredInt: an int kept XOR-hidden under a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		private int m_key;
		private int m_hidden;

		private ObscuredInt(int _value)
		{
			m_key = ObscuredKey.Next();
			m_hidden = _value ^ m_key;
		}

		private int Value
		{
			get { return m_hidden ^ m_key; }
		}

		/// <summary>
		/// Hides the same value under a new key.
		/// </summary>
		public void RandomizeCryptoKey()
		{
			int value = Value;
			m_key = ObscuredKey.Next();
			m_hidden = value ^ m_key;
		}

		public static implicit operator ObscuredInt(int _value)
		{
			return new ObscuredInt(_value);
		}

		public static implicit operator int(ObscuredInt _value)
		{
			return _value.Value;
		}

		public static ObscuredInt operator ++(ObscuredInt _input)
		{
			return new ObscuredInt(_input.Value + 1);
		}

		public static ObscuredInt operator --(ObscuredInt _input)
		{
			return new ObscuredInt(_input.Value - 1);
		}

		public bool Equals(ObscuredInt _other)
		{
			return Value == _other.Value;
		}

		public override bool Equals(object _obj)
		{
			return _obj is ObscuredInt && Equals((ObscuredInt)_obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
