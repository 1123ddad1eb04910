/// <summary>
/// An object identifier value in dotted form, such as "1.2.840.113549.1.7.1".
/// </summary>
internal class Quatezo_GE
{
	private readonly string value;

	public Quatezo_GE(string value)
	{
		if (value == null)
		{
			throw new System.ArgumentNullException("value");
		}
		this.value = value;
	}

	public string Quatezo_J1C
	{
		get { return value; }
	}

	public override string ToString()
	{
		return value;
	}
}
