namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// A certificate revocation list, kept as its DER encoding.
	/// </summary>
	internal class RevocationList : AsnRawElement
	{
		public RevocationList()
		{
		}
	}
}
