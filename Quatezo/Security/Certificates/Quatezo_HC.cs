namespace Quatezo.Security.Certificates
{
	using System.Security.Cryptography;

	/// <summary>
	/// Certificate extension: {extnID, critical DEFAULT FALSE, extnValue}.
	/// </summary>
	internal class Quatezo_HC : Quatezo_GB
	{
		private Quatezo_RG oid;
		private Quatezo_DB critical;
		private Quatezo_RB value;

		internal Quatezo_HC()
		{
		}

		public string Quatezo_U4C
		{
			get { return oid.Quatezo_U4C.Quatezo_J1C; }
		}

		/// <summary>
		/// The DER encoding that extnValue holds.
		/// </summary>
		public byte[] Quatezo_J1C
		{
			get { return value.Quatezo_J1C; }
		}

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			if (index == 0)
			{
				oid = new Quatezo_RG();
				return oid;
			}
			if (tag == Quatezo_FB.B)
			{
				critical = new Quatezo_DB();
				return critical;
			}
			if (tag == Quatezo_FB.H)
			{
				value = new Quatezo_RB();
				return value;
			}
			return null;
		}

		void Quatezo_GB.Quatezo_D1C(byte[] data, int offset, int count)
		{
		}

		void Quatezo_GB.Quatezo_I2B()
		{
			if (oid == null || value == null)
			{
				throw new CryptographicException("Certificate extension does not contain an identifier and a value.");
			}
		}

		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer)
		{
			if (critical == null)
			{
				writer.Quatezo_P2C(oid, value);
			}
			else
			{
				writer.Quatezo_P2C(oid, critical, value);
			}
		}
	}
}
