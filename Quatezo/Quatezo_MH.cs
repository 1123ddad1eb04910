using System.Security.Cryptography;

/// <summary>
/// Identifies a signer's or recipient's certificate: by issuer and serial number, by subject key
/// identifier ([0]), or by an originator public key ([1]).
/// </summary>
internal class Quatezo_MH
{
	private readonly Quatezo_QH kind;
	private readonly Quatezo_LH issuerAndSerialNumber;
	private readonly Quatezo_RB subjectKeyIdentifier;
	private readonly Quatezo_NH originatorKey;

	public Quatezo_MH(Quatezo_LH issuerAndSerial)
	{
		kind = Quatezo_QH.B;
		issuerAndSerialNumber = issuerAndSerial;
	}

	public Quatezo_MH(Quatezo_RB keyIdentifier)
	{
		kind = Quatezo_QH.C;
		subjectKeyIdentifier = keyIdentifier;
	}

	public Quatezo_MH(Quatezo_NH originatorPublicKey)
	{
		kind = Quatezo_QH.A;
		originatorKey = originatorPublicKey;
	}

	/// <summary>
	/// An empty identifier of the kind, for the decoder to fill through Quatezo_EEE.
	/// </summary>
	public Quatezo_MH(Quatezo_QH kind)
	{
		this.kind = kind;
		switch (kind)
		{
			case Quatezo_QH.B:
				issuerAndSerialNumber = new Quatezo_LH();
				break;
			case Quatezo_QH.C:
				subjectKeyIdentifier = new Quatezo_RB();
				break;
			default:
				throw new CryptographicException("Unsupported subject identifier type.");
		}
	}

	/// <summary>
	/// The element that is written, or filled when decoding.
	/// </summary>
	public Quatezo_GB Quatezo_EEE()
	{
		switch (kind)
		{
			case Quatezo_QH.B:
				return issuerAndSerialNumber;
			case Quatezo_QH.C:
				return new Quatezo_BB(subjectKeyIdentifier, 0, Quatezo_FB.H);
			default:
				return new Quatezo_BB(originatorKey, 1, Quatezo_FB.M);
		}
	}

	public Quatezo_QH Quatezo_JAA
	{
		get { return kind; }
	}

	public Quatezo_OE Quatezo_VBD
	{
		get { return issuerAndSerialNumber == null ? null : issuerAndSerialNumber.Quatezo_VBD; }
	}

	public byte[] Quatezo_Z3D
	{
		get { return issuerAndSerialNumber == null ? null : issuerAndSerialNumber.Quatezo_Z3D; }
	}

	public byte[] Quatezo_S8D
	{
		get { return subjectKeyIdentifier == null ? null : subjectKeyIdentifier.Quatezo_J1C; }
	}
}
