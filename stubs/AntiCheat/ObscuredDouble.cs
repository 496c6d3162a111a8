// Stands in for Anti-Cheat Toolkit's ObscuredDouble: a double whose bits are kept XOR-hidden under a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredDouble : IEquatable<ObscuredDouble>
	{
		private long m_key;
		private long m_hidden;

		private ObscuredDouble(double _value)
		{
			m_key = ((long)ObscuredKey.Next() << 32) | (uint)ObscuredKey.Next();
			m_hidden = BitConverter.DoubleToInt64Bits(_value) ^ m_key;
		}

		private double Value
		{
			get { return BitConverter.Int64BitsToDouble(m_hidden ^ m_key); }
		}

		public static implicit operator ObscuredDouble(double _value)
		{
			return new ObscuredDouble(_value);
		}

		public static implicit operator double(ObscuredDouble _value)
		{
			return _value.Value;
		}

		public bool Equals(ObscuredDouble _other)
		{
			return Value.Equals(_other.Value);
		}

		public override bool Equals(object _obj)
		{
			return _obj is ObscuredDouble && Equals((ObscuredDouble)_obj);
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
