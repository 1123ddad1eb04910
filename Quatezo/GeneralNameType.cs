/// <summary>
/// Kinds of GeneralName; the value is the context tag number of the choice.
/// </summary>
internal enum GeneralNameType
{
	/// <summary>dNSName</summary>
	DnsName = 2,
	/// <summary>uniformResourceIdentifier</summary>
	Uri = 6,
}
