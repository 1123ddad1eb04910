namespace Quatezo.Security.Cryptography.Pkcs
{
	using Quatezo;

	/// <summary>
	/// SignerInfos: SET OF SignerInfo.
	/// </summary>
	internal class Quatezo_DH : Quatezo_QF, Quatezo_GB
	{
		private readonly Quatezo_AH owner;

		public Quatezo_DH(Quatezo_AH owner)
			: base(Quatezo_FB.L)
		{
			this.owner = owner;
		}

		public new Quatezo_CH this[int index]
		{
			get { return (Quatezo_CH)base[index]; }
		}

		/// <summary>
		/// Adds a signer to the message.
		/// </summary>
		public void Quatezo_L5C(Quatezo_CH signer)
		{
			signer.Quatezo_D8D(owner);
			base.Quatezo_L5C(signer);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index)
		{
			Quatezo_CH signer = new Quatezo_CH();
			base.Quatezo_L5C(signer);
			return signer;
		}
	}
}
