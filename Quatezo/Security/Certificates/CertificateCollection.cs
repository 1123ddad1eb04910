namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The certificates of a message: SET OF Certificate. Other kinds of certificate
	/// (tagged choices) are skipped.
	/// </summary>
	internal class CertificateCollection : SetOf, IAsnSerializable
	{
		public CertificateCollection()
			: base(AsnTag.SetOf)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.Sequence)
			{
				return null;
			}
			CertificateWrapper certificate = new CertificateWrapper();
			Add(certificate);
			return certificate;
		}
	}
}
