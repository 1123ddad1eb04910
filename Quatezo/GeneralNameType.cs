/// <summary>
/// Kinds of GeneralName; the value is the context tag number of the choice.
/// </summary>
internal enum GeneralNameType
{
	/// <summary>dNSName</summary>
	B = 2,
	/// <summary>uniformResourceIdentifier</summary>
	C = 6,
}
