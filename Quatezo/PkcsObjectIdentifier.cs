/// <summary>
/// An object identifier value in dotted form, such as "1.2.840.113549.1.7.1".
/// </summary>
internal class PkcsObjectIdentifier
{
	private readonly string value;

	public PkcsObjectIdentifier(string value)
	{
		if (value == null)
		{
			throw new System.ArgumentNullException("value");
		}
		this.value = value;
	}

	public string Value
	{
		get { return value; }
	}

	public override string ToString()
	{
		return value;
	}
}
