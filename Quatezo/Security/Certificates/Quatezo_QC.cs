namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// What a certificate search compares.
	/// </summary>
	internal enum Quatezo_QC
	{
		/// <summary>The subject key identifier.</summary>
		A,
	}
}
