using System;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The parts of an IMAP message to fetch and keep.
	/// </summary>
	[Flags]
	public enum EnvelopeParts
	{
		None = 0,
		SequenceNumber = 0x1,
		UniqueId = 0x2,
		Flags = 0x4,
		Size = 0x8,
		InternalDate = 0x10,
		Envelope = 0x20,
		BodyStructure = 0x40,
		Headers = 0x80,
		Bodies = 0x100,
		/// <summary>The parts that need no MIME parsing.</summary>
		SimpleParts = SequenceNumber | UniqueId | Flags | Size | InternalDate
	}
}
