/// <summary>
/// Kinds of subject identifier (Quatezo_MH).
/// </summary>
internal enum Quatezo_QH
{
	/// <summary>Another kind (an originator public key).</summary>
	A,
	/// <summary>Issuer and serial number.</summary>
	B,
	/// <summary>Subject key identifier.</summary>
	C,
}
