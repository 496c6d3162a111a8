// Stands in for Anti-Cheat Toolkit's ObscuredFloat: a float whose bits are kept XOR-hidden under a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		private int m_key;
		private int m_hidden;

		private ObscuredFloat(float _value)
		{
			m_key = ObscuredKey.Next();
			m_hidden = BitConverter.SingleToInt32Bits(_value) ^ m_key;
		}

		private float Value
		{
			get { return BitConverter.Int32BitsToSingle(m_hidden ^ m_key); }
		}

		public static implicit operator ObscuredFloat(float _value)
		{
			return new ObscuredFloat(_value);
		}

		public static implicit operator float(ObscuredFloat _value)
		{
			return _value.Value;
		}

		public bool Equals(ObscuredFloat _other)
		{
			return Value.Equals(_other.Value);
		}

		public override bool Equals(object _obj)
		{
			return _obj is ObscuredFloat && Equals((ObscuredFloat)_obj);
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
