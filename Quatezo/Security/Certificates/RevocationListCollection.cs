namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The CRLs of a message: SET OF CertificateList.
	/// </summary>
	internal class RevocationListCollection : SetOf, IAsnSerializable
	{
		public RevocationListCollection()
			: base(AsnTag.SetOf)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.Sequence)
			{
				return null;
			}
			RevocationList crl = new RevocationList();
			Add(crl);
			return crl;
		}

		/// <summary>
		/// A new list of the same CRLs.
		/// </summary>
		public RevocationListCollection Clone()
		{
			RevocationListCollection copy = new RevocationListCollection();
			foreach (RevocationList crl in this)
			{
				copy.Add(crl);
			}
			return copy;
		}
	}
}
