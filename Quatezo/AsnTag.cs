/// <summary>
/// Kinds of ASN.1 tags. A universal kind has the value of its tag number.
/// </summary>
internal enum AsnTag
{
	/// <summary>BOOLEAN</summary>
	B = 1,
	/// <summary>INTEGER</summary>
	C = 2,
	/// <summary>BIT STRING</summary>
	E = 3,
	/// <summary>OCTET STRING</summary>
	H = 4,
	/// <summary>OBJECT IDENTIFIER</summary>
	G = 6,
	/// <summary>UTF8String</summary>
	I = 12,
	/// <summary>SEQUENCE and SEQUENCE OF</summary>
	M = 16,
	/// <summary>SET and SET OF</summary>
	L = 17,
	/// <summary>PrintableString</summary>
	J = 19,
	/// <summary>TeletexString (T61)</summary>
	K = 20,
	/// <summary>IA5String</summary>
	P = 22,
	/// <summary>UTCTime</summary>
	Q = 23,
	/// <summary>GeneralizedTime</summary>
	R = 24,
	/// <summary>UniversalString</summary>
	O = 28,
	/// <summary>BMPString</summary>
	N = 30,
	/// <summary>Any tag (CHOICE, ANY); never on the wire.</summary>
	D = 0x100,
	/// <summary>A context-specific, application or private tag.</summary>
	S = 0x200,
}
