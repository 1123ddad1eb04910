namespace Quatezo.Net
{
	/// <summary>
	/// How a connection is secured: not at all, by a command after connecting (AUTH TLS, STARTTLS, STLS), or by
	/// TLS from the first byte.
	/// </summary>
	public enum SecurityMode
	{
		None = 0,
		Explicit = 1,
		Implicit = 2
	}
}
