/*
 * Decodes BER data into a tree of IAsnSerializable elements, either at once through Deserialize or
 * by buffering bytes written to the stream and decoding them on Dispose. Parse reads an element's
 * tag and length, lets the element check the tag, then either hands it its contents or walks its
 * children. Contents go to raw elements whole, to primitives directly, and to constructed strings
 * after Collect flattens them. For each child, the element's GetElementToParse picks the object
 * that takes it; children it refuses are skipped. ProcessElements runs on each element once its
 * contents or children are done.
 */
using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// BER decoder. Bytes written to the stream are decoded into the root element when the stream is
/// closed; definite and indefinite lengths, multi-byte tags and constructed strings are read.
/// </summary>
internal class AsnSerializer : Stream
{
	private readonly IAsnSerializable root;
	private MemoryStream buffer = new MemoryStream();

	public AsnSerializer(IAsnSerializable root)
	{
		if (root == null)
		{
			throw new ArgumentNullException("root");
		}
		this.root = root;
	}

	public static void Deserialize(IAsnSerializable root, byte[] data)
	{
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		Deserialize(root, data, 0, data.Length);
	}

	/// <summary>
	/// Decodes the one element at the start of the range; bytes after it are left alone.
	/// </summary>
	public static void Deserialize(IAsnSerializable root, byte[] data, int offset, int count)
	{
		if (root == null)
		{
			throw new ArgumentNullException("root");
		}
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		if (offset < 0 || count < 0 || offset + count > data.Length)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		// The root gets child index 0.
		Parse(root, data, offset, offset + count, 0);
	}

	/// <summary>
	/// Throws unless the element found is of the expected kind; SEQUENCE and SET must be
	/// constructed. Any (D) takes every element.
	/// </summary>
	public static void CheckTag(AsnTag expected, AsnTag actual, bool constructed)
	{
		// Any accepts every tag, with no form check.
		if (expected == AsnTag.Any)
		{
			return;
		}
		if (expected != actual)
		{
			throw new CryptographicException(string.Format("Unexpected ASN.1 element: tag {0} expected, tag {1} found.", (int)expected, (int)actual));
		}
		if ((expected == AsnTag.Sequence || expected == AsnTag.SetOf) && !constructed)
		{
			throw new CryptographicException("Unexpected ASN.1 element: a primitive encoding where a constructed one is required.");
		}
	}

	/// <summary>
	/// Returns the position just after the element, including the end-of-contents octets of an
	/// indefinite length.
	/// </summary>
	private static int Parse(IAsnSerializable element, byte[] data, int start, int limit, int index)
	{
		int position = start;
		AsnTag kind;
		bool constructed;
		int tagNumber;
		ReadTag(data, ref position, limit, out kind, out constructed, out tagNumber);
		int length = ReadLength(data, ref position, limit, constructed);

		// The element sees its tag before any contents, so it can reject it early.
		element.Parse(kind, constructed, index);

		// An implicit tag stands for the kind of the element it wraps.
		IAsnSerializable target = element;
		AsnTag effective = kind;
		// Implicit wrappers are unwrapped, and the kind each one declares replaces the wire tag
		// for choosing how to decode.
		while (target is AsnImplicitTaggedValue)
		{
			effective = ((AsnImplicitTaggedValue)target).Kind;
			target = ((AsnImplicitTaggedValue)target).InnerElement;
		}

		int end;
		if (target is AsnRawElement)
		{
			// A raw element takes its whole encoding, tag and length included.
			end = length < 0 ? SkipContents(data, position, limit) : position + length;
			element.Decode(data, start, end - start);
		}
		else if (!constructed)
		{
			end = position + length;
			element.Decode(data, position, length);
		}
		else if (IsString(effective))
		{
			// A constructed string is the concatenation of its segments.
			MemoryStream segments = new MemoryStream();
			end = Collect(data, position, length, limit, segments);
			byte[] value = segments.ToArray();
			element.Decode(value, 0, value.Length);
		}
		else
		{
			// An indefinite-length element is bounded only by the outer limit until its
			// end-of-contents is found.
			int contentEnd = length < 0 ? limit : position + length;
			int untagged = 0;
			while (true)
			{
				if (length < 0 && IsEndOfContents(data, position, limit))
				{
					position += 2;
					break;
				}
				if (length >= 0 && position >= contentEnd)
				{
					break;
				}
				int childStart = position;
				AsnTag childKind;
				bool childConstructed;
				int childTag;
				ReadTag(data, ref position, contentEnd, out childKind, out childConstructed, out childTag);
				// Context tags get index 0x10000 plus the tag number, so [2] is 0x10002; untagged
				// children are numbered 0, 1, 2 in order. This lets an element tell [0] from its
				// first untagged child.
				int childIndex = childKind == AsnTag.ContextSpecific ? 0x10000 + childTag : untagged++;
				IAsnSerializable child = element.GetElementToParse(childKind, childConstructed, childIndex);
				// A refused child is skipped whole, and parsing continues with the next one.
				position = child == null ? Skip(data, childStart, contentEnd) : Parse(child, data, childStart, contentEnd, childIndex);
			}
			end = position;
		}

		element.ProcessElements();
		return end;
	}

	private static bool IsString(AsnTag kind)
	{
		switch ((int)kind)
		{
			// OCTET STRING and the character string kinds 12 and 18 through 30, except 29.
			case 4: case 12: case 18: case 19: case 20: case 21: case 22:
			case 23: case 24: case 25: case 26: case 27: case 28: case 30:
				return true;
			default:
				return false;
		}
	}

	private static bool IsEndOfContents(byte[] data, int position, int limit)
	{
		if (position + 2 > limit)
		{
			// Thrown when fewer than two bytes remain, since the end-of-contents marker is 00 00.
			throw new CryptographicException("ASN.1 end of contents is missing.");
		}
		return data[position] == 0 && data[position + 1] == 0;
	}

	private static void ReadTag(byte[] data, ref int position, int limit, out AsnTag kind, out bool constructed, out int tagNumber)
	{
		if (position >= limit)
		{
			throw new CryptographicException("ASN.1 data ends before the element.");
		}
		// Bit 0x20 marks a constructed element, and the low five bits hold the tag number; 1F
		// means the number follows in base-128 octets.
		int first = data[position++];
		constructed = (first & 0x20) != 0;
		tagNumber = first & 0x1F;
		if (tagNumber == 0x1F)
		{
			tagNumber = 0;
			int b;
			do
			{
				// Above 0xFFFFFF another seven-bit shift could overflow an int, so longer tags are
				// rejected.
				if (position >= limit || tagNumber > 0xFFFFFF)
				{
					throw new CryptographicException("Invalid ASN.1 tag.");
				}
				b = data[position++];
				tagNumber = (tagNumber << 7) | (b & 0x7F);
			}
			while ((b & 0x80) != 0);
		}
		// Every non-universal class collapses to ContextSpecific; the number itself comes back
		// through tagNumber.
		kind = (first & 0xC0) == 0 ? (AsnTag)tagNumber : AsnTag.ContextSpecific;
	}

	/// <summary>
	/// Returns the length, or -1 for the indefinite form.
	/// </summary>
	private static int ReadLength(byte[] data, ref int position, int limit, bool constructed)
	{
		if (position >= limit)
		{
			throw new CryptographicException("ASN.1 data ends before the length.");
		}
		int first = data[position++];
		int length;
		if (first < 0x80)
		{
			length = first;
		}
		else if (first == 0x80)
		{
			// The indefinite form is allowed only for constructed elements.
			if (!constructed)
			{
				throw new CryptographicException("Indefinite length in a primitive ASN.1 element.");
			}
			return -1;
		}
		else
		{
			int count = first & 0x7F;
			// Up to four length octets are read. For example, 82 01 F4 gives 500; a four-octet
			// value with its top bit set turns negative and fails the next check.
			if (count > 4 || position + count > limit)
			{
				throw new CryptographicException("Invalid ASN.1 length.");
			}
			length = 0;
			for (int i = 0; i < count; i++)
			{
				length = (length << 8) | data[position++];
			}
		}
		// The contents must fit before the limit.
		if (length < 0 || length > limit - position)
		{
			throw new CryptographicException("ASN.1 length exceeds the data.");
		}
		return length;
	}

	private static int Skip(byte[] data, int start, int limit)
	{
		int position = start;
		AsnTag kind;
		bool constructed;
		int tagNumber;
		ReadTag(data, ref position, limit, out kind, out constructed, out tagNumber);
		int length = ReadLength(data, ref position, limit, constructed);
		// Returns the position after the element, walking an indefinite-length element's children
		// to find its end.
		return length < 0 ? SkipContents(data, position, limit) : position + length;
	}

	/// <summary>
	/// Skips the children of an indefinite-length element and its end of contents.
	/// </summary>
	private static int SkipContents(byte[] data, int position, int limit)
	{
		while (!IsEndOfContents(data, position, limit))
		{
			position = Skip(data, position, limit);
		}
		return position + 2;
	}

	private static int Collect(byte[] data, int position, int length, int limit, MemoryStream segments)
	{
		// Nested constructed segments recurse, and every segment is bounded by the enclosing
		// contents.
		int contentEnd = length < 0 ? limit : position + length;
		while (true)
		{
			if (length < 0 && IsEndOfContents(data, position, limit))
			{
				return position + 2;
			}
			if (length >= 0 && position >= contentEnd)
			{
				return position;
			}
			AsnTag kind;
			bool constructed;
			int tagNumber;
			ReadTag(data, ref position, contentEnd, out kind, out constructed, out tagNumber);
			int segmentLength = ReadLength(data, ref position, contentEnd, constructed);
			if (constructed)
			{
				position = Collect(data, position, segmentLength, contentEnd, segments);
			}
			else
			{
				segments.Write(data, position, segmentLength);
				position += segmentLength;
			}
		}
	}

	public override bool CanRead
	{
		get { return false; }
	}

	public override bool CanSeek
	{
		get { return false; }
	}

	public override bool CanWrite
	{
		// Becomes false once Dispose has run.
		get { return buffer != null; }
	}

	public override long Length
	{
		get { throw new NotSupportedException(); }
	}

	public override long Position
	{
		get { throw new NotSupportedException(); }
		set { throw new NotSupportedException(); }
	}

	public override void Flush()
	{
	}

	public override int Read(byte[] data, int offset, int count)
	{
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public override void Write(byte[] data, int offset, int count)
	{
		if (buffer == null)
		{
			throw new ObjectDisposedException("AsnSerializer");
		}
		buffer.Write(data, offset, count);
	}

	/// <summary>
	/// Closing the stream decodes what was written.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && buffer != null)
		{
			byte[] data = buffer.ToArray();
			// Cleared before decoding, so a second Dispose does nothing and a later Write throws
			// even if decoding fails.
			buffer = null;
			Deserialize(root, data);
		}
		base.Dispose(disposing);
	}
}
