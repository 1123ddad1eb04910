using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// DER encoder: every element is written with definite lengths, and the elements of a SET in
/// the ascending order of their encodings.
/// </summary>
internal class AsnEncodingContext
{
	private readonly Stream output;

	public AsnEncodingContext(Stream output)
	{
		if (output == null)
		{
			throw new ArgumentNullException("output");
		}
		this.output = output;
	}

	public static byte[] GetEncoded(IAsnSerializable element)
	{
		MemoryStream stream = new MemoryStream();
		new AsnEncodingContext(stream).Encode(element);
		return stream.ToArray();
	}

	public void Encode(IAsnSerializable element)
	{
		element.Encode(this);
	}

	public void Flush()
	{
		output.Flush();
	}

	/// <summary>
	/// Marks the start and the end of a region that must be DER; as this writer writes nothing
	/// else, the marks change nothing.
	/// </summary>
	public void StartMarking()
	{
	}

	public void StopMarking()
	{
	}

	/// <summary>
	/// A SEQUENCE of the elements.
	/// </summary>
	public void EncodeValues(params IAsnSerializable[] elements)
	{
		EncodeValues(AsnTag.Sequence, (ICollection)elements);
	}

	public void EncodeValues(AsnTag tag, params IAsnSerializable[] elements)
	{
		EncodeValues(tag, (ICollection)elements);
	}

	/// <summary>
	/// A constructed universal element (SEQUENCE or SET) of the elements.
	/// </summary>
	public void EncodeValues(AsnTag tag, ICollection elements)
	{
		List<byte[]> encodings = new List<byte[]>();
		foreach (IAsnSerializable element in elements)
		{
			encodings.Add(GetEncoded(element));
		}
		if (tag == AsnTag.SetOf)
		{
			encodings.Sort(CompareEncodings);
		}
		MemoryStream contents = new MemoryStream();
		foreach (byte[] encoding in encodings)
		{
			contents.Write(encoding, 0, encoding.Length);
		}
		WriteHeader(0x20, (int)tag, (int)contents.Length);
		contents.WriteTo(output);
	}

	/// <summary>
	/// The element under implicit context tag [n]: its own tag is replaced.
	/// </summary>
	public void WriteImplicit(int tagNumber, IAsnSerializable element)
	{
		byte[] encoding = GetEncoded(element);
		int tagLength = 1;
		if ((encoding[0] & 0x1F) == 0x1F)
		{
			while ((encoding[tagLength] & 0x80) != 0)
			{
				tagLength++;
			}
			tagLength++;
		}
		WriteTag(0x80 | (encoding[0] & 0x20), tagNumber);
		output.Write(encoding, tagLength, encoding.Length - tagLength);
	}

	/// <summary>
	/// The element inside explicit context tag [n].
	/// </summary>
	internal void WriteExplicit(int tagNumber, IAsnSerializable element)
	{
		byte[] encoding = GetEncoded(element);
		WriteHeader(0xA0, tagNumber, encoding.Length);
		output.Write(encoding, 0, encoding.Length);
	}

	/// <summary>
	/// A primitive universal element.
	/// </summary>
	internal void WritePrimitive(AsnTag kind, byte[] contents)
	{
		WriteHeader(0, (int)kind, contents.Length);
		output.Write(contents, 0, contents.Length);
	}

	/// <summary>
	/// A whole encoding as it is.
	/// </summary>
	internal void WriteRaw(byte[] encoding)
	{
		output.Write(encoding, 0, encoding.Length);
	}

	private void WriteHeader(int classAndForm, int tagNumber, int length)
	{
		WriteTag(classAndForm, tagNumber);
		if (length < 0x80)
		{
			output.WriteByte((byte)length);
			return;
		}
		int count = 0;
		for (int rest = length; rest != 0; rest >>= 8)
		{
			count++;
		}
		output.WriteByte((byte)(0x80 | count));
		for (int i = count - 1; i >= 0; i--)
		{
			output.WriteByte((byte)(length >> (8 * i)));
		}
	}

	private void WriteTag(int classAndForm, int tagNumber)
	{
		if (tagNumber < 0x1F)
		{
			output.WriteByte((byte)(classAndForm | tagNumber));
			return;
		}
		output.WriteByte((byte)(classAndForm | 0x1F));
		int shift = 28;
		while (shift > 0 && (tagNumber >> shift) == 0)
		{
			shift -= 7;
		}
		for (; shift > 0; shift -= 7)
		{
			output.WriteByte((byte)(0x80 | ((tagNumber >> shift) & 0x7F)));
		}
		output.WriteByte((byte)(tagNumber & 0x7F));
	}

	/// <summary>
	/// DER order of SET elements: as octet strings, the shorter padded with zero octets.
	/// </summary>
	private static int CompareEncodings(byte[] x, byte[] y)
	{
		int length = Math.Max(x.Length, y.Length);
		for (int i = 0; i < length; i++)
		{
			int a = i < x.Length ? x[i] : 0;
			int b = i < y.Length ? y[i] : 0;
			if (a != b)
			{
				return a - b;
			}
		}
		return 0;
	}
}
