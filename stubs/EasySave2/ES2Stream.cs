// Stands in for Easy Save 2's ES2Stream: the bytes of a reader's save or of what a writer has written so far.
using System;

public abstract class ES2Stream
{
	public abstract byte[] ReadAllBytes();
}

internal sealed class ES2ByteStream : ES2Stream
{
	private readonly Func<byte[]> m_source;

	public ES2ByteStream(Func<byte[]> _source)
	{
		m_source = _source;
	}

	public override byte[] ReadAllBytes()
	{
		return m_source();
	}
}
