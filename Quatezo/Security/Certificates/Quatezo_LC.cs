namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The CRLs of a message: SET OF CertificateList.
	/// </summary>
	internal class Quatezo_LC : SetOf, IAsnSerializable
	{
		public Quatezo_LC()
			: base(AsnTag.L)
		{
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			if (tag != AsnTag.M)
			{
				return null;
			}
			Quatezo_IC crl = new Quatezo_IC();
			Add(crl);
			return crl;
		}

		/// <summary>
		/// A new list of the same CRLs.
		/// </summary>
		public Quatezo_LC Quatezo_K1C()
		{
			Quatezo_LC copy = new Quatezo_LC();
			foreach (Quatezo_IC crl in this)
			{
				copy.Add(crl);
			}
			return copy;
		}
	}
}
