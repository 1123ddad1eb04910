/// <summary>
/// Kinds of subject identifier (SubjectIdentifier).
/// </summary>
internal enum SubjectIdentifierType
{
	/// <summary>Another kind (an originator public key).</summary>
	OriginatorPublicKey,
	/// <summary>Issuer and serial number.</summary>
	IssuerAndSerialNumber,
	/// <summary>Subject key identifier.</summary>
	SubjectKeyIdentifier,
}
