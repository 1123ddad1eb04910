/*
 * Owns one unmanaged buffer from Marshal.AllocHGlobal, hands out its address, and writes 32-bit
 * integers, pointers or byte ranges at byte offsets from its start; the finalizer returns the
 * buffer with FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A block of native memory, freed when the object is collected.
/// </summary>
internal class NativeMemoryBlock
{
	private readonly IntPtr block;

	public NativeMemoryBlock(int size)
	{
		block = Marshal.AllocHGlobal(size);
	}

	~NativeMemoryBlock()
	{
		Marshal.FreeHGlobal(block);
	}

	public IntPtr GetPointer()
	{
		return block;
	}

	public void WriteInt32(int offset, int value)
	{
		Marshal.WriteInt32(block, offset, value);
	}

	public void WriteIntPtr(int offset, IntPtr value)
	{
		Marshal.WriteIntPtr(block, offset, value);
	}

	public void WriteBytes(byte[] source, int sourceOffset, int count, int offset)
	{
		Marshal.Copy(source, sourceOffset, block + offset, count);
	}
}
