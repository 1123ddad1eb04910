using System;
using System.Runtime.InteropServices;

/// <summary>
/// A block of native memory, freed when the object is collected.
/// </summary>
internal class Quatezo_JK
{
	private readonly IntPtr block;

	public Quatezo_JK(int size)
	{
		block = Marshal.AllocHGlobal(size);
	}

	~Quatezo_JK()
	{
		Marshal.FreeHGlobal(block);
	}

	public IntPtr Quatezo_PYC()
	{
		return block;
	}

	public void Quatezo_SYC(int offset, int value)
	{
		Marshal.WriteInt32(block, offset, value);
	}

	public void Quatezo_TYC(int offset, IntPtr value)
	{
		Marshal.WriteIntPtr(block, offset, value);
	}

	public void Quatezo_UYC(byte[] source, int sourceOffset, int count, int offset)
	{
		Marshal.Copy(source, sourceOffset, block + offset, count);
	}
}
