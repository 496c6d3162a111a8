// Stands in for Anti-Cheat Toolkit's ObscuredBool: a bool kept XOR-hidden under a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		private int m_key;
		private int m_hidden;

		private ObscuredBool(bool _value)
		{
			m_key = ObscuredKey.Next();
			m_hidden = (_value ? 1 : 0) ^ m_key;
		}

		private bool Value
		{
			get { return (m_hidden ^ m_key) != 0; }
		}

		public static implicit operator ObscuredBool(bool _value)
		{
			return new ObscuredBool(_value);
		}

		public static implicit operator bool(ObscuredBool _value)
		{
			return _value.Value;
		}

		public bool Equals(ObscuredBool _other)
		{
			return Value == _other.Value;
		}

		public override bool Equals(object _obj)
		{
			return _obj is ObscuredBool && Equals((ObscuredBool)_obj);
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
