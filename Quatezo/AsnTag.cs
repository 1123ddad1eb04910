/// <summary>
/// Kinds of ASN.1 tags. A universal kind has the value of its tag number.
/// </summary>
internal enum AsnTag
{
	/// <summary>BOOLEAN</summary>
	Boolean = 1,
	/// <summary>INTEGER</summary>
	Integer = 2,
	/// <summary>BIT STRING</summary>
	BitString = 3,
	/// <summary>OCTET STRING</summary>
	OctetString = 4,
	/// <summary>OBJECT IDENTIFIER</summary>
	ObjectIdentifier = 6,
	/// <summary>UTF8String</summary>
	UTF8String = 12,
	/// <summary>SEQUENCE and SEQUENCE OF</summary>
	Sequence = 16,
	/// <summary>SET and SET OF</summary>
	SetOf = 17,
	/// <summary>PrintableString</summary>
	PrintableString = 19,
	/// <summary>TeletexString (T61)</summary>
	TeletexString = 20,
	/// <summary>IA5String</summary>
	IA5String = 22,
	/// <summary>UTCTime</summary>
	UtcTime = 23,
	/// <summary>GeneralizedTime</summary>
	GeneralizedTime = 24,
	/// <summary>UniversalString</summary>
	UniversalString = 28,
	/// <summary>BMPString</summary>
	BMPString = 30,
	/// <summary>Any tag (CHOICE, ANY); never on the wire.</summary>
	Any = 0x100,
	/// <summary>A context-specific, application or private tag.</summary>
	ContextSpecific = 0x200,
}
