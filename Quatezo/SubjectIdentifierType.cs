/// <summary>
/// Kinds of subject identifier (SubjectIdentifier).
/// </summary>
internal enum SubjectIdentifierType
{
	/// <summary>Another kind (an originator public key).</summary>
	A,
	/// <summary>Issuer and serial number.</summary>
	B,
	/// <summary>Subject key identifier.</summary>
	C,
}
