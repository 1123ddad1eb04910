using System.Security.Cryptography;

/// <summary>
/// Identifies a signer's or recipient's certificate: by issuer and serial number, by subject key
/// identifier ([0]), or by an originator public key ([1]).
/// </summary>
internal class SubjectIdentifier
{
	private readonly SubjectIdentifierType kind;
	private readonly IssuerAndSerialNumber issuerAndSerialNumber;
	private readonly AsnOctetString subjectKeyIdentifier;
	private readonly OriginatorPublicKey originatorKey;

	public SubjectIdentifier(IssuerAndSerialNumber issuerAndSerial)
	{
		kind = SubjectIdentifierType.IssuerAndSerialNumber;
		issuerAndSerialNumber = issuerAndSerial;
	}

	public SubjectIdentifier(AsnOctetString keyIdentifier)
	{
		kind = SubjectIdentifierType.SubjectKeyIdentifier;
		subjectKeyIdentifier = keyIdentifier;
	}

	public SubjectIdentifier(OriginatorPublicKey originatorPublicKey)
	{
		kind = SubjectIdentifierType.OriginatorPublicKey;
		originatorKey = originatorPublicKey;
	}

	/// <summary>
	/// An empty identifier of the kind, for the decoder to fill through GetElement.
	/// </summary>
	public SubjectIdentifier(SubjectIdentifierType kind)
	{
		this.kind = kind;
		switch (kind)
		{
			case SubjectIdentifierType.IssuerAndSerialNumber:
				issuerAndSerialNumber = new IssuerAndSerialNumber();
				break;
			case SubjectIdentifierType.SubjectKeyIdentifier:
				subjectKeyIdentifier = new AsnOctetString();
				break;
			default:
				throw new CryptographicException("Unsupported subject identifier type.");
		}
	}

	/// <summary>
	/// The element that is written, or filled when decoding.
	/// </summary>
	public IAsnSerializable GetElement()
	{
		switch (kind)
		{
			case SubjectIdentifierType.IssuerAndSerialNumber:
				return issuerAndSerialNumber;
			case SubjectIdentifierType.SubjectKeyIdentifier:
				return new AsnImplicitTaggedValue(subjectKeyIdentifier, 0, AsnTag.OctetString);
			default:
				return new AsnImplicitTaggedValue(originatorKey, 1, AsnTag.Sequence);
		}
	}

	public SubjectIdentifierType Type
	{
		get { return kind; }
	}

	public DistinguishedName Issuer
	{
		get { return issuerAndSerialNumber == null ? null : issuerAndSerialNumber.Issuer; }
	}

	public byte[] SerialNumber
	{
		get { return issuerAndSerialNumber == null ? null : issuerAndSerialNumber.SerialNumber; }
	}

	public byte[] SubjectKeyIdentifier
	{
		get { return subjectKeyIdentifier == null ? null : subjectKeyIdentifier.Value; }
	}
}
