namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The CRLs of a message: SET OF CertificateList.
	/// </summary>
	internal class Quatezo_LC : Quatezo_QF, Quatezo_GB
	{
		public Quatezo_LC()
			: base(Quatezo_FB.L)
		{
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (tag != Quatezo_FB.M)
			{
				return null;
			}
			Quatezo_IC crl = new Quatezo_IC();
			Quatezo_L5C(crl);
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
				copy.Quatezo_L5C(crl);
			}
			return copy;
		}
	}
}
