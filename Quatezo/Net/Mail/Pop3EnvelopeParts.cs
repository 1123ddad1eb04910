using System;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// The parts of a POP3 message listing to fetch and keep.
	/// </summary>
	[Flags]
	public enum Pop3EnvelopeParts
	{
		None = 0,
		SequenceNumber = 0x1,
		UniqueId = 0x2,
		Size = 0x4,
		Headers = 0x8
	}
}
