namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// A certificate revocation list, kept as its DER encoding.
	/// </summary>
	internal class Quatezo_IC : AsnRawElement
	{
		public Quatezo_IC()
		{
		}
	}
}
