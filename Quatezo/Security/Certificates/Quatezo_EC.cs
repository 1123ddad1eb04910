namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The certificates of a message: SET OF Certificate. Other kinds of certificate
	/// (tagged choices) are skipped.
	/// </summary>
	internal class Quatezo_EC : SetOf, IAsnSerializable
	{
		public Quatezo_EC()
			: base(AsnTag.L)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.M)
			{
				return null;
			}
			Quatezo_XB certificate = new Quatezo_XB();
			Add(certificate);
			return certificate;
		}

		public void Quatezo_UAD()
		{
			Clear();
		}
	}
}
