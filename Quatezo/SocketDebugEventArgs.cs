using System;

/// <summary>
/// One Debug event of a TLS socket: what happened, at which level, in which direction, and the bytes it concerns.
/// </summary>
[Serializable]
internal class SocketDebugEventArgs : EventArgs
{
	readonly string tunnelType;
	readonly DebugLevel traceFormat;
	readonly int traceDirection;
	readonly byte[] data;
	readonly int offset;
	readonly int count;

	public SocketDebugEventArgs(string tunnelType, DebugLevel traceFormat, int traceDirection)
		: this(tunnelType, traceFormat, traceDirection, null, 0, 0)
	{
	}

	public SocketDebugEventArgs(string tunnelType, DebugLevel traceFormat, int traceDirection, byte[] data, int offset, int count)
	{
		this.tunnelType = tunnelType;
		this.traceFormat = traceFormat;
		this.traceDirection = traceDirection;
		this.data = data;
		this.offset = offset;
		this.count = count;
	}

	/// <summary>What happened, e.g. "Handshake done: Tls12".</summary>
	public string TunnelType { get { return tunnelType; } }

	/// <summary>The level the event belongs to.</summary>
	public DebugLevel TraceFormat { get { return traceFormat; } }

	/// <summary>0 for a step, 1 for bytes sent, 2 for bytes received.</summary>
	public int TraceDirection { get { return traceDirection; } }

	/// <summary>A copy of the bytes the event concerns, or null.</summary>
	public byte[] CopyArray()
	{
		if (data == null)
			return null;
		byte[] copy = new byte[count];
		Array.Copy(data, offset, copy, 0, count);
		return copy;
	}

	public byte[] GetRawData() { return CopyArray(); }

	public override string ToString()
	{
		return tunnelType;
	}
}
