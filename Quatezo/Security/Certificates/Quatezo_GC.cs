namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Certificate extensions: SEQUENCE OF Extension.
	/// </summary>
	internal class Quatezo_GC : Quatezo_QF, Quatezo_GB
	{
		public Quatezo_GC()
			: base(Quatezo_FB.M)
		{
		}

		public Quatezo_GC(byte[] encoded)
			: this()
		{
			Quatezo_JB.Quatezo_A2C(this, encoded);
		}

		public new Quatezo_HC this[int index]
		{
			get { return (Quatezo_HC)base[index]; }
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_HC extension = new Quatezo_HC();
			Quatezo_L5C(extension);
			return extension;
		}
	}
}
