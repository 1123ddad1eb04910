namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// The certificates of a message: SET OF Certificate. Other kinds of certificate
	/// (tagged choices) are skipped.
	/// </summary>
	internal class Quatezo_EC : Quatezo_QF, Quatezo_GB
	{
		public Quatezo_EC()
			: base(Quatezo_FB.L)
		{
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (tag != Quatezo_FB.M)
			{
				return null;
			}
			Quatezo_XB certificate = new Quatezo_XB();
			Quatezo_L5C(certificate);
			return certificate;
		}

		public void Quatezo_UAD()
		{
			Quatezo_VAD();
		}
	}
}
